/*
 * Holds the operating settings that ConfigManager deserializes for the outsourcing request batch.
 * ExistIncorrectSetting and ExistIncorrectServerSetting each stop at the first missing required
 * value, log it at Info level and return true. The batch's ConfirmSettings reads these checks in a
 * fixed order before it uses any value.
 */
using AboutApplication.Ixmelix;
using AboutUtil;
using System.Reflection;

namespace AboutApplication
{
    /// <summary>
    /// Settings deserialized from ixmelixoutsourcing-settings.txt.
    /// </summary>
    public class IxmelixOutsourcingSettings
    {
        /// <summary> 名刺HotProfile管理センターへの接続情報 </summary>
        public OutsourcingServerSetting OutsourcingServer
        {
            // Connection settings for the outsourcing server. ConfirmSettings checks this property
            // for null before using it.
            get;
            set;
        }

        /// <summary> ユニメディアWebサービスの接続先情報 </summary>
        public IxmelixWebServiceSettings IxmelixWebService
        {
            get;
            set;
        }

        /// <summary>
        /// Base directory under which each scanned profile's images are copied into a subfolder. It
        /// must differ from IxmelixIdListDirectory as an exact string, otherwise the batch stops.
        /// </summary>
        public string ImageDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// Directory where image IDs returned by the web service are appended to list files.
        /// </summary>
        public string IxmelixIdListDirectory
        {
            get;
            set;
        }

        /// <summary>
        /// 不正な設定の存在を確認します。
        /// </summary>
        public bool ExistIncorrectSetting
        {
            // Checks only for missing values and returns true on the first one found. It does not
            // validate the contents of OutsourcingServer or IxmelixWebService.
            get
            {
                // Null checks on the nested settings come first, so the batch can later read their
                // own checks without a null test.
                if (OutsourcingServer == null)
                {
                    LogWriter.Write(LogLevel.Info, "外注依頼サーバー情報が設定されていません。", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    return true;
                }
                if (this.IxmelixWebService == null)
                {
                    LogWriter.Write(LogLevel.Info, "ユニメディアWebサービス情報が設定されていません。", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    return true;
                }
                if (string.IsNullOrEmpty(ImageDirectory))
                {
                    LogWriter.Write(LogLevel.Info, "名刺画像フォルダが設定されていません。", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    return true;
                }
                if (string.IsNullOrEmpty(IxmelixIdListDirectory))
                {
                    LogWriter.Write(LogLevel.Info, "ユニメディア画像IDリストのフォルダが設定されていません。", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    return true;
                }
                return false;
            }
        }
    }

    /// <summary>
    /// ユニメディアWebサービスの設定
    /// </summary>
    public class IxmelixWebServiceSettings
    {
        /// <summary> ユニメディアWebサービスPostAPIの公開キー </summary>
        public string PublicKey
        {
            get;
            set;
        }

        /// <summary> ユニメディアWebサービスPostAPIのURL </summary>
        public string Url
        {
            get;
            set;
        }

        /// <summary> 名刺画像公開URL </summary>
        public string ImageBaseUrl
        {
            // Passed to CreateMeishiImageUploadList as the base for image URLs in each request.
            get;
            set;
        }

        /// <summary> リクエスト再試行回数 </summary>
        public int RetryCount
        {
            // Limits request_process_count_c in the entry query. Values of 0 or less, or 1000 and
            // above, are replaced by 999.
            get;
            set;
        }

        /// <summary>
        /// 不正な設定の存在を確認します。
        /// </summary>
        public bool ExistIncorrectServerSetting
        {
            get
            {
                // An empty string counts as missing, the same as null. Only the first missing
                // value is logged.
                if (string.IsNullOrEmpty(PublicKey))
                {
                    LogWriter.Write(LogLevel.Info, "公開キーが設定されていません。", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    return true;
                }
                if (string.IsNullOrEmpty(Url))
                {
                    LogWriter.Write(LogLevel.Info, "接続先のアドレスが設定されていません。", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    return true;
                }
                if (string.IsNullOrEmpty(ImageBaseUrl))
                {
                    LogWriter.Write(LogLevel.Info, "名刺画像公開URLが設定されていません。", MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    return true;
                }
                return false;
            }
        }
    }
}
