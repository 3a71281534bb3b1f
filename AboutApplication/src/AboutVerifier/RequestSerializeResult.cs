/*
 * Data passed between request processing and status reporting: the step-1 counts and texts, the
 * kind of status to write, and the provisional-registration outcome. It also holds the image
 * conversion setting, whose GetImageFormat maps a format name to a System.Drawing image format.
 */
using System.Collections.Generic;
using System.Drawing.Imaging;

namespace AboutVerifier
{
    /// <summary>
    /// 依頼のまとめ処理 (ダウンロード・OCR) の結果
    /// </summary>
    public class RequestSerializeResultValueStep1
    {
        /// <summary>0 = 成功、1 = 一部または全部の画像の読み取りに失敗、それ以外 = 依頼データの不正</summary>
        public int ResultCode { get; set; }
        /// <summary>
        /// This count and the next two are written unchanged to request_read_count_c, card_count_c
        /// and request_error_count_c by MeishiRequestMonitor.SetStatus.
        /// </summary>
        public int RequestReadCount { get; set; }
        public int ResultCardCount { get; set; }
        public int RequestErrorCount { get; set; }
        public string ErrorDescription { get; set; }
        public string Description { get; set; }
        /// <summary>出力フォルダの相対パス (サービス名/契約ID/依頼ID)</summary>
        public string RequestedPath { get; set; }
    }

    /// <summary>
    /// 依頼の状態の種類
    /// </summary>
    public enum RequestSerializeApplicationType
    {
        /// <summary>
        /// Step1 lets the result code choose the status, while Warning always writes "warning".
        /// </summary>
        Step1,
        Warning
    }

    /// <summary>
    /// HOT Profile への仮登録の結果
    /// </summary>
    public class TemporaryResistrationResult
    {
        public bool TemporaryBusinessCard { get; set; }
        public HashSet<string> TemporaryBusinessCardIds { get; set; }
        public bool DailyReport { get; set; }
        public string DailyReportId { get; set; }
        /// <summary>
        /// Together with TemporaryBusinessCard and DailyReport, this must be true for the request
        /// to be marked as registered.
        /// </summary>
        public bool UpdateScennedProfile { get; set; }
        public string OutputFolderPath { get; set; }
    }

    /// <summary>
    /// 仮登録する画像の変換設定 (Format: Jpeg, Png, Gif, Bmp; Size: 長辺のピクセル数、0 以下は変えない)
    /// </summary>
    public class TransportImageSetting
    {
        public string Format { get; set; }
        public int Size { get; set; }

        public ImageFormat GetImageFormat()
        {
            // Matching ignores case and null counts as empty, so "PNG" gives Png, while null,
            // "jpg" or any unknown name gives Jpeg.
            switch ((Format ?? string.Empty).ToLower())
            {
                case "png": return ImageFormat.Png;
                case "gif": return ImageFormat.Gif;
                case "bmp": return ImageFormat.Bmp;
                default: return ImageFormat.Jpeg;
            }
        }
    }
}
