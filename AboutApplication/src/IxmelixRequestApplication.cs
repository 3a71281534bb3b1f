/*
 * Runs a two-phase batch over scan-data entries held on one or more CRM servers. The request phase
 * looks for entries whose outsource status is 'not_started'. For each, it copies the scanned
 * images into a per-request folder, sends the image list to an external service through
 * IxmelixServiceSession, and marks the entry 'in_progress'. The receive phase looks for
 * 'in_progress' entries whose text results have arrived in a response folder. It merges those
 * results into the request's ScannedProfile.csv and marks the entry 'received'. Per-entry
 * identifiers sit in instance fields that image-URL building reads, so they must be set before
 * SendRequest runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using System.Reflection;
using Microsoft.VisualBasic.FileIO;
using AboutPlugin;
using AboutUtil;
using AboutVerifier;
using HotProfile.MeishiCenter.Request;
using AboutSugarCrm;
using AboutApplication.Ixmelix;

namespace AboutApplication
{ 
    /// <summary>
    /// Batch application driven through the SimpleApplication overrides: Load must run before
    /// CreateDocumentItemIndex, because the latter relies on m_settings and m_timer.
    /// </summary>
    public class IxmelixRequestApplication : SimpleApplication
    {
        /// <summary>
        /// Settings deserialized in Load; stays null if the settings file could not be turned into
        /// an object, which CreateDocumentItemIndex checks for before doing any work.
        /// </summary>
        protected SelleriaRequestSettings m_settings;
        /// <summary>
        /// Service name, contract id and request id of the entry being processed, set at the top of
        /// each entry loop iteration; MakeImageFileFullName reads them, so their values always
        /// belong to the most recently visited entry.
        /// </summary>
        private string m_serviceName;
        private string m_contractId;
        private string m_requestId;

        /// <summary>
        /// Relative name handed to ConfigManager.Deserialize and quoted in the error messages when
        /// settings are missing.
        /// </summary>
        private string SETTING_FILE_NAME = "ixmelixrequest-settings.txt";
        /// <summary>
        /// Timer spanning the whole run, started in CreateDocumentItemIndex and stopped at its end
        /// or on a settings failure.
        /// </summary>
        private TimeMeasure m_timer;

        /// <summary>
        /// Reads base settings first, then this application's own settings, then prepares the
        /// dedicated log writer used by every later step.
        /// </summary>
        public override void Load(string path)
        {
            LogWriter.Write(LogLevel.Info, "アプリケーション設定ファイルの読込 Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // Base loading comes first so that whatever it sets up is in place before this class's
            // settings are read.
            base.Load(path);

            m_timer = new TimeMeasure(true);
            // The cast result may be null; no validation happens here, all checks are deferred to
            // CreateDocumentItemIndex.
            m_settings = (SelleriaRequestSettings)ConfigManager.Deserialize(typeof(SelleriaRequestSettings), SETTING_FILE_NAME);
            MeishiLogWriter.Init();
            LogWriter.Write(LogLevel.Info, "アプリケーション設定ファイルの読込 End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// Main entry point: validates settings, then runs the request phase over every server,
        /// then the receive phase over every server. Missing settings or a failed counter update
        /// throw and abort the run; a bad server config, a failed login or an empty result skips
        /// only that server; per-entry problems skip only that entry.
        /// </summary>
        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            MeishiLogWriter.Write("ユニメディアバッチ", "メイン処理", "開始", m_timer.Start(), "", "");

            // Reused by both phases to hold the number of entries fetched from the current server.
            int total;
            result.start = DateTime.Now;
            // A null settings object means Load could not read the settings file; throwing here
            // stops both phases before any server is touched.
            if (m_settings == null)
            {
                string msg = string.Format("動作設定がありません。{0}を確認して下さい。", SETTING_FILE_NAME);
                LogWriter.Write(LogLevel.Error, msg, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                MeishiLogWriter.Write("ユニメディアバッチ", "メイン処理", "失敗", m_timer.Stop(), "", msg);
                throw new Exception(msg);
            }

            // With no servers configured there is nothing to query, so this is treated as fatal
            // rather than as an empty run.
            if (m_settings.SugarCrmServers == null || m_settings.SugarCrmServers.Count <= 0)
            {
                string msg = string.Format("スキャンデータモジュールへの接続先設定がありません。{0}を確認して下さい。", SETTING_FILE_NAME);
                LogWriter.Write(LogLevel.Error, msg, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                MeishiLogWriter.Write("ユニメディアバッチ", "メイン処理", "失敗", m_timer.Stop(), "", msg);
                throw new Exception(msg);
            }

            // Separate timer for the phase logs, restarted between the request and receive phases,
            // while m_timer covers the whole run.
            var timer = new TimeMeasure(true);
            MeishiLogWriter.Write("ユニメディアバッチ", "依頼バッチ", "開始", timer.Start(), "", "");

            // Normalizes the base URL to end in exactly one slash, e.g. a value ending in two
            // slashes ends in one, so that SetUploadParam and MakeImageFileFullName can append
            // relative paths directly.
            m_settings.ResponseBaseUrl = m_settings.ResponseBaseUrl.TrimEnd(new char[] { '/' });
            m_settings.ResponseBaseUrl += "/";

            // Request phase: each server is handled independently with its own login session, and
            // a server failure moves on to the next server.
            foreach (var sugarCrmServer in m_settings.SugarCrmServers)
            {
                // A server with no module, URL or user is skipped, not treated as fatal, so the
                // other configured servers still run.
                if (ExistIncorrectServerSetting(sugarCrmServer))
                {
                    string msg = string.Format("スキャンデータモジュールへの接続先設定が不正です。{0}への接続をスキップします。", sugarCrmServer.Url);
                    LogWriter.Write(LogLevel.Error, msg, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    MeishiLogWriter.Write("ユニメディアバッチ", "依頼リスト取得", "失敗", "", "", msg);
                    continue;
                }
                LogWriter.Write(LogLevel.Error, "名刺データ化依頼の読込み開始:" + sugarCrmServer.Url, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                WriteMessage(bw, 0, string.Format("{0}への接続中...", sugarCrmServer.Url));

                // The session is disposed at the end of each server's block, including when a
                // continue skips the rest.
                using (var session = this.LoginSugarCrm(sugarCrmServer))
                {
                    // An empty session id is how a failed login shows up here; the server is
                    // skipped, not the whole batch.
                    if (string.IsNullOrEmpty(session.Id))
                    {
                        string msg = string.Format("ログイン出来ませんでした。処理を終了します。{0}への接続をスキップします。", sugarCrmServer.Url);
                        WriteMessage(bw, 0, msg);
                        LogWriter.Write(LogLevel.Error, msg, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                        MeishiLogWriter.Write("ユニメディアバッチ", "依頼リスト取得", "失敗", "", "", msg);
                        continue;
                    }

                    WriteMessage(bw, 0, "名刺データ化依頼の読込み中...[リクエスト処理]");
                    // The status filter is ANDed with any query configured for the server; see
                    // GetScanDataEntries.
                    var scanEntries = this.GetScanDataEntries(session, sugarCrmServer, "outsource_status_c = 'not_started'");
                    // A null list is counted as zero entries, so the zero check below covers both
                    // cases.
                    total = scanEntries == null ? 0 : scanEntries.Count;
                    LogWriter.Write(LogLevel.Error, string.Format("対象依頼の取得 {0}件", total), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    // Nothing pending on this server; continue moves on to the next server.
                    if (total == 0)
                    {
                        string msg = string.Format("対象依頼が存在しないため、処理を終了します。");
                        WriteMessage(bw, 0, msg);
                        LogWriter.Write(LogLevel.Error, msg, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                        MeishiLogWriter.Write("ユニメディアバッチ", "依頼リスト取得", "終了", "", "", msg);
                        continue;
                    }

                    int processed = 0;
                    foreach (var entry in scanEntries)
                    {
                        // Sets the shared fields first, because the exclusion check, the image
                        // paths and MakeImageFileFullName (reached through SendRequest) all read
                        // them.
                        m_serviceName = GetString(entry.Get("service_name_c"));
                        m_contractId = GetString(entry.Get("contract_id_c"));
                        m_requestId = GetString(entry.Get("request_id_c"));

                        // Excluded customers are skipped without touching their retry counter or
                        // status, so they stay 'not_started' and are fetched again on every run.
                        if (IsExcludeCustomer(m_serviceName, m_contractId))
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("除外リストの顧客を除外しました。[サービス：{0} 顧客ID:{1}]", m_serviceName, m_contractId), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            continue;
                        }

                        // The stored attempt counter; empty or non-numeric text leaves
                        // processCount at 0, since TryParse outputs 0 on failure.
                        string strProcessCount = GetString(entry.Get("request_process_count_c"));
                        int processCount = 0;
                        if (!string.IsNullOrEmpty(strProcessCount))
                        {
                            int.TryParse(strProcessCount, out processCount);
                        }

                        // Skips an entry once its counter is greater than RetryCount. With
                        // RetryCount 3, an entry starting from no counter is attempted at counts
                        // 0, 1, 2 and 3 and then skipped on the fifth run, when the stored value
                        // is 4.
                        if (processCount > m_settings.RetryCount)
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("リトライ回数を超えているため処理をキャンセルします。依頼ID：{0}", m_requestId), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            processed++;
                            continue;
                        }

                        // The counter only feeds the progress message; skipped entries after this
                        // point are still counted.
                        processed++;
                        WriteMessage(bw, 0, string.Format("依頼の処理中... ({0}件中{1}件目) 依頼ID：{2}", total, processed, m_requestId));

                        //実行回数を+1して更新
                        processCount++;
                        // The new attempt count is written before copying or sending, so an
                        // attempt is consumed even when a later step of this entry fails.
                        Dictionary<string, object> nameValuePairs = new Dictionary<string, object>();
                        nameValuePairs.Add("request_process_count_c", processCount);
                        // Updates only the counter field of this entry, identified by entry.Id, in
                        // the hmk_ScanDataContainers module.
                        var setEntryResponse = session.SetEntry("hmk_ScanDataContainers", nameValuePairs, entry.Id);
                        // An empty id in the response means the update failed; this throws out of
                        // the whole method, ending both phases, rather than skipping the entry.
                        if (string.IsNullOrEmpty(setEntryResponse.Id))
                        {
                            string msg = string.Format("実行回数(hmk_ScanDataContainers.{3})の更新に失敗しました。エラーナンバー：{0} エラー：{1} 詳細：{2}", setEntryResponse.ErrorNumber, setEntryResponse.Error, setEntryResponse.ErrorDescription, "request_process_count_c");
                            LogWriter.Write(LogLevel.Error, msg, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            throw new Exception(msg);
                        }

                        // Relative folder of the request under DataDirectoryBasePath; SendRequest
                        // reads ScannedProfile.csv from it and writes cardid_list.txt into it.
                        var requestedPath = this.GetString(entry.Get("requested_path_c"));
                        if (string.IsNullOrEmpty(requestedPath))
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("依頼パスを取得できなかったため処理をスキップします。[依頼ID：{0}]", m_requestId), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            continue;
                        }

                        // Source images sit in a ScannedImage subfolder of the request folder.
                        string srcDir = Path.Combine(m_settings.DataDirectoryBasePath, requestedPath, "ScannedImage");
                        // The destination nests service, contract and request ids under
                        // ImageDirectory, the same nesting MakeImageFileFullName puts in the image
                        // URLs sent to the service.
                        string dstDir = Path.Combine(m_settings.ImageDirectory, m_serviceName, m_contractId, m_requestId);

                        //依頼フォルダへコピー
                        var success = CopyFiles(srcDir, dstDir);
                        // A failed copy leaves the status at 'not_started', so the entry is picked
                        // up again next run while its counter keeps rising.
                        if (!success)
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("画像のコピーに失敗しました。[依頼ID：{0}]", m_requestId), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            continue;
                        }

                        //依頼IDをレスポンスに送信
                        success = SendRequest(Path.Combine(m_settings.DataDirectoryBasePath, requestedPath), m_contractId, m_requestId);
                        // SendRequest has already logged the failure; the status is left
                        // unchanged, so the entry is retried on later runs until the retry limit
                        // is passed.
                        if (!success)
                        {
                            //失敗したらスキップ
                            continue;
                        }

                        //ステータスを更新
                        ChangeOutsourceStatus(session, entry, "in_progress");
                        // Both status fields move to 'in_progress'; the outsource status is what
                        // makes the receive phase find this entry. These two SetEntry calls do not
                        // check their responses.
                        ChangeWorkStatus(session, entry, "in_progress");
                    }
                }
            }

            // End of the request phase; the receive phase below runs even when the request phase
            // skipped every server.
            LogWriter.Write(LogLevel.Error, "ユニメディア依頼処理 終了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            MeishiLogWriter.Write("ユニメディアバッチ", "依頼バッチ", "終了", timer.Stop(), "", "");

            //受信
            MeishiLogWriter.Write("ユニメディアバッチ", "受信バッチ", "開始", timer.Restart(), "", "");
            // Receive phase: the same per-server loop and login, now picking entries the request
            // phase moved to 'in_progress'.
            LogWriter.Write(LogLevel.Error, "受信データ処理バッチ開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            // Servers are not rechecked with ExistIncorrectServerSetting here; every configured
            // server is logged in to again.
            foreach (var sugarCrmServer in m_settings.SugarCrmServers)
            {
                LogWriter.Write(LogLevel.Error, "名刺データ化依頼の読込み開始:" + sugarCrmServer.Url, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                WriteMessage(bw, 0, string.Format("{0}への接続中...", sugarCrmServer.Url));

                using (var session = this.LoginSugarCrm(sugarCrmServer))
                {
                    // Failed login skips this server only, as in the request phase.
                    if (string.IsNullOrEmpty(session.Id))
                    {
                        WriteMessage(bw, 0, "ログイン出来ませんでした。処理を終了します。");
                        LogWriter.Write(LogLevel.Error, "ログイン出来ませんでした。処理を終了します。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                        continue;
                    }

                    WriteMessage(bw, 0, "名刺データ化依頼の読込み中...[受信データ処理]");
                    // Includes entries marked in earlier runs whose results had not all arrived
                    // then.
                    var scanEntries = this.GetScanDataEntries(session, sugarCrmServer, "outsource_status_c = 'in_progress'");
                    total = scanEntries == null ? 0 : scanEntries.Count;
                    LogWriter.Write(LogLevel.Error, string.Format("対象依頼の取得 {0}件", total), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    if (total == 0)
                    {
                        WriteMessage(bw, 0, "対象依頼が存在しないため、処理を終了します。");
                        LogWriter.Write(LogLevel.Error, "対象依頼が存在しないため、処理を終了します。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                        continue;
                    }

                    int processed = 0;
                    foreach (var entry in scanEntries)
                    {
                        m_serviceName = GetString(entry.Get("service_name_c"));
                        m_contractId = GetString(entry.Get("contract_id_c"));
                        m_requestId = GetString(entry.Get("request_id_c"));

                        // The receive phase keeps its own counter, separate from
                        // request_process_count_c, checked against the same RetryCount limit.
                        string strProcessCount = GetString(entry.Get("receive_process_count_c"));
                        int processCount = 0;
                        if (!string.IsNullOrEmpty(strProcessCount))
                        {
                            int.TryParse(strProcessCount, out processCount);
                        }

                        // Same limit rule as the request phase: a stored value greater than
                        // RetryCount skips the entry without changing its status.
                        if (processCount > m_settings.RetryCount)
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("リトライ回数を超えているため処理をキャンセルします。依頼ID：{0}", m_requestId), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            processed++;
                            continue;
                        }

                        // Expected number of cards; empty or non-numeric text becomes 0 and the
                        // entry is skipped below.
                        var strCardCount = GetString(entry.Get("card_count_c"));
                        int cardCount = 0;
                        if (!string.IsNullOrEmpty(strCardCount))
                        {
                            int.TryParse(strCardCount, out cardCount);
                        }
                        // With zero cards there is nothing to wait for or merge, and skipping here
                        // also guarantees files[0] exists inside UpdateScannedProfile.
                        if (cardCount <= 0)
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("依頼枚数が0枚のため処理をスキップします。依頼ID：{0}", m_requestId), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            continue;
                        }

                        // Results are looked up under a 'response' folder beside ImageDirectory,
                        // keyed by contract and request id only, without the service name level
                        // used for the request images.
                        string imageDir = Path.Combine(m_settings.ImageDirectory, "..", "response");
                        imageDir = Path.Combine(imageDir, m_contractId, m_requestId);

                        // A missing folder means nothing has arrived yet; the counter is not
                        // raised, so waiting does not use up retries.
                        if (!Directory.Exists(imageDir))
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("まだ受信していないため処理をスキップします。依頼ID：{0}", m_requestId), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            continue;
                        }

                        // Each received card is one .txt file; other files in the folder are not
                        // counted.
                        string[] files = Directory.GetFiles(imageDir, "*.txt");
                        // Merging waits for at least cardCount result files, e.g. 3 of 5 skips the
                        // entry until a later run. Once enough have arrived, the copied request
                        // images are deleted first, before the counter update and the merge.
                        if (files.Length < cardCount)
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("受信枚数が依頼枚数に達していないため処理をスキップします。依頼ID：{0}, 受信枚数：{1}", m_requestId, files.Length), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            continue;
                        }
                        //画像削除
                        this.DeleteRequestImages(Path.Combine(m_settings.ImageDirectory, m_serviceName, m_contractId, m_requestId));

                        //実行回数を+1して更新
                        processCount++;
                        // The receive counter is written only after the results are complete, so
                        // only runs that attempt the merge use up retries.
                        Dictionary<string, object> nameValuePairs = new Dictionary<string, object>();
                        nameValuePairs.Add("receive_process_count_c", processCount);
                        // As in the request phase, a failed counter update throws and ends the
                        // whole run.
                        var setEntryResponse = session.SetEntry("hmk_ScanDataContainers", nameValuePairs, entry.Id);
                        if (string.IsNullOrEmpty(setEntryResponse.Id))
                        {
                            string msg = string.Format("実行回数(hmk_ScanDataContainers.{3})の更新に失敗しました。エラーナンバー：{0} エラー：{1} 詳細：{2}", setEntryResponse.ErrorNumber, setEntryResponse.Error, setEntryResponse.ErrorDescription, "receive_process_count_c");
                            LogWriter.Write(LogLevel.Error, msg, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            throw new Exception(msg);
                        }

                        string requestPath = GetString(entry.Get("requested_path_c"));
                        // The request folder is the same one SendRequest read and wrote, so
                        // cardid_list.txt from the request phase is found there.
                        var success = UpdateScannedProfile(Path.Combine(m_settings.DataDirectoryBasePath, requestPath), files);
                        // Only a successful merge moves the entry to 'received'; on failure it
                        // stays 'in_progress' and is merged again next run, within the retry
                        // limit.
                        if (success)
                        {
                            //ステータスを更新
                            ChangeOutsourceStatus(session, entry, "received");
                        }
                        else
                        {
                            LogWriter.Write(LogLevel.Error, string.Format("ScannedProfileの更新に失敗しました。依頼ID：{0}, 受信枚数：{1}", m_requestId, files.Length), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            continue;
                        }
                    }
                }
            }

            LogWriter.Write(LogLevel.Error, "受信データ処理バッチ終了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            MeishiLogWriter.Write("ユニメディアバッチ", "受信バッチ", "終了", timer.Stop(), "", "");

            // Stops the whole-run timer started at the top of this method; this line is not
            // reached when an exception ends the run.
            MeishiLogWriter.Write("ユニメディアバッチ", "メイン処理", "終了", m_timer.Stop(), "", "");
        }

        /// <summary>
        /// 除外リストの顧客か判定する処理
        /// </summary>
        /// <returns>true：除外顧客、false：対象顧客</returns>
        private bool IsExcludeCustomer(string serviceName, string contractId)
        {
            // Both the service and the contract id must match one configured entry; a customer
            // matching on only one of the two is not excluded.
            foreach (var customer in m_settings.ExcludeCustomers)
            {
                if (serviceName == customer.Service && contractId == customer.ContractId)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Copies only the top-level files of srcDir into dstDir, creating dstDir when needed and
        /// overwriting files of the same name. A missing source folder or any exception gives
        /// false; files copied before an exception stay in dstDir.
        /// </summary>
        private bool CopyFiles(string srcDir, string dstDir)
        {
            try
            {
                if (!Directory.Exists(srcDir))
                {
                    return false;
                }

                if (!Directory.Exists(dstDir))
                {
                    Directory.CreateDirectory(dstDir);
                }

                var srcFiles = Directory.GetFiles(srcDir);
                foreach (var srcFile in srcFiles)
                {
                    var fileName = Path.GetFileName(srcFile);
                    var dstFile = Path.Combine(dstDir, fileName);
                    File.Copy(srcFile, dstFile, true);
                }

            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the top-level files, then the folder itself; the folder delete is not recursive,
        /// so leftover subfolders make it throw. Errors are only logged, so a failed delete never
        /// stops the receive phase. A missing folder is a silent no-op.
        /// </summary>
        private void DeleteRequestImages(string imageDirPath)
        {
            if (Directory.Exists(imageDirPath))
            {
                try
                {
                    string[] files = Directory.GetFiles(imageDirPath);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }
                    Directory.Delete(imageDirPath);
                }
                catch (System.Exception)
                {
                    string msg = string.Format("画像フォルダを削除できませんでした。フォルダ：{0}", imageDirPath);
                    LogWriter.Write(LogLevel.Error, msg, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
            }
        }

        /// <summary>
        /// Null becomes an empty string, so fields missing from an entry compare and combine like
        /// empty values.
        /// </summary>
        private string GetString(object obj)
        {
            return obj == null ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// Checks module, URL and user in that order and logs only the first one that is missing;
        /// the password is not checked.
        /// </summary>
        private bool ExistIncorrectServerSetting(AboutVerifier.SugarCrmServer sugarCrmServer)
        {
            if (string.IsNullOrEmpty(sugarCrmServer.Module))
            {
                LogWriter.Write(LogLevel.Error, "モジュール名が設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;
            }
            if (string.IsNullOrEmpty(sugarCrmServer.Url))
            {
                LogWriter.Write(LogLevel.Error, "接続先のアドレスが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;
            }
            if (string.IsNullOrEmpty(sugarCrmServer.User))
            {
                LogWriter.Write(LogLevel.Error, "接続ユーザーが設定されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The REST path is appended with no separator, so the configured Url needs a trailing
        /// slash to form the endpoint. The session is returned even if login failed; callers detect
        /// that through an empty session id.
        /// </summary>
        private SugarCrmSession LoginSugarCrm(AboutVerifier.SugarCrmServer sugarCrmServer)
        {
            var session = new SugarCrmSession();
            session.Login(sugarCrmServer.Url + "service/v2/rest.php", sugarCrmServer.User, sugarCrmServer.Password);
            return session;
        }

        /// <summary>
        /// Pages through the module in ascending date_entered order and gathers every matching
        /// entry into one list; the list is never null.
        /// </summary>
        private List<SugarCrmEntry> GetScanDataEntries(SugarCrmSession session, AboutVerifier.SugarCrmServer sugarCrmServer, string additionalQuery)
        {
            // Zero or negative settings fall back to 10000 pages of 10 entries each.
            int maxPage = sugarCrmServer.MaxPage <= 0 ? 10000 : sugarCrmServer.MaxPage;
            int max = sugarCrmServer.Max <= 0 ? 10 : sugarCrmServer.Max;

            List<SugarCrmEntry> scanEntries = new List<SugarCrmEntry>();
            int offset = 0;

            // Combines the configured query with the status filter. With Query "a" and filter "b"
            // the result is "(a) AND (b)"; when either one is empty, the other is used alone.
            string query = "";
            if (string.IsNullOrEmpty(additionalQuery))
            {
                query = sugarCrmServer.Query;
            }
            else if (string.IsNullOrEmpty(sugarCrmServer.Query))
            {
                query = additionalQuery;
            }
            else
            {
                query = string.Format("({0}) AND ({1})", sugarCrmServer.Query, additionalQuery);
            }

            LogWriter.Write(LogLevel.Debug, string.Format("対象依頼の取得クエリ：{0} モジュール：{1}", query, sugarCrmServer.Module), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            // Stops after maxPage requests, on an empty page, or when the server reports a next
            // offset of 0; otherwise it continues from the offset the server returns.
            while (maxPage-- > 0)
            {
                var response = session.GetEntryList(sugarCrmServer.Module, query, "date_entered asc", offset, max);
                var entries = response.Entries;
                if (entries.Count == 0)
                {
                    break;
                }
                scanEntries.AddRange(entries);

                offset = response.NextOffset;
                if (offset == 0)
                {
                    break;
                }
            }
            return scanEntries;
        }

        /// <summary>
        /// Writes only outsource_status_c; the SetEntry result is not inspected, so a failed update
        /// does not show up here.
        /// </summary>
        private void ChangeOutsourceStatus(AboutSugarCrm.SugarCrmSession session, AboutSugarCrm.SugarCrmEntry entry, string status)
        {
            Dictionary<string, object> nameValuePairs = new Dictionary<string, object>();
            nameValuePairs.Add("outsource_status_c", status);
            session.SetEntry("hmk_ScanDataContainers", nameValuePairs, entry.Id);
        }

        /// <summary>
        /// Same as ChangeOutsourceStatus but for the status2_c field.
        /// </summary>
        private void ChangeWorkStatus(AboutSugarCrm.SugarCrmSession session, AboutSugarCrm.SugarCrmEntry entry, string status)
        {
            Dictionary<string, object> nameValuePairs = new Dictionary<string, object>();
            nameValuePairs.Add("status2_c", status);
            session.SetEntry("hmk_ScanDataContainers", nameValuePairs, entry.Id);
        }

        /// <summary>
        /// Rewrites ScannedProfile.csv in requestPath with the received result files. Each data row
        /// is matched, by position, to a unique id from cardid_list.txt and then to the file named
        /// after that id. It returns false on any mismatch or exception and writes the file only
        /// after every row has been built, so a failure leaves the CSV untouched.
        /// </summary>
        private bool UpdateScannedProfile(string requestPath, string[] files)
        {
            var timer = new TimeMeasure(true);
            string contractName = "";
            try
            {
                // Takes the text after the last backslash as a log label, e.g. a path ending in
                // "\abc" gives "abc"; with no backslash LastIndexOf gives -1, so the whole path is
                // used.
                contractName = requestPath.Substring(requestPath.LastIndexOf("\\") + 1);
            }
            catch (Exception)
            {

            }

            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "開始", timer.Start(), contractName, "");

            try
            {
                //cardid_list.txt読込
                string cardidList = Path.Combine(requestPath, "cardid_list.txt");
                // Maps row numbers ("0", "1", …) to unique ids, as written by SaveCardIdList. A
                // duplicate row number makes Add throw, which the outer catch turns into false.
                Dictionary<string, string> cardidMap = new Dictionary<string, string>();

                using (var parser = new TextFieldParser(cardidList, Encoding.GetEncoding("UTF-8")))
                {
                    parser.SetDelimiters(new string[] { "\t" });
                    while (!parser.EndOfData)
                    {
                        var cols = parser.ReadFields();
                        cardidMap.Add(cols[0], cols[1]);
                    }

                    // Every received file must have exactly one list entry; e.g. 5 list lines
                    // against 6 files fails the merge.
                    if (cardidMap.Count != files.Length)
                    {
                        MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", timer.Stop(), contractName, string.Format("名刺IDリストと受信データ数に差異があります。名刺ID：{0} 受信数：{1}", cardidMap.Count, files.Length));
                        return false;
                    }
                }

                //ScannedProfile.csv読込
                var scannedProfileCsv = Path.Combine(requestPath, "ScannedProfile.csv");
                var header = "";
                var body = "";

                using (var parser = new TextFieldParser(scannedProfileCsv, Encoding.GetEncoding("UTF-8")))
                {
                    parser.HasFieldsEnclosedInQuotes = true;
                    parser.SetDelimiters(new string[] { "," });
                    parser.TrimWhiteSpace = false;

                    // All result files come from one folder, so the first file's folder is used to
                    // build each card's path; the caller guarantees at least one file.
                    string dir = Path.GetDirectoryName(files[0]);
                    int cardIndex = 0;

                    while (!parser.EndOfData)
                    {
                        // The first row read is the header. It is padded to the 40-column layout:
                        // 38 columns get two new headings, 39 get one, and 40 or more are kept. 37
                        // or fewer fail.
                        if (string.IsNullOrEmpty(header))
                        {
                            var colsHeader = parser.ReadFields();
                            header = CombineCsvData(colsHeader);
                            if (colsHeader.Length == 38)
                            {
                                header += ",\"仮登録ID\",\"手書きメモ\"";
                            }
                            else if (colsHeader.Length == 39)
                            {
                                header += ",\"手書きメモ\"";
                            }
                            else if (colsHeader.Length <= 37)
                            {
                                string msg = string.Format("ScannedProfileの列数が不正です。[ヘッダー] row length={0}", colsHeader.Length);
                                MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", timer.Stop(), contractName, msg);
                                return false;
                            }
                            //ヘッダーの場合は次の行へ
                            continue;
                        }

                        // Row numbers count data rows from 0, matching the image ids SendRequest
                        // sent from the same CSV. A missing key throws KeyNotFoundException and
                        // ends in false.
                        var cardId = cardidMap[cardIndex.ToString()];
                        var receiveDataPath = Path.Combine(dir, string.Format("{0}.txt", cardId));
                        if (!File.Exists(receiveDataPath))
                        {
                            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", timer.Stop(), contractName, string.Format("受信データ：{0}が見つかりません。", receiveDataPath));
                            return false;
                        }

                        //取込みデータ読込
                        Dictionary<string, string> receiveData = new Dictionary<string, string>();
                        // Loads the tab-separated key/value pairs of this card's result file.
                        GetReceiveData(receiveDataPath, ref receiveData);

                        //ScannedProfile.csv読込
                        var cols = parser.ReadFields();
                        // Columns up to index 37 are written below, so a row must have at least 38
                        // columns.
                        if (cols.Length <= 37)
                        {
                            string msg = string.Format("ScannedProfileの列数が不正です。[1] row length={0}", cols.Length);
                            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", timer.Stop(), contractName, msg);
                            return false;
                        }

                        // Copies the received fields into fixed CSV columns; columns 8 and 15 keep
                        // their existing values, and a key missing from the result becomes an
                        // empty string.
                        cols[1] = GetValue(receiveData, "lastname");
                        cols[2] = GetValue(receiveData, "firstname");
                        cols[3] = GetValue(receiveData, "lastname_kana");
                        cols[4] = GetValue(receiveData, "firstname_kana");
                        cols[5] = GetValue(receiveData, "company");
                        cols[6] = GetValue(receiveData, "company_kana");
                        cols[7] = GetValue(receiveData, "department");
                        cols[9] = GetValue(receiveData, "section");
                        cols[10] = GetValue(receiveData, "zip");
                        cols[11] = GetValue(receiveData, "prefectures");
                        cols[12] = GetValue(receiveData, "address1");
                        cols[13] = GetValue(receiveData, "address2");
                        cols[14] = GetValue(receiveData, "telephone");
                        cols[16] = GetValue(receiveData, "fax");
                        cols[17] = GetValue(receiveData, "cellphone");
                        cols[18] = GetValue(receiveData, "email");
                        cols[19] = GetValue(receiveData, "url");
                        // An empty last name marks the card as not billable through a note in
                        // column 37; otherwise any earlier note is cleared.
                        if (string.IsNullOrEmpty(cols[1]))
                        {
                            cols[37] = "規定の項目をデータ化できなかったため本名刺は課金対象外となります。";
                        }
                        else
                        {
                            cols[37] = "";
                        }

                        // Brings each row to 40 columns, like the header. A 38-column row gets an
                        // empty column plus the handwritten date, a 39-column row gets the date,
                        // and a 40+ column row has column 39 overwritten.
                        var dateStamp = "";
                        if (cols.Length == 38)
                        {
                            dateStamp = string.Format(",\"{0}\",\"{1}\"", "", GetValue(receiveData, "hand_written_date"));
                        }
                        else if (cols.Length == 39)
                        {
                            dateStamp = string.Format(",\"{0}\"",GetValue(receiveData, "hand_written_date"));
                        }
                        else if (cols.Length >= 40)
                        {
                            cols[39] = GetValue(receiveData, "hand_written_date");
                        }
                        else
                        {
                            string msg = string.Format("ScannedProfileの列数が不正です。[2] row length={0}", cols.Length);
                            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", timer.Stop(), contractName, msg);
                            return false;
                        }

                        // The extra columns are appended as already-quoted text after the row has
                        // been joined by CombineCsvData.
                        body += CombineCsvData(cols);
                        if (!string.IsNullOrEmpty(dateStamp))
                        {
                            body += dateStamp;
                        }
                        body += "\r\n";

                        cardIndex++;
                    }
                }

                //ScannedProfile.csvへ保存
                using (var sw = new StreamWriter(scannedProfileCsv, false, Encoding.GetEncoding("UTF-8")))
                {
                    // Header and body are joined with CRLF, and the file is overwritten, not
                    // appended.
                    body = string.Format("{0}\r\n{1}", header, body);
                    sw.Write(body);
                }
            }
            catch (Exception e)
            {
                MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "失敗", timer.Stop(), contractName, e.Message);
                return false;
            }

            MeishiLogWriter.Write("ユニメディアバッチ", "OCRデータ更新", "終了", timer.Stop(), contractName, "");

            return true;
        }

        /// <summary>
        /// 受信データを取り出し
        /// </summary>
        /// <param name="dic">取り出すデータの辞書</param>
        /// <param name="key">キー</param>
        private string GetValue(Dictionary<string, string> dic, string key)
        {
            // A missing key yields an empty string, so absent result fields blank their CSV
            // columns rather than failing.
            if (dic.ContainsKey(key))
            {
                return dic[key];
            }
            return string.Empty;
        }

        /// <summary>
        /// 配列CSV出力形式に連結して返す
        /// </summary>
        private string CombineCsvData(string[] rowData)
        {
            // Quotes every field and doubles embedded quotes, e.g. a"b becomes "a""b"; a null
            // field becomes "" and an empty array yields an empty string.
            string strRow = "";
            for(int i=0; i<rowData.Length; i++)
            {
                if (i > 0)
                {
                    strRow += ",";
                }
                strRow += string.Format("\"{0}\"", (rowData[i] ?? string.Empty).Replace("\"", "\"\""));
            }
            return strRow;
        }

        /// <summary>
        ///  取込みデータ読込み
        /// </summary>
        private void GetReceiveData(string receiveDataFile, ref Dictionary<string, string> receiveData)
        {
            // Each line must hold a key and a value separated by a tab. A line with fewer fields
            // makes cols[1] throw, and a repeated key makes Add throw; both propagate to
            // UpdateScannedProfile.
            try
            {
                using (var parser = new TextFieldParser(receiveDataFile, Encoding.GetEncoding("UTF-8")))
                {
                    parser.SetDelimiters(new string[] { "\t" });

                    while (!parser.EndOfData)
                    {
                        var cols = parser.ReadFields();
                        receiveData.Add(cols[0], cols[1]);
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 依頼の名刺画像をユニメディアへ送信する。ScannedProfile.csvの行順(0から)を画像IDとし、表面は32列、裏面は33列の
        /// 画像を1メッセージ50枚までで送り、返ってきた画像ユニークIDをcardid_list.txtに記録する。
        /// </summary>
        private bool SendRequest(string requestPath, string contractId, string requestId)
        {
            var timer = new TimeMeasure(true);
            MeishiLogWriter.Write("ユニメディアバッチ", "リクエスト送信", "開始", timer.Start(), requestId, "");
            try
            {
                // SaveCardIdList appends per batch, so the old list is removed first to keep
                // retried requests from stacking entries; File.Delete does not throw when the file
                // is absent.
                File.Delete(Path.Combine(requestPath, "cardid_list.txt"));
                var session = new IxmelixServiceSession(m_settings.PublicKey, m_settings.RequestUrl, ConfigManager.HomePath);
                // Batch of image descriptors for the next request, sent when it reaches 50 or when
                // the CSV ends.
                var images = new ArrayList();
                int imageId = 0;
                using (var parser = new TextFieldParser(Path.Combine(requestPath, "ScannedProfile.csv"), Encoding.GetEncoding("UTF-8")))
                {
                    parser.HasFieldsEnclosedInQuotes = true;
                    parser.SetDelimiters(new string[] { "," });
                    parser.TrimWhiteSpace = false;
                    // Skips the header row; imageId then counts data rows from 0, the same
                    // numbering UpdateScannedProfile uses for its lookups.
                    parser.ReadFields();
                    while (!parser.EndOfData)
                    {
                        var cols = parser.ReadFields();
                        // Backslashes are turned into slashes so GetFileName strips Windows-style
                        // folders as well, leaving only the file name for the image URL.
                        var front = SetUploadParamImgFront(Path.GetFileName(cols[32].Replace('\\', '/')), imageId);
                        // An empty column 33 means no back image, and the descriptor gets a null
                        // back side.
                        var back = string.IsNullOrEmpty(cols[33]) ? null : SetUploadParamImgBack(Path.GetFileName(cols[33].Replace('\\', '/')), imageId);
                        images.Add(new UploadParamImages(new UploadParamImg(front, back)));
                        imageId++;

                        // Keeps collecting until 50 images or the last row; e.g. 120 rows are sent
                        // as batches of 50, 50 and 20. A CSV with only a header sends nothing and
                        // returns true.
                        if (images.Count < 50 && !parser.EndOfData)
                        {
                            continue;
                        }
                        var response = session.Request(SetUploadParam(images.ToArray(), contractId, requestId));
                        // A missing image list or any reported error fails the whole request; ids
                        // from earlier batches already in cardid_list.txt are left in place.
                        if (response.images == null || (response.errors != null && response.errors.Count > 0))
                        {
                            MeishiLogWriter.Write("ユニメディアバッチ", "リクエスト送信", "失敗", timer.Stop(), requestId, "ユニメディアサービスAPIがエラーを返しました。");
                            return false;
                        }
                        // Records this batch's ids before clearing, so the list grows batch by
                        // batch in send order.
                        SaveCardIdList(response.images, requestPath);
                        images.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteException(string.Format("リクエスト送信に失敗しました。[依頼ID：{0}]", requestId), e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                MeishiLogWriter.Write("ユニメディアバッチ", "リクエスト送信", "失敗", timer.Stop(), requestId, e.Message);
                return false;
            }
            MeishiLogWriter.Write("ユニメディアバッチ", "リクエスト送信", "終了", timer.Stop(), requestId, "");
            return true;
        }

        /// <summary>
        /// Appends one "front image id TAB unique id" line per returned image; UpdateScannedProfile
        /// reads this back as its row-number-to-id map.
        /// </summary>
        private void SaveCardIdList(List<UploadResponseImages> images, string requestPath)
        {
            StringBuilder buf = new StringBuilder();
            foreach (var image in images)
            {
                buf.AppendFormat("{0}\t{1}\r\n", image.img.front_img_id, image.img.img_uid);
            }

            using (var sw = new StreamWriter(Path.Combine(requestPath, "cardid_list.txt"), true, Encoding.GetEncoding("UTF-8")))
            {
                sw.Write(buf.ToString());
            }
        }

        /// <summary>
        /// 画像ファイル名からレスポンスに登録するファイルパスを生成
        /// </summary>
        private string MakeImageFileFullName(string imageFileName)
        {
            // Re-checks the trailing slash so the URL is well formed even if the normalization in
            // CreateDocumentItemIndex has not run.
            string baseUrl = m_settings.ResponseBaseUrl;
            if (baseUrl.Substring(baseUrl.Length - 1, 1) != "/")
            {
                baseUrl += "/";
            }
            // Depends on the shared per-entry fields. E.g. file a.jpg for service S, contract C,
            // request R gives the base URL followed by images/S/C/R/a.jpg.
            return string.Format("{0}images/{1}/{2}/{3}/{4}", baseUrl, m_serviceName, m_contractId, m_requestId, imageFileName);
        }

        private UploadParam SetUploadParam(Array images, string contractId, string requestId)
        {
            // The contract id fills both client fields and the request id both user fields; the
            // results are posted back to DataReceiver.svc/Response under the base URL.
            var param = new UploadParam
            {
                client_id = contractId,
                client_name = contractId,
                user_id = requestId,
                username = requestId,
                ip_address = "0.0.0.0",
                response_url = m_settings.ResponseBaseUrl + "DataReceiver.svc/Response",
                public_key = m_settings.PublicKey,
                lang = "jp"
            };

            // Every request asks for a single category, "all".
            var category = new UploadParamCategory("all");
            var tempArray = new ArrayList();
            tempArray.Add(category);
            param.categories = tempArray.ToArray();
            param.service_plan = 1;
            param.group_id = 1;
            param.images = images;

            return param;
        }

        private UploadParamImgFront SetUploadParamImgFront(string strFileName, int imageId)
        {
            // The front image id is the row number as text, e.g. row 7 gives "7".
            return new UploadParamImgFront(MakeImageFileFullName(strFileName), imageId.ToString());
        }

        private UploadParamImgBack SetUploadParamImgBack(string strFileName, int imageId)
        {
            // The back image shares the front's number with an "R" suffix, e.g. row 7 gives "7R".
            return new UploadParamImgBack(MakeImageFileFullName(strFileName), imageId.ToString() + "R");
        }
    }
}
