/*
 * Runs business-card OCR over the image files listed in input CSV rows and collects the results
 * per row. RunOcr reads each row's image name from the column set in columnNumbers and resolves it
 * under sourceFolder. It rejects paths outside that folder and missing files, then hands either
 * the decoded image bytes or the file path to MdCardReader. Failures add to
 * resultValue.RequestErrorCount: rows rejected before OCR are left out of the result, while rows
 * whose OCR throws get a placeholder entry. The properties and SetSourceFolder must be set before
 * RunOcr, since it reads all of them.
 */
using AboutMediaDrive;
using AboutUtil;
using AboutVerifier;
using AboutHotProfile;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;

namespace AboutApplication
{
    public class OcrRunner
    {
        public MdCardReader MdCardReader { get; set; }
        public OcrRunner()
        {
            this.MdCardReader = new MdCardReader();
        }

        internal IEnumerable<ScanDataOcrResultList> RunOcr(IEnumerable<string[]> inputCsvRowList)
        {
            var isFromMobile = this.requestType == "smart_phone_daily_report" || this.requestType == "smart_phone";
            // ImageCorrect is false only for mobile requests with version 2.0 or later; the flag
            // goes to MdCardReader unchanged.
            bool isScnned = this.ImageCorrect(isFromMobile);

            var result = new List<ScanDataOcrResultList>();

            foreach (var row in inputCsvRowList)
            {
                var scanDataOcrResultList = new ScanDataOcrResultList();

                // This index is read before the try block, so a row with too few columns throws
                // out of RunOcr instead of being counted as an error.
                var targetImageFileName = row[this.columnNumbers.UppersideColumnNumber];
                bool devideOption = false;
                // A column number of 0 or less turns the split option off, and so does a missing
                // cell; only the exact value "1" turns it on.
                if (this.columnNumbers.DevideoptionColumnNumber > 0)
                {
                    if (row.Length > this.columnNumbers.DevideoptionColumnNumber)
                    {
                        devideOption = row[this.columnNumbers.DevideoptionColumnNumber] == "1";
                    }
                }

                // Path.Combine returns targetImageFileName unchanged when it is rooted, and keeps
                // any ".." segments, which is why the folder check below resolves full paths.
                var targetImageFilePath = Path.Combine(this.sourceFolder, targetImageFileName);
                var targetImageFileShortName = Path.GetFileName(targetImageFilePath);
                LogWriter.Write(LogLevel.INFO, string.Format("画像OCR処理開始 ファイル：{0}", targetImageFileShortName), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);


                if (!OcrRunner.IsInsideFolder(this.sourceFolder, targetImageFilePath))
                {
                    // 参照先フォルダ外のファイルは対象外とし、エラー件数を加算して次レコードへ
                    LogWriter.Write(LogLevel.ERROR, string.Format("画像ファイルが参照先フォルダ外を指しています。依頼ID：{0}ファイル：{1}", this.requestId, targetImageFileName), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    this.resultValue.RequestErrorCount += 1;
                    continue;
                }

                if (!File.Exists(targetImageFilePath))
                {
                    // ファイルが存在しない場合、エラー件数を加算して次レコードへ
                    LogWriter.Write(LogLevel.ERROR, string.Format("画像ファイルが見つかりません。依頼ID：{0}ファイル：{1}", this.requestId, targetImageFilePath), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    this.resultValue.RequestErrorCount += 1;
                    continue;
                }

                try
                {
                    // Inside the try, so a TIFF decode or read failure is counted as a row error;
                    // with devideOption set it returns null and the reader gets the file path
                    // instead.
                    byte[] imageBytes = OcrRunner.GetImageBytes(devideOption, targetImageFilePath);
                    List<OcrResultValue> ocrResultList;
                    if (devideOption)
                    {
                        ocrResultList = this.MdCardReader.GetOcrResultList(targetImageFilePath, targetImageFileShortName, devideOption, isFromMobile, isScnned);
                        // Each card detected in a split image becomes its own entry below, all
                        // sharing the same input row.
                        if (ocrResultList.Count > 1)
                        {
                            LogWriter.Write(LogLevel.ERROR, string.Format("複数枚名刺の処理を開始します。(1画像の中に{0}枚検出)", ocrResultList.Count), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    else
                    {
                        ocrResultList = this.MdCardReader.GetOcrResultList(imageBytes, targetImageFileShortName, devideOption, isFromMobile, isScnned);
                    }

                    foreach (var ocrResultValue in ocrResultList)
                    {
                        scanDataOcrResultList.Add(new ScanDataOcrResult()
                        {
                            Input = row,
                            OcrResultValue = ocrResultValue,
                        });
                    }

                }
                catch (Exception ex)
                {
                    // The row still appears in the result with one empty OcrResultValue, a comment
                    // for the reader and VerifyError set on its list.
                    LogWriter.WriteException(string.Format("画像の解析に失敗しました。全データを空文字として継続します。依頼ID：{0} ファイル名：{1} エラー：{2}", this.requestId, targetImageFileShortName, ex.Message), ex, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    this.resultValue.RequestErrorCount += 1;

                    var ocrResultValue = new OcrResultValue();
                    scanDataOcrResultList.Add(new ScanDataOcrResult()
                    {
                        Input = row,
                        OcrResultValue = ocrResultValue,
                        ReadErrorComment = "(この画像はOCR処理が実行できませんでした)"
                    });

                    scanDataOcrResultList.VerifyError = true;

                }
                result.Add(scanDataOcrResultList);
            }
            return result;
        }

        /// <summary>
        /// Example: version "2.1" from a mobile request gives false. Version "1.5", a non-mobile
        /// request, or a version that does not parse as a double gives true.
        /// </summary>
        private bool ImageCorrect(bool requestFromSmartPhone)
        {
            bool imageCorrect = true;
            double version = 0.0;
            if (double.TryParse(this.requestVersion, out version))
            {
                if (version >= 2.0 && requestFromSmartPhone == true)
                    imageCorrect = false;
            }
            return imageCorrect;
        }

        /// <summary>
        /// 参照先フォルダを設定する
        /// </summary>
        /// <param name="sourceFolder"></param>
        internal void SetSourceFolder(string sourceFolder)
        {
            // Assigning the sourceFolder property directly would leave MdCardReader's output path
            // unchanged.
            this.sourceFolder = sourceFolder;
            this.MdCardReader.SetOutputPath(sourceFolder);
        }


        public string requestType { get; set; }

        public string requestVersion { get; set; }

        public string requestId { get; set; }

        public ColumnNumbers columnNumbers { get; set; }
        public string sourceFolder { get; set; }


        public RequestSerializeResultValueStep1 resultValue { get; set; }

        /// <summary>
        /// Resolves both paths and tests for a prefix ending in a separator, ignoring case.
        /// Example: base C:\data becomes C:\data\, so C:\data\..\x.jpg (resolved to C:\x.jpg) and
        /// C:\data2\a.jpg both fail. An empty base means the current directory, and any exception
        /// from resolving an invalid path returns false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string filePath)
        {
            try
            {
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder)
                    .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(filePath);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null when devideOption is set, since the reader then takes the path. TIFF files
        /// (.tif or .tiff, any case) are decoded through VerifierImage and re-encoded as PNG; any
        /// other file is returned as its raw bytes.
        /// </summary>
        private static byte[] GetImageBytes(bool devideOption, string targetImageFilePath)
        {

            byte[] imageBytes = null;
            if (devideOption == false)
            {
                if (targetImageFilePath.EndsWith(".tiff", StringComparison.CurrentCultureIgnoreCase) || targetImageFilePath.EndsWith(".tif", StringComparison.CurrentCultureIgnoreCase))
                {
                    using (Bitmap image = VerifierImage.CreateBitmapFromTiffFile(targetImageFilePath))
                    {
                        using (MemoryStream memoryStrem = new MemoryStream())
                        {
                            image.Save(memoryStrem, ImageFormat.Png);
                            imageBytes = memoryStrem.ToArray();
                        }
                    }

                }
                else
                {
                    using (var fileStream = new FileStream(targetImageFilePath, FileMode.Open, FileAccess.Read))
                    {
                        imageBytes = new byte[fileStream.Length];
                        fileStream.Read(imageBytes, 0, imageBytes.Length);
                    }
                }
            }

            return imageBytes;
        }
    }
}
