/*
 * Runs a batch that takes pending business-card scan requests from a SugarCRM-based outsourcing
 * server and forwards their images to the Ixmelix web service. Load reads the settings file and
 * creates the shared timer. CreateDocumentItemIndex validates the settings, and RequestMeishiData
 * then logs in and pages through matching entries. For each entry it raises the process count,
 * downloads and unzips the data, checks image formats, copies the images and calls SendRequest,
 * which posts upload lists built from the profile CSV and records the returned image IDs. A
 * failing entry is logged and skipped, while a connection or login failure ends the run.
 */
using AboutPlugin;
using AboutUtil;
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using AboutSugarCrm;
using AboutApplication.Ixmelix;
using System.ComponentModel;
using AboutVerifier;

namespace AboutApplication
{
    /// <summary>
    /// Load must run before CreateDocumentItemIndex, because m_timer and m_settings are only
    /// assigned there.
    /// </summary>
    public class IxmelixOutsourcingRequestApplication : SimpleApplication
    {
        #region 定数定義

        /// <summary> 動作設定ファイル名 </summary>
        private const string SETTING_FILE_NAME = "ixmelixoutsourcing-settings.txt";


        /// <summary> 依頼一覧のモジュール名 </summary>
        private const string FILE_SHARE_MODULE = "hmk2_FileShares";

        /// <summary> ファイル名(画像データ) フィールド名 </summary>
        private const string FILE_NAME_FIELD_NAME = "filename";

        /// <summary> リクエスト処理回数 フィールド名 </summary>
        private const string REQUEST_PROCESS_COUNT_FIELD_NAME = "request_process_count_c";

        /// <summary>
        /// 対応するファイルの拡張子
        /// </summary>
        private static readonly List<string> SUPPORT_IMAGE_EXTENSIONS = new List<string>()
        {
            ".jpeg",
            ".jpg",
            ".bmp",
            ".tiff",
            ".tif",
            ".png"
        };

        #endregion

        #region field

        /// <summary>
        /// Times the whole run. It is started at the beginning of CreateDocumentItemIndex and
        /// stopped at its end or on most failure paths. Per-entry and per-request work use their
        /// own TimeMeasure instances.
        /// </summary>
        private TimeMeasure m_timer;

        /// <summary> 動作設定 </summary>
        protected IxmelixOutsourcingSettings m_settings;

        #endregion

        #region method
        public override void Load(string path)
        {
            LogWriter.Write(LogLevel.Trace, "アプリケーション設定ファイルの読込 Start",
               MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);

            // Initialized ahead of every MeishiLogWriter.Write call in this class.
            MeishiLogWriter.Init();

            base.Load(path);

            // m_settings may still be null after this step; ConfirmSettings checks for that before
            // any setting is used.
            m_timer = new TimeMeasure(true);
            // 動作設定取得
            m_settings = (IxmelixOutsourcingSettings)ConfigManager.Deserialize(typeof(IxmelixOutsourcingSettings), SETTING_FILE_NAME);

            LogWriter.Write(LogLevel.Trace, "アプリケーション設定ファイルの読込 End",
               MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Meishiデータを作成します。
        /// </summary>
        /// <param name="indexWriter">index writer</param>
        /// <param name="source">source</param>
        /// <param name="bw">進捗表示用</param>
        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "メイン処理", "開始", m_timer.Start(), "", "");
            result.start = DateTime.Now;

            // Runs outside the try block, so a settings failure propagates with its own log entry
            // instead of being reported as a connection failure.
            ConfirmSettings();

            try
            {
                RequestMeishiData(bw);
            }
            catch (WebException e)
            {
                // WebException covers transport-level failures. The HTTP error text is added to
                // the log and the exception is rethrown, so the run fails.
                var httpError = SugarCrmSessionHelper.GetHttpError(e);
                var msg = "外注依頼サーバーへの接続に失敗しました。処理を終了します。 HTTPエラー：" + httpError;
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "リクエスト処理", "失敗", m_timer.Stop(), "", msg);
                throw;
            }
            catch (SugarCrmApiException e)
            {
                // A login response with an empty Id is reported as a failed login. Any other API
                // error falls through to the generic connection-failure message. Both paths
                // rethrow.
                var login_respose = e.Response as SugarCrmLoginResponse;
                if (login_respose != null && string.IsNullOrEmpty(login_respose.Id)) // ログイン失敗は認証エラーだが、セッション取得で約2/3が落ちる対応として、外注依頼で、ここで落とす。。
                {
                    WriteMessage(bw, 0, "外注依頼サーバーにログインできませんでした。処理を終了します。");
                    MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "依頼リスト取得", "失敗", "", "", "外注依頼サーバーにログインできませんでした。処理を終了します。");
                    throw;
                }
                var msg = "外注依頼サーバーへの接続に失敗しました。処理を終了します。" + "APIエラー：" + e.Message;
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "リクエスト処理", "失敗", m_timer.Stop(), "", msg);
                throw;
            }
            // Reached only when RequestMeishiData returns normally, which includes the case where
            // no entries were found.
            LogWriter.Write(LogLevel.Info, "名刺データ化依頼の読込み開始:" + m_settings.OutsourcingServer.Url,
               MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            WriteMessage(bw, 0, m_settings.OutsourcingServer.Url + "への接続中...");
            LogWriter.Write(LogLevel.Info, "ユニメディア依頼処理 終了",
                MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "メイン処理", "終了", m_timer.Stop(), "", "");
        }

        /// <summary>
        /// 外注依頼サーバから大元のユーザへの依頼を処理します。
        /// </summary>
        /// <param name="bw">BackGroundWorker</param>
        private void RequestMeishiData(BackgroundWorker bw)
        {
            // The session is disposed when this block ends, whether the loop finishes, returns
            // early because there are no entries, or an exception escapes.
            using (var session = m_settings.OutsourcingServer.Login())
            {
                WriteMessage(bw, 0, "名刺データ化依頼の読込み中...[リクエスト処理]");
                var entries = GetScanDataEntries(session);
                // A null or empty list ends the run normally without an error.
                if (entries == null || entries.Count == 0)
                {
                    var msg = string.Format("対象依頼が存在しないため、処理を終了します。");
                    WriteMessage(bw, 0, msg);
                    LogWriter.Write(LogLevel.Info, msg, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
                    MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "依頼リスト取得", "終了", "", "", msg);
                    return;
                }
                int recordCountIndex = 0;
                foreach (var entry in entries) {
                    var innerTimer = new TimeMeasure(true);
                    // Each entry has its own try block, so a failing entry is logged and the loop
                    // moves on to the next one without rethrowing.
                    try
                    {
                        var scannedProfileData = new ScannedProfileData(entry, ConfigManager.HomePath);
                        recordCountIndex++;
                        WriteMessage(bw, 0, string.Format("依頼の処理中... ({0}件中{1}件目) ScannedProfile：{2}", entries.Count, recordCountIndex, scannedProfileData.ScannedProfileName));

                        scannedProfileData.IncrementRequestProcessCount(session); // 自動処理リトライ防止のため、zipダウンロード前にインクリメント
                        scannedProfileData.Download(session);
                        scannedProfileData.Unzip();

                        // When ScanndImageFileNames is null, ?.Any yields null, and comparing with
                        // true treats that as having no unsupported file. Extensions are
                        // lowercased first, so "PHOTO.JPG" matches ".jpg", while a single
                        // "scan.gif" marks the whole entry as error and skips it.
                        if (true == scannedProfileData.ScanndImageFileNames?.Any(file => !SUPPORT_IMAGE_EXTENSIONS.Contains(Path.GetExtension(file)?.ToLower())))
                        {
                            scannedProfileData.UpdateStatus(session, "error");
                            MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "名刺画像の形式確認", "失敗", innerTimer.Stop(), "", "サポートしていない形式の画像が含まれています。処理をスキップします。 ScanndProfile:" + scannedProfileData.ScannedProfileName);
                            continue;
                        }

                        // The images go to a subfolder of ImageDirectory named after the scanned
                        // profile.
                        var imagePath = Path.Combine(m_settings.ImageDirectory, scannedProfileData.ScannedProfileName);
                        scannedProfileData.CopyMeishiImageFiles(imagePath);
                        SendRequest(scannedProfileData);
                        // The status moves to under_verification only after SendRequest returns.
                        // If an earlier step throws, the status is left as it was. Because the
                        // count was already raised, the entry is selected again on later runs only
                        // while its count stays below the retry limit.
                        scannedProfileData.UpdateStatus(session, "under_verification");
                    }
                    catch (Exception e)
                    {
                        MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "外注依頼レコード処理", "失敗", innerTimer.Stop(), "", e.Message);
                    }
                }
            }
        }

        #region 設定関連

        /// <summary>
        /// The checks are ordered so that each one can rely on the earlier ones. The null check on
        /// m_settings comes first. ExistIncorrectSetting then rejects missing server settings and
        /// empty directories. Only after that are nested settings and directories examined. Each
        /// failure logs and throws, which stops the run.
        /// </summary>
        private void ConfirmSettings()
        {
            string msg;
            if (m_settings == null)
            {
                msg = string.Format("動作設定がありません。{0}を確認して下さい。", SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "メイン処理", "失敗", m_timer.Stop(), "", msg);
                throw new Exception(msg);
            }
            if (m_settings.ExistIncorrectSetting)
            {
                msg = string.Format("動作設定が不正です。{0}を確認して下さい。", SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "メイン処理", "失敗", "", "", msg);
                throw new Exception(msg);
            }

            if (m_settings.OutsourcingServer == null)
            {
                msg = string.Format("外注依頼サーバーへの接続先設定がありません。{0}を確認して下さい。", SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "メイン処理", "失敗", m_timer.Stop(), "", msg);
                throw new Exception(msg);
            }
            if (m_settings.OutsourcingServer.ExistIncorrectServerSetting)
            {
                msg = string.Format("外注依頼サーバーへの接続先設定が不正です。{0}を確認して下さい。", SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "メイン処理", "失敗", "", "", msg);
                throw new Exception(msg);
            }

            // IxmelixWebService is not null at this point, because ExistIncorrectSetting already
            // rejected a null value.
            if (m_settings.IxmelixWebService.ExistIncorrectServerSetting)
            {
                msg = string.Format("ユニメディアWebサービスへの接続先設定が不正です。{0}を確認して下さい。", SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "メイン処理", "失敗", "", "", msg);
                throw new Exception(msg);
            }

            // The keys are the directory paths, so identical paths collapse into one entry through
            // the indexer. For example, with both directories set to D:\data the dictionary holds
            // one key and Count is 1, which triggers the duplicate error below. Paths are compared
            // as exact strings.
            var settingDic = new Dictionary<string, string>()
            {
                [m_settings.IxmelixIdListDirectory] = "IxmelixIdListDirectory",
                [m_settings.ImageDirectory] = "ImageDirectory",
            };
            if (settingDic.Count < 2)
            {
                msg = "設定のディレクトリが重複しています。処理を終了します。";
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "メイン処理", "失敗", m_timer.Stop(), "", msg);
                throw new Exception(msg);
            }

            foreach (var setting in settingDic)
            {
                // Key is the path and Value is the setting name, which matches the parameter order
                // of ConfirmDirSettings.
                ConfirmDirSettings(setting.Value, setting.Key);
            }
        }

        /// <summary>
        /// Verifies that the directory exists and that a folder can be created and removed inside
        /// it. A random GUID name is used so no existing entry is touched. Only
        /// UnauthorizedAccessException gets a log entry here; other exceptions propagate without
        /// it.
        /// </summary>
        private void ConfirmDirSettings(string settingName, string dirSetting)
        {
            // ディレクトリの存在確認
            if (!Directory.Exists(dirSetting))
            {
                var msg = string.Format("設定で指定されたディレクトリが見つかりませんでした。処理を終了します。 設定：{0}", settingName);
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "設定の整合性確認処理", "失敗", m_timer.Stop(), "", msg);
                throw new Exception(msg);
            }

            // ディレクトリの書き込みチェック
            var dir = Path.Combine(dirSetting, Guid.NewGuid().ToString());
            try
            {
                Directory.CreateDirectory(dir);
                Directory.Delete(dir);
            }
            catch (UnauthorizedAccessException)
            {
                var msg = string.Format("設定で指定されたディレクトリにアクセスできませんでした。処理を終了します。 設定：{0}", settingName);
                MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "設定の整合性確認処理", "失敗", m_timer.Stop(), "", msg);
                throw;
            }
        }

        #endregion

        /// <summary>
        /// 外注依頼サーバから依頼リストを取得します。
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        private List<SugarCrmEntry> GetScanDataEntries(SugarCrmSession session)
        {
            // Only the file name and process count fields are requested for each entry.
            var fileNameFields = new string[] { FILE_NAME_FIELD_NAME, REQUEST_PROCESS_COUNT_FIELD_NAME };
            // Non-positive settings fall back to defaults of 1000 pages and 10 entries per page. A
            // RetryCount outside 1 to 999 becomes 999. For example, RetryCount 3 selects only
            // entries with a process count of 0, 1 or 2.
            int loopCount = m_settings.OutsourcingServer.MaxPage <= 0 ? 1000 : m_settings.OutsourcingServer.MaxPage;
            int countPerPage = m_settings.OutsourcingServer.CountPerPage <= 0 ? 10 : m_settings.OutsourcingServer.CountPerPage;
            int retryCount = m_settings.IxmelixWebService.RetryCount <= 0 || m_settings.IxmelixWebService.RetryCount >= 1000 ? 999 : m_settings.IxmelixWebService.RetryCount;
            List<SugarCrmEntry> entryList = new List<SugarCrmEntry>();
            int offset = 0;
            // Selects entries still at not_verify that are assigned to the logged-in user and
            // below the retry limit. Ordering by date_entered asc returns the oldest entries
            // first.
            var query = string.Format("status_id = 'not_verify' AND assigned_user_id = '{0}' AND request_process_count_c < {1}", session.UserId, retryCount);
            LogWriter.Write(LogLevel.Debug, string.Format("対象依頼の取得クエリ：{0}", query), MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            // Paging stops at the first empty page or after loopCount pages. Each page starts at
            // the NextOffset reported by the previous response.
            while (loopCount-- > 0)
            {
                var response = session.GetEntryList(FILE_SHARE_MODULE, query, "date_entered asc", offset, countPerPage, fileNameFields, null, false);
                SugarCrmSessionHelper.ThrowApiErrorIfExist(response);
                var token = response.Entries;
                if (token.Count == 0)
                {
                    break;
                }
                entryList.AddRange(token);
                offset = response.NextOffset;
            }
            return entryList;
        }

        /// <summary>
        /// 外注依頼サーバーから取得した依頼に対してリクエストを送信します。
        /// </summary>
        /// <param name="scannedProfileData"></param>
        private void SendRequest(ScannedProfileData scannedProfileData)
        {
            // Each upload list read from the CSV becomes one web-service request. The running
            // image count is carried across lists through meishiCounter and logged at the end.
            var innerTimer = new TimeMeasure(true);
            var ixmelixId = scannedProfileData.CreateIxmelixIdData();
            MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "リクエスト送信", "開始", innerTimer.Start(), scannedProfileData.ScannedProfileName, "");
            int meishi_count = 0;
            TextFieldParser csvParser = scannedProfileData.CreateScannedProfileCsvParser();
            bool skipLine = false;
            var meishiCounter = 0;
            while (!csvParser.EndOfData)
            {
                // The first row is read and discarded as the header. Every later iteration passes
                // the parser, positioned after that row, to CreateMeishiImageUploadList.
                if (!skipLine)
                {
                    csvParser.ReadFields();

                    skipLine = true;
                    continue;
                }
                var imageUploadList = MeishiImageUploadList.CreateMeishiImageUploadList(csvParser, scannedProfileData.ScannedProfileName,
                                                                                        m_settings.IxmelixWebService.ImageBaseUrl,
                                                                                        ref meishiCounter);
                // A new service session is created for each upload list, using the configured
                // public key and URL.
                var ixmelixWebservice = new IxmelixServiceSession(m_settings.IxmelixWebService.PublicKey, m_settings.IxmelixWebService.Url, ConfigManager.HomePath);
                Ixmelix.UploadResponse response = ixmelixWebservice.Request(imageUploadList.CreateUploadParam(ixmelixWebservice.PublicKey));
                // The returned image IDs are appended to the list file under
                // IxmelixIdListDirectory, so IDs from every request for this profile accumulate
                // there.
                ixmelixId.AppendIxmelixListFile(m_settings.IxmelixIdListDirectory, response.images);
            }
            meishi_count = meishiCounter;
            MeishiLogWriter.Write("ユニメディア対応 依頼バッチ", "リクエスト送信", "終了", innerTimer.Stop(), scannedProfileData.ScannedProfileName, meishi_count, 0, "");
        }
        #endregion
    }
}
