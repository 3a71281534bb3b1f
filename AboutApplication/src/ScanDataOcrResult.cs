/*
 * Holds one OCR result row: its raw input columns in Input and its OCR output in OcrResultValue.
 * The path methods use column indexes from ColumnNumbers to read relative image paths. They choose
 * the corrected image only when there is no verify error and that file exists.
 * ScanDataOcrResultList groups rows under one shared VerifyError flag.
 */
using System.Collections.Generic;
using System.IO;
using AboutMediaDrive;
using AboutUtil;
using AboutVerifier;

namespace AboutApplication
{
    /// <summary>
    /// スキャンデータOCR結果1件の情報を格納
    /// </summary>
    public class ScanDataOcrResult
    {
        public ScanDataOcrResult()
        {
            // Starts empty so the comment is never null unless it is set explicitly.
            this.ReadErrorComment = string.Empty;
        }

        /// <summary>
        /// 読取り結果エラー状態
        /// </summary>
        public string ReadErrorComment { get; set; }

        /// <summary>
        /// OCR結果情報
        /// </summary>
        public OcrResultValue OcrResultValue { get; set; }

        /// <summary>
        /// OCR処理後の表面画像の相対パス
        /// </summary>
        /// <param name="columnNumbers">列番号情報</param>
        /// <param name="verifyError">検証エラーの場合true</param>
        /// <returns></returns>
        public string FinalyUppersideRelativePath(ColumnNumbers columnNumbers, bool verifyError)
        {
            string path = UppersideRelativePath(columnNumbers);
            if (!verifyError)
            {
                // File.Exists is false for a null or empty path, so no separate emptiness check is
                // needed here.
                if (File.Exists(this.OcrResultValue.CorrectedImagePath))
                {
                    // For example, upper path "img/a.jpg" and an existing corrected file
                    // "C:\tmp\a_c.jpg" give "img/a_c.jpg". A path with no folder yields just the
                    // file name.
                    path = Path.Combine(Path.GetDirectoryName(path), Path.GetFileName(this.OcrResultValue.CorrectedImagePath));
                }
            }
            return path;
        }
        /// <summary>
        /// 入力情報
        /// </summary>
        public string[] Input { get; set; }
        /// <summary>
        /// 入力情報のうち、表面画像の相対パス
        /// </summary>
        /// <param name="columnNumbers">列番号情報</param>
        /// <returns>表面画像のフォルダからの相対パス</returns>
        public string UppersideRelativePath(ColumnNumbers columnNumbers)
        {
            // Throws if the upper-side column index lies outside Input.
            return Input[columnNumbers.UppersideColumnNumber];
        }
        /// <summary>
        /// 入力情報のうち、裏面画像の相対パス
        /// </summary>
        /// <returns>裏面画像のフォルダからの相対パス</returns>
        public string UundersideRelativePath(ColumnNumbers columnNumbers)
        {
            // 裏面画像がなければ空文字を返す
            if (Input.Length <= columnNumbers.UndersideColumnNumber || columnNumbers.UndersideColumnNumber <= 0)
            {
                return string.Empty;
            }
            return Input[columnNumbers.UndersideColumnNumber];
        }
        /// <summary>
        /// OCR結果の対象となる表面画像ファイルのフルパスを返す
        /// var_xで補正を行った場合にはそのファイルを返し、
        /// 補正していなければオリジナルのファイルを返す
        /// </summary>
        /// <param name="sourceFolder">入力フォルダのパス</param>
        /// <param name="verifyError">検証エラーの場合true</param>
        /// <param name="columnNumbers">列番号情報</param>
        /// <returns>対象画像のフルパス</returns>
        public string TargetImageFilePath(string sourceFolder, bool verifyError, ColumnNumbers columnNumbers)
        {
            // 検証エラーでなく 画像補正結果が格納されており かつ そのファイルが存在していればそれを使用する
            if (!verifyError)
            {
                if (!string.IsNullOrEmpty(this.OcrResultValue.CorrectedImagePath))
                {
                    if (File.Exists(this.OcrResultValue.CorrectedImagePath))
                    {
                        return this.OcrResultValue.CorrectedImagePath;
                    }
                }
            }
            // Falls back to the original front image under sourceFolder on a verify error, or when
            // no corrected file exists.
            return Path.Combine(sourceFolder, UppersideRelativePath(columnNumbers));
        }
    }

    /// <summary>
    /// スキャンデータ OCR結果のリスト
    /// </summary>
    public class ScanDataOcrResultList : List<ScanDataOcrResult>
    {
        /// <summary>
        /// 検証エラーの場合に true
        /// </summary>
        public bool VerifyError { get; set; }
    }
}
