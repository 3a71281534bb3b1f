/*
 * Groups each section of the viewer's settings into one object: the API connection, company
 * transfer settings, authority mode, CRM connection and credentials, another API address, a
 * scanner key and the inputter plugin module.
 */
using AboutPlugin;

namespace RenroVan
{
    /// <summary>
    /// 名刺転送ビューワーの設定 (renrovan-settings.txt): HOT Profile API の接続、会社単位の転送設定、権限の方式、
    /// 追加情報の入力項目を持つ SugarCRM の接続、MCenter の API、ScanSnap の連携キー、スキャン結果を文書にするモジュール
    /// </summary>
    public class BusinessCardTransferViewerSettings
    {
        public BcOutsideConfig OutsideConfig { get; set; }

        public BusinessCardTransferSettings TransferSettings { get; set; }

        public HotProfileAuthorityMode AuthorityMode { get; set; }

        public string SugarCrmUrl { get; set; }

        public string SugarCrmUser { get; set; }

        public string SugarCrmPassword { get; set; }

        public string MCenterUrl { get; set; }

        public string ScanSnapKey { get; set; }

        public PluginModule Inputter { get; set; }
    }
}
