/*
 * Keeps a logged-in SugarCrmSession for the scan server. The constructor logs in at once with the
 * URL, user name and password from OcrServerConfig. ReLoginIfSessionIdIsInvalid probes the session
 * and logs in again when the probe reports it invalid.
 */
using RenroVan.Exceptions;
using RenroVan.Lib;
using AboutSugarCrm;
using AboutUtil;
using AboutWpfControl.Workers;
using System.Reflection;

namespace RenroVan.Model
{
    public class ScanServerLogin
    {
        private const string ServerRestUrl = @"service/v2/rest.php";
        private const string ScanDataModuleName = @"velmetix_ScanDataContainers";

        /// <summary>
        /// SugarCrmへのログインを確認し、セッションを取得する
        /// </summary>
        /// <param name="serverConfig"></param>
        /// <returns></returns>
        public ScanServerLogin(OcrServerConfig serverConfig)
        {
            ServerConfig = serverConfig;
            ExecuteLogin(serverConfig);
        }

        /// <summary>
        /// Postomeに依頼データを送るのに利用する情報を格納する。
        /// </summary>
        public OcrServerConfig ServerConfig { get; }

        /// <summary>
        /// SugarCRMサーバーに接続するためのセッション情報
        /// </summary>
        public SugarCrmSession SugarCrmSession { get; private set; }

        /// <summary>
        /// SugarCrmサーバーにログインし、セッションを取得する
        /// </summary>
        /// <param name="serverConfig"></param>
        /// <returns></returns>
        private void ExecuteLogin(OcrServerConfig serverConfig)
        {
            // Each login creates a new session object that replaces any earlier one. A slash is
            // added before the REST path only when missing, so "S" and "S/" both become
            // "S/service/v2/rest.php".
            SugarCrmSession = new SugarCrmSession();
            var serverUrl = serverConfig.Url;
            if (!serverUrl.EndsWith("/"))
                serverUrl += "/";
            serverUrl += ServerRestUrl;
            SugarCrmSession.Login(serverUrl, serverConfig.UserName, serverConfig.Password);
        }

        public void ReLoginIfSessionIdIsInvalid()
        {
            if (ServerConfig == null)
            {
                throw new ScanServerLoginException("依頼ID作成クラスが初期化されていません。");
            }
            else if (SugarCrmSession.GetEntriesCount(ScanDataModuleName).ErrorNumber == 11)
            {
                LogWriter.Write(LogLevel.ERROR, "セッションIDが無効です。再ログインします。", string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                ExecuteLogin(ServerConfig);
            }
        }
    }
}
