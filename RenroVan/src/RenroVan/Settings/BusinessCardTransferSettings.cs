/*
 * Company-wide transfer settings are reached through a shared static Current. They nest the inside
 * setting and its file-zipper setting, and each is created by an initializer, so on a new instance
 * the whole chain is non-null and carries its defaults.
 */
namespace RenroVan
{
    /// <summary>
    /// 名刺転送ツールの設定 (会社単位)
    /// </summary>
    public class BusinessCardTransferSettings
    {
        public static BusinessCardTransferSettings Current { get; set; } = new BusinessCardTransferSettings();

        /// <summary>
        /// 親タグを選択できないか
        /// </summary>
        public bool ParentTagUnselectableFlg { get; set; }

        public BusinessCardRequestMethodType BusinessCardRequestMethodKbn { get; set; }

        public BcTransferInsideSetting InsideSetting { get; set; } = new BcTransferInsideSetting();
    }

    /// <summary>
    /// 名刺の登録方法の区分
    /// </summary>
    public enum BusinessCardRequestMethodType
    {
        /// <summary>オペレーター入力と OCR を選べる</summary>
        Selectable,
        /// <summary>オペレーター入力のみ</summary>
        OnlyOperatorEntry,
    }

    /// <summary>
    /// 送信データ作成の設定
    /// </summary>
    public class BcTransferInsideSetting
    {
        public BcTransferFileZipperSetting FileZipperSetting { get; set; } = new BcTransferFileZipperSetting();
    }

    /// <summary>
    /// 送信データの分割と画像の設定: 1 回に送る名刺の枚数 (複合機用も)、おもて面・うら面の画像を持つフィールド名、画像の変換形式
    /// </summary>
    public class BcTransferFileZipperSetting
    {
        /// <summary>
        /// Up to 100 cards per send by default, with a separate limit for the multifunction-device
        /// path.
        /// </summary>
        public int CardCountAtOnetime { get; set; } = 100;

        public int CardCountAtOnetimeForMFP { get; set; } = 100;

        /// <summary>
        /// Each new instance gets its own two-element array, so changing one instance's entries
        /// leaves the others untouched.
        /// </summary>
        public string[] ImageFields { get; set; } = { "UpperSide", "UnderSide" };

        public CardPictureType TiffToOtherConvertOption { get; set; }
    }

    /// <summary>
    /// 送信する名刺画像の形式 (None は変換しない)
    /// </summary>
    public enum CardPictureType
    {
        None,
        Jpeg,
        Gif,
    }
}
