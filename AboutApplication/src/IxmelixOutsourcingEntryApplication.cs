/*
 * Registers received outsourcing results with the SugarCRM outsourcing server. For each record
 * whose ID-list file has arrived, it checks that every listed image ID has a matching card-data
 * file. It then downloads the record's scanned profile, updates it, uploads it again, marks it
 * verified and moves the local folders to their archive folders. Load reads the settings and
 * starts the run timer, and CreateDocumentItemIndex validates them before running
 * EntryOutsoucingServer inside one login session. Settings, login, connection and list-reading
 * failures are logged and rethrown, ending the run, while failures after a record passes its
 * completeness check are logged and the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using AboutApplication.Ixmelix;
using AboutPlugin;
using AboutSugarCrm;
using AboutUtil;

namespace AboutApplication
{
    /// <summary>
    /// ユニメディア対応 外注依頼サーバー登録 バッチ
    /// </summary>
    public class IxmelixOutsourcingEntryApplication : SimpleApplication
    {
        #region 定数
        /// <summary>
        /// Passed to ConfigManager.Deserialize and quoted in every settings error message so the
        /// operator knows which file to fix.
        /// </summary>
        private const string SETTING_FILE_NAME = "ixmelixoutsourcingentry-settings.txt"; // 動作設定ファイル
        /// <summary>
        /// SugarCRM module queried by outsourcing record ID to fetch the requested card count for
        /// that record.
        /// </summary>
        private const string FILE_SHARE_MODULE = "hmk2_FileShares";
        /// <summary>
        /// Read from the first entry of the module response; a value of 0 or less makes the record
        /// be skipped.
        /// </summary>
        private const string COUNT_FIELD = "count_c"; // 名刺データ化枚数
        #endregion

        #region メンバ変数
        /// <summary>
        /// Set in Load from the deserialized settings file; ConfirmSettings rejects it when null,
        /// so later methods can dereference it freely.
        /// </summary>
        private IxmelixOutsourcingEntrySettings m_settings; // 動作設定
        /// <summary>
        /// Run-wide timer started in Load; its Stop value is written into each failure log and into
        /// the final end log of the run.
        /// </summary>
        private TimeMeasure m_timer;  // 処理時間計測
        #endregion

        #region 基底メソッドのオーバーライド
        /// <summary>
        /// MeishiLogWriter is initialised before base.Load and before any of its Write calls; the
        /// timer is started before deserialisation so logged run times include reading the
        /// settings.
        /// </summary>
        public override void Load(string path)
        {
            LogWriter.Write(LogLevel.Information, "アプリケーション設定ファイルの読込 Start", String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            MeishiLogWriter.Init();
            base.Load(path);

            m_timer = new TimeMeasure(true);  // 処理時間計測開始

            // The cast result is not checked here; CreateDocumentItemIndex calls ConfirmSettings
            // first, which fails the run on null or incomplete settings.
            m_settings = (IxmelixOutsourcingEntrySettings)ConfigManager.Deserialize(typeof(IxmelixOutsourcingEntrySettings), SETTING_FILE_NAME); // 動作設定を取得
            LogWriter.Write(LogLevel.Information, "アプリケーション設定ファイルの読込 End", String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// Logs the start, stamps result.start, then validates the settings so no connection is
        /// attempted with a bad configuration; every exception from the registration is logged and
        /// rethrown, so the end log is written only on success.
        /// </summary>
        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "メイン処理", "開始", m_timer.Start(), "", "");
            result.start = DateTime.Now;

            // 動作設定のチェック
            ConfirmSettings();

            // 処理開始ログ
            LogWriter.Write(LogLevel.Debug, String.Format("名刺データ化依頼の読込み開始:{0}", this.m_settings.OutsourcingServer.Url), String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // Progress text reported through the background worker before the login inside
            // EntryOutsoucingServer opens the connection.
            WriteMessage(bw, 0, string.Format("{0}への接続中...", this.m_settings.OutsourcingServer.Url));

            // Only network and SugarCRM API failures get their own messages here; any other
            // exception leaves through this method with only the logging done further down.
            try
            {
                EntryOutsoucingServer();
            }
            catch (WebException e)
            {
                // SugarCrmSessionHelper extracts the HTTP error text so the log shows the server's
                // status rather than only the exception type.
                var httpError = SugarCrmSessionHelper.GetHttpError(e);
                var errorMessage = String.Format("外注依頼サーバーへの接続に失敗しました。処理を終了します。 HTTPエラー：{0}", httpError);
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "登録処理", "失敗", m_timer.Stop(), "", errorMessage);
                throw;
            }
            catch (SugarCrmApiException e)
            {
                // An API error whose response is a login response with an empty Id counts as a
                // failed login and is logged under the login step; every other API error is logged
                // as a registration failure.
                var loginResponse = e.Response as SugarCrmLoginResponse;
                if (loginResponse != null && string.IsNullOrEmpty(loginResponse.Id))
                {
                    MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "ログイン処理", "失敗", m_timer.Stop(), "", "外注依頼サーバーにログインできませんでした。処理を終了します。");
                    throw;
                }

                var errorMessage = String.Format("外注依頼サーバーへの接続に失敗しました。処理を終了します。APIエラー：{0}", e.Message);
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "登録処理", "失敗", m_timer.Stop(), "", errorMessage);
                throw;
            }

            LogWriter.Write(LogLevel.Debug, "受信データ処理バッチ終了", String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // Reached only when no exception escaped, so the end entry marks a completed run.
            MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "メイン処理", "終了", m_timer.Stop(), "", "");
        }
        #endregion

        #region プライベートメソッド

        /// <summary>
        /// SugarCrmへの登録
        /// </summary>
        private void EntryOutsoucingServer()
        {
            // One session serves every record in the batch; the using block disposes it when the
            // loop ends or when any exception leaves.
            using (var session = this.m_settings.OutsourcingServer.Login())
            {
                IEnumerable<IxmelixIdData> readIxmelixIdData;
                try
                {
                    // The list is built eagerly, so directory errors surface inside this try; a
                    // missing folder and any other read error get different messages, but both end
                    // the run.
                    readIxmelixIdData = this.ReadUnimeidaIdList();
                }
                catch(DirectoryNotFoundException)
                {
                    MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "ユニメディア画像IDリスト読み込み処理", "失敗", this.m_timer.Stop(), "", "ユニメディア画像IDリストが見つかりませんでした。処理を終了します。");
                    throw;
                }
                catch(Exception)
                {
                    MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "ユニメディア画像IDリスト読み込み処理", "失敗", this.m_timer.Stop(), "", "ユニメディア画像IDリストの読み込みに失敗しました。処理を終了します。");
                    throw;
                }

                foreach(var ixmelixIdData in readIxmelixIdData)
                {
                    List<MeishiData> meishiDataList;
                    // This check runs outside the per-record try, so an API error or card-data
                    // folder read error here ends the whole run instead of skipping the record.
                    if (this.ExistsAllMeishiData(session, ixmelixIdData, out meishiDataList))
                    {
                        // Separate timer so a failure log shows the time spent on this record
                        // alone, not on the run.
                        var timer = new TimeMeasure(true);  // 処理時間計測開始
                        try
                        {
                            // The order matters: the profile archive must be downloaded before it
                            // can be unzipped, and unzipped before Update can apply the received
                            // card data.
                            var scannedProfileData = ixmelixIdData.CreateScannedProfileData(ConfigManager.HomePath);
                            scannedProfileData.Download(session);
                            scannedProfileData.Unzip();

                            // Upload, status change and archiving happen only when Update returns
                            // true, and archiving comes last. If any step throws or Update returns
                            // false, nothing is moved, so the ID-list file stays where
                            // ReadUnimeidaIdList will find it again on the next run.
                            if (scannedProfileData.Update(ixmelixIdData, meishiDataList))
                            {
                                // Zipを作成
                                scannedProfileData.Zip(false);
                                // SugarCrmにアップロード
                                scannedProfileData.Upload(session);
                                // ステータス更新
                                scannedProfileData.UpdateStatus(session, "verified");
                                // 処理済みのフォルダをバックアップフォルダに退避する
                                this.Archive(scannedProfileData.ScannedProfileName);
                            }
                            else
                            {
                                // Update returned false: only a debug entry with the received file
                                // count is written and the record stays unprocessed.
                                LogWriter.Write(LogLevel.Debug, String.Format("ScannedProfileの更新に失敗しました。ScannedProfile：{0}, 受信枚数：{1}", ixmelixIdData.ScannedProfileName, meishiDataList.Count), String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                            }
                        }
                        catch (Exception exception)
                        {
                            // Catches any exception from this record's processing, logs its
                            // message and continues with the next record without rethrowing.
                            MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "外注依頼レコード処理", "失敗", timer.Stop(), "", exception.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 動作設定のチェック
        /// </summary>
        private void ConfirmSettings()
        {
            // Checks run from general to specific, and the first failure logs and throws so the
            // run stops before connecting.
            if (this.m_settings == null)
            {
                string errorMessage = String.Format("動作設定がありません。{0}を確認して下さい。", SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "メイン処理", "失敗", m_timer.Stop(), "", errorMessage);
                throw new Exception(errorMessage);
            }

            // ExistIncorrectSetting already logs at debug level which setting is missing; this
            // entry only names the settings file.
            if (this.m_settings.ExistIncorrectSetting)
            {
                string errorMessage = String.Format("動作設定が不正です。{0}を確認して下さい。", SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "メイン処理", "失敗", "", "", errorMessage);
                throw new Exception(errorMessage);
            }

            if (this.m_settings.OutsourcingServer == null)
            {
                string errorMessage = string.Format("外注依頼サーバーへの接続先設定がありません。{0}を確認して下さい。", IxmelixOutsourcingEntryApplication.SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "メイン処理", "失敗", m_timer.Stop(), "", errorMessage);
                throw new Exception(errorMessage);
            }
            if (this.m_settings.OutsourcingServer.ExistIncorrectServerSetting)
            {
                string errorMessage = string.Format("外注依頼サーバーへの接続先設定が不正です。{0}を確認して下さい。",  IxmelixOutsourcingEntryApplication.SETTING_FILE_NAME);
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "メイン処理", "失敗", m_timer.Stop(), "", errorMessage);
                throw new Exception(errorMessage);
            }

            // Keyed by path so that a path shared by two settings collapses to one entry: the
            // indexer initialiser overwrites a duplicate key instead of throwing. For example, if
            // ImageDirectory and ArchiveImageDirectory are both the same string, Count is 5 and
            // the run stops. No key is null or empty here, because ExistIncorrectSetting has
            // already rejected those.
            var uniquePathDictionary = new Dictionary<string, string>()
            {
                [this.m_settings.MeishiDataDirectory] = "MeishiDataDirectory",
                [this.m_settings.ImageDirectory] = "ImageDirectory",
                [this.m_settings.IxmelixIdListDirectory] = "IxmelixIdListDirectory",
                [this.m_settings.ArchiveIxmelixIdListDirectory] = "ArchiveIxmelixIdListDirectory",
                [this.m_settings.ArchiveImageDirectory] = "ArchiveImageDirectory",
                [this.m_settings.ArchiveMeishiDataDirectory] = "ArchiveMeishiDataDirectory",
            };
            if(uniquePathDictionary.Count < 6)
            {
                const string errorMessage = "設定のディレクトリが重複しています。処理を終了します。";
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "メイン処理", "失敗", m_timer.Stop(), "", errorMessage);
                throw new Exception(errorMessage);
            }

            // Each distinct folder is checked for existence and write access under its setting
            // name, and the first failure throws.
            foreach(var path in uniquePathDictionary)
            {
                this.ConfirmArchiveSettings(path.Value , path.Key);
            }            
        }


        /// <summary>
        /// アーカイブ対象フォルダ設定チェック
        /// </summary>
        /// <param name="settingName">設定ファイル列名</param>
        /// <param name="archivePath">パス</param>
        private void ConfirmArchiveSettings(string settingName, string archivePath)
        {
            // Existence is tested first so a missing folder gets its own message rather than an
            // access error from the create below.
            if(Directory.Exists(archivePath) == false)
            {
                var errorMessage = String.Format("設定で指定されたディレクトリが見つかりませんでした。処理を終了します。 設定：{0}", settingName);
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "設定の整合性確認処理", "失敗", m_timer.Stop(), "", errorMessage);
                throw new Exception(errorMessage);
            }

            // A fresh GUID name avoids colliding with any folder already present under the checked
            // path.
            var testPath = Path.Combine(archivePath, Guid.NewGuid().ToString());

            try
            {
                // Creating and then deleting a subfolder proves the process may write and delete
                // there. Only UnauthorizedAccessException is turned into a logged message; other
                // I/O errors propagate without a log entry from here.
                Directory.CreateDirectory(testPath);
                Directory.Delete(testPath);
            }
            catch (UnauthorizedAccessException)
            {
                var errorMessage = String.Format("設定で指定されたディレクトリにアクセスできませんでした。処理を終了します。 設定：{0}", settingName);
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "設定の整合性確認処理", "失敗", m_timer.Stop(), "", errorMessage);
                throw;
            }
        }

        /// <summary>
        /// ユニメディア画像IDリストの読み込み
        /// </summary>
        /// <returns>ユニメディア画像から名刺画像IDリストへのマッピング</returns>
        private IEnumerable<IxmelixIdData> ReadUnimeidaIdList()
        {
            var result = new List<IxmelixIdData>();

            // Recursive search for every file with exactly this name. For example, a file at
            // <IxmelixIdListDirectory>/ScannedProfile_X/abc123/ixmelixid_list.txt yields profile
            // name ScannedProfile_X and record ID abc123.
            foreach (var file in Directory.GetFiles(this.m_settings.IxmelixIdListDirectory, "ixmelixid_list.txt", SearchOption.AllDirectories))
            {
                var ixmelixIdDictionaryDir = Directory.GetParent(file); // ユニメディア画像IDリストの格納されているフォルダ
                var scannedProfileDir = ixmelixIdDictionaryDir.Parent;  // 名刺画像IDリストフォルダが格納されているフォルダ

                // The grandparent folder must exist and its name must start with ScannedProfile;
                // files at any other layout are skipped silently.
                if (scannedProfileDir != null && scannedProfileDir.Name.StartsWith("ScannedProfile"))
                {
                    result.Add(new IxmelixIdData
                               {
                                   ScannedProfileName = scannedProfileDir.Name,
                                   OutsoucingRecordId = ixmelixIdDictionaryDir.Name,
                                   IxmelixIdListFilePath = file
                               });
                }
            }

            // Empty when no list file qualifies, in which case the record loop does nothing.
            return result;
        }

        /// <summary>
        /// 名刺データの読み込み
        /// </summary>
        private List<MeishiData> ReadMeishiDataList(IxmelixIdData ixmelixIdData)
        {
            try
            {
                // Only .txt files directly inside MeishiDataDirectory/<profile name> are taken,
                // and each path is wrapped in a MeishiData.
                return Directory.GetFiles(Path.Combine(this.m_settings.MeishiDataDirectory, ixmelixIdData.ScannedProfileName), "*.txt")
                                .Select(meishiDataFilePath => new MeishiData { MeishiDataFilePath = meishiDataFilePath })
                                .ToList();
            }
            catch (DirectoryNotFoundException)
            {
                // Rethrown to ExistsAllMeishiData, which runs outside the per-record try, so this
                // ends the whole run.
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "名刺データフォルダ読み込み処理", "失敗", this.m_timer.Stop(), "", "名刺データフォルダが見つかりませんでした。処理を終了します。");
                throw;
            }
            catch (Exception)
            {
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "名刺データフォルダ読み込み処理", "失敗", this.m_timer.Stop(), "", "名刺データフォルダの読み込みに失敗しました。処理を終了します。");
                throw;
            }
        }

        /// <summary>
        /// 与えられた外注依頼レコードに対応する全ての名刺データが存在しているかチェックし、存在している場合はそれらのデータ一覧を返す
        /// </summary>
        /// <returns></returns>
        private bool ExistsAllMeishiData(SugarCrmSession session, IxmelixIdData ixmelixIdData, out List<MeishiData> meishiDataList)
        {
            // Stays null on the early-return paths; the caller uses the list only after a true
            // result.
            meishiDataList = null;

            // ファイル共有管理から処理対象のスキャン済みプロファイルの依頼枚数取得
            var response = session.GetEntryList(FILE_SHARE_MODULE, ixmelixIdData.OutsoucingRecordId, null, null);
            // エラーチェック
            SugarCrmSessionHelper.ThrowApiErrorIfExist(response);

            // 0枚依頼の場合、処理をスキップ
            var count_c = SugarCrmSessionHelper.GetInt(response.GetEntry(0), COUNT_FIELD);
            // The requested count comes from the first entry of the response, after
            // ThrowApiErrorIfExist has turned any API error into an exception.
            if (count_c <= 0)
            {
                LogWriter.Write(LogLevel.Debug, String.Format("依頼枚数が0枚のため処理をスキップします。外注依頼レコードID：{0}", ixmelixIdData.OutsoucingRecordId), String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));  
                return false;
            }

            // 依頼に対応する名刺データが1枚も受信出来ていない場合、処理をスキップ
            if (Directory.Exists(Path.Combine(this.m_settings.MeishiDataDirectory, ixmelixIdData.ScannedProfileName)) == false)
            {
                // A missing card-data folder for the profile means nothing has arrived yet; the
                // record is skipped without an error and retried on a later run.
                LogWriter.Write(LogLevel.Debug, String.Format("まだ受信していないため処理をスキップします。外注依頼レコードID：{0}", ixmelixIdData.OutsoucingRecordId), String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return false;
            }

            // ユニメディア画像IDに対応する名刺データが取得できているかを確認する
            meishiDataList = ReadMeishiDataList(ixmelixIdData);
            // Fills IxmelixIdMappling from the ID-list file; the loop below reads its values.
            ixmelixIdData.ReadIxmelixIdListFile();

            // Completeness is judged by ID matching, not by count_c: each Ixmelix image ID in the
            // list must have a data file with the same ID. Extra data files do not block the
            // record, and an empty mapping passes at once.
            foreach(var uImgId in ixmelixIdData.IxmelixIdMappling.Values)
            {
                // Linear search per image ID against each data file's UnimediId. For example,
                // mapping values {A, B} with data files for A and C fail on B, so the record is
                // skipped.
                if (meishiDataList.Exists(item => item.UnimediId == uImgId) == false)
                {
                    // The count logged is the number of data files found, not the number of IDs
                    // matched.
                    LogWriter.Write(LogLevel.Debug, String.Format("受信枚数が依頼枚数に達していないため処理をスキップします。外注依頼レコードID：{0}, 受信枚数：{1}", ixmelixIdData.OutsoucingRecordId, meishiDataList.Count), String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));  
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 外注依頼時にバックアップした画像ファイル・名刺データファイルをバックアップフォルダに移動する
        /// </summary>
        /// <param name="scannedProfileName">スキャン済みプロファイル名</param>
        private void Archive(string scannedProfileName)
        {
            // Three independent moves, each in its own try, so one failure does not stop the
            // others. Failures are only logged, since the record has already been uploaded and
            // marked verified. Directory.Move throws when the target folder already exists.
            try
            {
                Directory.Move(
                    Path.Combine(this.m_settings.ImageDirectory, scannedProfileName),
                    Path.Combine(this.m_settings.ArchiveImageDirectory, scannedProfileName));
            }
            catch (Exception ex)
            {
                // PCがシャットダウン等で落ちるなどは通常では起こりえないのでログに残しておけば十分
                var errorMessage = String.Format("名刺画像ファイルの退避に失敗しました。 ScannedProfile：{0}", scannedProfileName);
                LogWriter.WriteException(errorMessage, ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "名刺画像ファイル退避処理", "失敗", "", "", errorMessage);
            }

            try
            {
                Directory.Move(
                    Path.Combine(this.m_settings.MeishiDataDirectory, scannedProfileName),
                    Path.Combine(this.m_settings.ArchiveMeishiDataDirectory, scannedProfileName));
            }
            catch (Exception ex)
            {
                // PCがシャットダウン等で落ちるなどは通常では起こりえないのでログに残しておけば十分
                var errorMessage = String.Format("名刺データの退避に失敗しました。 ScannedProfile：{0}", scannedProfileName);
                LogWriter.WriteException(errorMessage, ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "名刺データファイル退避処理", "失敗", "", "", errorMessage);
            }

            // The ID-list folder is moved last; if this move fails, the list file stays where
            // ReadUnimeidaIdList will find it on the next run.
            try
            {
                // The ID-list folder is looked up by profile name directly under
                // IxmelixIdListDirectory, whereas the search at line 244 scans all depths.
                Directory.Move(
                    Path.Combine(this.m_settings.IxmelixIdListDirectory, scannedProfileName),
                    Path.Combine(this.m_settings.ArchiveIxmelixIdListDirectory, scannedProfileName));
            }
            catch (Exception ex)
            {
                // PCがシャットダウン等で落ちるなどは通常では起こりえないのでログに残しておけば十分
                var errorMessage = String.Format("ユニメディア画像IDリストの退避に失敗しました。 ScannedProfile：{0}", scannedProfileName);
                LogWriter.WriteException(errorMessage, ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                MeishiLogWriter.Write("ユニメディア対応 外注依頼サーバー登録バッチ", "ユニメディア画像IDリスト退避処理", "失敗", "", "", errorMessage);
            }
        }
        #endregion
    }
}
