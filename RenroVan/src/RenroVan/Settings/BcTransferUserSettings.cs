/*
 * Holds per-user transfer settings in a shared Current instance, with defaults set by
 * initializers. DeepClone copies an instance through an XML serializer round trip, so only members
 * XmlSerializer writes survive the copy, and CommitTypeAlias is skipped because it only mirrors
 * CommitType. The enums and the options class describe the registration method, the reading
 * source, the scanned surface and whether the scanner button starts reading.
 */
using System.IO;
using System.Xml.Serialization;

namespace RenroVan
{
    /// <summary>
    /// 名刺転送ツールの利用者ごとの設定
    /// </summary>
    public class BcTransferUserSettings
    {
        /// <summary>
        /// 名刺交換日確認ダイアログのアラートの既定値 (日数)
        /// </summary>
        private const int DefaultBusinessCardExchangeDateConfirmationAlertThreshold = 30;

        /// <summary>
        /// This is static and settable, so assigning a new instance changes the settings every
        /// reader sees from then on.
        /// </summary>
        public static BcTransferUserSettings Current { get; set; } = new BcTransferUserSettings();

        /// <summary>
        /// 優先認識言語 (名前は 018 の PriorityLanguageType、値は 022 の BcTransferLanguageType と同じ)
        /// </summary>
        public enum BcTransferLanguageType
        {
            Auto = 0,
            Japanese = 1,
            English = 2,
            Chinese = 3,
        }

        public BcTransferCommitType CommitType { get; set; }

        /// <summary>
        /// CommitType の別名
        /// </summary>
        [XmlIgnore]
        public BcTransferCommitType CommitTypeAlias
        {
            get { return CommitType; }
            set { CommitType = value; }
        }

        public BcTransferReadingMode ReadingMode { get; set; }

        /// <summary>
        /// 公開範囲の初期値 (1: 全体公開、2: グループ公開、3: 自分のみ)
        /// </summary>
        public int DefaultOpenStatus { get; set; } = 1;

        public ScanSnapOptions ScanSnapOptions { get; set; } = new ScanSnapOptions();

        public BcTransferLanguageType LanguageType { get; set; } = BcTransferLanguageType.Japanese;

        public bool SubColumnOption { get; set; }

        public bool UseHandwritingOption { get; set; }

        public int? SelectedLocationID { get; set; }

        public string SelectedLocationName { get; set; }

        public int BusinessCardExchangeDateConfirmationAlertThreshold { get; set; } = DefaultBusinessCardExchangeDateConfirmationAlertThreshold;

        public ScannerReadingSurfaceType ScannerReadingSurface { get; set; }

        /// <summary>
        /// Resets the threshold to the 30-day default, the same value a new instance starts with,
        /// or one deserialized without that element.
        /// </summary>
        public void SetDefaultBusinessCardExchangeDateConfirmationAlertThreshold()
        {
            BusinessCardExchangeDateConfirmationAlertThreshold = DefaultBusinessCardExchangeDateConfirmationAlertThreshold;
        }

        public BcTransferUserSettings DeepClone()
        {
            // XmlSerializer builds serialization code for the type, and the framework caches it
            // for this constructor overload, so repeated calls reuse it.
            var serializer = new XmlSerializer(typeof(BcTransferUserSettings));
            using (var stream = new MemoryStream())
            {
                serializer.Serialize(stream, this);
                // Rewinds the stream, because otherwise Deserialize would start reading at the
                // end.
                stream.Position = 0;
                return (BcTransferUserSettings)serializer.Deserialize(stream);
            }
        }
    }

    /// <summary>
    /// 名刺の登録方法 (オペレーター入力、OCR (ベロ出し))
    /// </summary>
    public enum BcTransferCommitType
    {
        Operator,
        Ocr,
    }

    /// <summary>
    /// 名刺の読み取り方法
    /// </summary>
    public enum BcTransferReadingMode
    {
        ScanSnap,
        Canon,
        File,
        MfpFile,
    }

    /// <summary>
    /// スキャナーの読み取り面
    /// </summary>
    public enum ScannerReadingSurfaceType
    {
        FrontSideIsUpside,
        BackSideIsUpside,
    }

    /// <summary>
    /// ScanSnap の動作設定 (Click: ScanSnap のボタンで読み取りを始める)
    /// </summary>
    public class ScanSnapOptions
    {
        public bool Click { get; set; }
    }
}
