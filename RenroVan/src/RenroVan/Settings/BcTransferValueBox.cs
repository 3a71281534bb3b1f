/*
 * Carries the values shared by every card in one send, all held as strings in the forms the
 * summary lists, plus additional data of the request library's list type. The enums and the
 * setting class name the screen theme, the authority mode and the front and back image field
 * names.
 */
using HotProfile.MeishiCenter.Request.Data;

namespace RenroVan
{
    /// <summary>
    /// 送信する名刺に共通の値 (ベロ出し "1"、言語名、手書き・補助項目 "true"、名刺交換日 yyyy-MM-dd、所有者、追加情報)
    /// </summary>
    public class BcTransferValueBox
    {
        public string BypassOption { get; set; }

        public string LanguageType { get; set; }

        public string UseHandwritingOption { get; set; }

        public string SubColumnOption { get; set; }

        public string CardExchangeDate { get; set; }

        public string OwnerId { get; set; }

        public string GroupName { get; set; }

        public string OwnerName { get; set; }

        public BusinessCardAdditionalDataList AdditionalData { get; set; }
    }

    /// <summary>
    /// 画面のテーマ
    /// </summary>
    public enum BcTransferTheme
    {
        hotprofile,
        jalvalor,
    }

    /// <summary>
    /// HOT Profile の権限の方式 (公開・非公開、部門)
    /// </summary>
    public enum HotProfileAuthorityMode
    {
        PrivatePublicPermission,
        DivisionPermission,
    }

    /// <summary>
    /// スキャン結果を文書にする際の、おもて面・うら面の画像のフィールド名
    /// </summary>
    public class ScanSnapResultInputterSetting
    {
        public string UpperSideField { get; set; }

        public string UnderSideField { get; set; }
    }
}
