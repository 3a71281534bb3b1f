/*
 * Writes OCR result lists to one CSV file. Setoutput fixes the folder and path, SetEncode picks
 * the encoding, and WriteCSV writes a header followed by one row per result, with lines built by
 * OutputCsvLineCreator. Both setters must run before WriteCSV, since it reads CsvOutputPath and
 * WriteEncode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using AboutUtil;

namespace AboutApplication
{
    /// <summary>
	/// CSV出力用のライタークラス
	/// </summary>
	public class OutputCsvFileWriter
    {
        public OutputCsvFileWriter()
		{
            // A default line creator is created so WriteCSV works even if none is assigned;
            // callers may replace it.
            OutputCsvLineCreator = new OutputCsvLineCreator();
		}

        /// <summary>
        /// CSVへの出力の情報を格納するクラス
        /// </summary>
        public OutputCsvLineCreator OutputCsvLineCreator { get; set; }
        /// <summary>
        /// CSV出力フォルダと出力ファイル名をセットします。
        /// </summary>
        public void Setoutput(string csvOutputFolder, string fileName)
        {
            // Directory.CreateDirectory does nothing when the folder already exists, so repeated
            // calls are harmless.
            Directory.CreateDirectory(csvOutputFolder);
            this.CsvOutputPath = Path.Combine(csvOutputFolder, fileName);
        }
        /// <summary>
        /// CSVのエンコード情報のセット
        /// </summary>
        /// <param name="enc"></param>
        public void SetEncode(string enc)
        {
            // An empty or null name keeps UTF-8. Otherwise Encoding.GetEncoding throws for a name
            // it does not know.
            this.WriteEncode = Encoding.UTF8;
            if (!String.IsNullOrEmpty(enc))
            {
                LogWriter.Write(LogLevel.Debug, String.Format("エンコード指定：{0}", enc), String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                this.WriteEncode = Encoding.GetEncoding(enc);
            }
        }
        /// <summary>
        /// CSVの出力処理
        /// </summary>
        /// <param name="resultLists"></param>
        public virtual void WriteCSV(IEnumerable<ScanDataOcrResultList> resultLists)
        {
            // The false flag overwrites any existing file, so each call writes a complete, fresh
            // CSV.
            using (StreamWriter sw = new StreamWriter(CsvOutputPath, false, WriteEncode))
            {
                string headerLine = OutputCsvLineCreator.CreateHeader();
                sw.WriteLine(headerLine);

                foreach (var rls in resultLists)
                {
                    foreach (var r in rls)
                    {
                        // Every row of a list gets that list's single VerifyError flag.
                        string dataRow = OutputCsvLineCreator.CreateDataRow(r, rls.VerifyError);
                        sw.WriteLine(dataRow);
                        // Only the row length is logged, not its content.
                        LogWriter.Write(LogLevel.Debug, String.Format("画像OCR処理結果書込み完了 (結果文字列長：{0})", dataRow.Length), String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                    }
                }
            }
        }

        public string CsvOutputPath { get; private set; }
        public Encoding WriteEncode { get; private set; }
    }
}
