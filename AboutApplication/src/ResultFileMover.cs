/*
 * Copies analysed scan images and their accompanying files from SourceFolder into CsvOutputFolder,
 * and adds counts to ResultValue. For each result it copies the front image (corrected or
 * original), the back image when present, AdditionalData.xml, ReportData.xml and the files in
 * Attachment. The sources stay in place. ColumnNumbers, both folders and ResultValue must be set
 * before Move is called.
 */
using System;
using System.Collections.Generic;
using AboutVerifier;
using System.Xml.Serialization;
using System.IO;
using AboutUtil;

namespace AboutApplication
{
	/// <summary>
	/// 解析結果画像をOCR用出力フォルダーへ移動するクラス
	/// </summary>
	public class ResultFileMover
	{
        public ColumnNumbers ColumnNumbers { get; set; }

        public void Move(IEnumerable<ScanDataOcrResultList> resultLists)
        {
            // 解析結果をファイルへ移動
            foreach (var rls in resultLists)
            {
                foreach (var r in rls)
                {
                    // When there is no verify error and the corrected image exists, the target
                    // takes the corrected file's name inside the front image's relative folder.
                    string outputPath = Path.Combine(this.CsvOutputFolder, r.FinalyUppersideRelativePath(ColumnNumbers, rls.VerifyError));
                    string outputDir = Path.GetDirectoryName(outputPath);
                    if (!Directory.Exists(outputDir))
                    {
                        Directory.CreateDirectory(outputDir);
                    }

                    // Overwrites any existing target, so a rerun replaces earlier output.
                    File.Copy(r.TargetImageFilePath(this.SourceFolder, rls.VerifyError, ColumnNumbers), outputPath, true);

                    // 裏面画像
                    if (!String.IsNullOrEmpty(r.UundersideRelativePath(ColumnNumbers)))
                    {
                        string underPath = Path.Combine(this.SourceFolder, r.UundersideRelativePath(ColumnNumbers));
                        outputPath = Path.Combine(this.CsvOutputFolder, r.UundersideRelativePath(ColumnNumbers));
                        // A back image that is missing from the source is skipped without error.
                        if (File.Exists(underPath))
                        {
                            File.Copy(underPath, outputPath, true);
                        }
                    }
                    
                    // 追加情報XMLが存在すれば、OCR用フォルダにコピー
                    string xmlInputName = Path.Combine(this.SourceFolder, "AdditionalData.xml");
                    // These copies run once per result with overwrite, so several results leave
                    // the same single file. The target names are lower-case.
                    string xmlOutputName = Path.Combine(this.CsvOutputFolder, "additionaldata.xml");
                    if (File.Exists(xmlInputName))
                    {
                        File.Copy(xmlInputName, xmlOutputName, true);
                    }

                    // レポートデータXMLが存在すれば、OCR用フォルダにコピー
                    string reportXmlInputName = Path.Combine(this.SourceFolder, "ReportData.xml");
                    string reportXmlOutputName = Path.Combine(this.CsvOutputFolder, "reportdata.xml");
                    if (File.Exists(reportXmlInputName))
                    {
                        File.Copy(reportXmlInputName, reportXmlOutputName, true);
                    }

                    // 添付ファイルがあれば、Attachmentフォルダ配下にOCR用フォルダにコピー
                    string attachmentInputFolder = Path.Combine(this.SourceFolder, "Attachment");
                    if (Directory.Exists(attachmentInputFolder))
                    {
                        string attachmentOutputFolder = Path.Combine(this.CsvOutputFolder, "Attachment");
                        if (!Directory.Exists(attachmentOutputFolder))
                        {
                            Directory.CreateDirectory(attachmentOutputFolder);
                        }

                        // Only files directly inside Attachment are copied; subfolders are not.
                        foreach (string attachmentInputFile in Directory.GetFiles(attachmentInputFolder, "*.*", SearchOption.TopDirectoryOnly))
                        {
                            FileInfo fileInfo = new FileInfo(attachmentInputFile);
                            string attachmentOutputFile = Path.Combine(attachmentOutputFolder, fileInfo.Name);
                            File.Copy(attachmentInputFile, attachmentOutputFile, true);
                        }
                    }
                }

                // For example, two lists of 3 and 2 results where the second has a verify error
                // add 1 to RequestReadCount and 5 to ResultCardCount.
                if (!rls.VerifyError)
                {
                    ResultValue.RequestReadCount += 1;
                }
                ResultValue.ResultCardCount += rls.Count;
            }
        }

        public string CsvOutputFolder { get; set; }
        public string SourceFolder { get; set; }
        public RequestSerializeResultValueStep1 ResultValue { get; set; }
    }
}
