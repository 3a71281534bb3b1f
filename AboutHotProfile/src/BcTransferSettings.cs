// Business-card transfer settings shared by 002 (AboutApplication) and 004 (RenroVan), kept here without WPF so both
// can use them under Mono.
namespace BcTransferUserSettings
{
    /// <summary>
    /// 優先認識言語 (値は OCR エンジンの言語 CR_JAPANESE=1, CR_ENGLISH=2, CR_CHINESE=3)
    /// </summary>
    public enum BcTransferLanguageType
    {
        Auto = 0,
        Japanese = 1,
        JAPANESE = Japanese,
        English = 2,
        Chinese = 3,
    }
}

namespace AboutWpfControl
{
    /// <summary>
    /// MFP から転送する画像の規約 (拡張子、ファイルサイズ (バイト、0 以下は制限なし)、解像度 (dpi)、長辺の最大ピクセル)
    /// </summary>
    public class BcTransferMFPRule
    {
        public string[] Extensions { get; set; } = { ".jpg", ".jpeg", ".tif", ".tiff" };

        public long MaxFileSize { get; set; }

        public int MaxResolution { get; set; } = 300;

        public int LongSideMaxPixel { get; set; } = 3500;
    }
}
