/*
 * Runs HOT Profile image intake on top of FileNameApplication. Load reads
 * hotprofileimage-settings.txt into HotProfileImageApplicationSettings, can log in to HOT Profile,
 * and then calls the base Load. CreateDocumentItemIndex collects the candidate files. When
 * CheckMfpRule is set, it screens each file with an MfpRuleChecker, moves rejected images aside
 * and gathers the rest in m_targetFileList, then hands over to the base implementation. Load must
 * run before CreateDocumentItemIndex, because the screening step reads m_imageSettings, which Load
 * fills.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AboutPlugin;
using AboutUtil;
using AboutHotProfile;
using AboutHotProfile.Util;
using AboutWpfControl;
using System.Windows;
using AboutMediaDrive;
using AboutWpf;
using RenroVan;
using RenroVan.Lib;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Drawing.Imaging;

namespace AboutApplication
{
    /// <summary>
    /// HOT Profile 画像同梱情報取得処理で使用する連携設定
    /// </summary>
    public class HotProfileImageApplicationSettings
    {
        /// <summary>
        /// Creating MfpRule here means a new settings object always starts with a non-null rule.
        /// </summary>
        public HotProfileImageApplicationSettings()
        {
            MfpRule = new BcTransferMFPRule();
        }

        public bool CheckMfpRule { get; set; }

        public BcTransferMFPRule MfpRule { get; set; }

        public HotProfileConnection Connection { get; set; }

        public string Server { get; set; }

        public bool GetHotProfileSettingOption { get; set; }
    }

    /// <summary>
    /// HOT Profile 画像同梱情報取得処理を行う
    /// </summary>
    public class HotProfileImageApplication : FileNameApplication
    {
        #region プライベート

        /// <summary>
        /// Stays null until Load has read the settings file; Load throws rather than leave it null.
        /// </summary>
        private HotProfileImageApplicationSettings m_imageSettings;
        private const string IMAGE_SETTING_FILE_NAME = "hotprofileimage-settings.txt";
        /// <summary>
        /// Created lazily and only ever appended to here, so paths that pass the MFP check
        /// accumulate across calls. If no file passes and the list was never created, it stays
        /// null.
        /// </summary>
        private List<string> m_targetFileList;
        /// <summary>
        /// Built once from the MfpRule in effect at the first checked run and reused afterwards, so
        /// later changes to MfpRule are not picked up.
        /// </summary>
        private MfpRuleChecker m_ruleChecker;

        #endregion

        public override void Load(string path)
        {
            //設定ファイルをパースする
            LogWriter.Write(LogLevel.Debug, String.Format("設定ファイル[{0}]の読込み", IMAGE_SETTING_FILE_NAME), String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            // Clearing the field first means a missing or unreadable file on a repeated Load ends
            // in the exception below instead of keeping earlier settings.
            m_imageSettings = null;
            configManager = new SimpleConfigManager(path);
            if (ConfigManager.Exists(IMAGE_SETTING_FILE_NAME))
            {
                m_imageSettings = (HotProfileImageApplicationSettings)ConfigManager.Deserialize(typeof(HotProfileImageApplicationSettings), IMAGE_SETTING_FILE_NAME);
            }
            // Covers both a missing file and a deserialization that returned null.
            if (m_imageSettings == null)
            {
                string ex = String.Format("設定ファイルが正しく配置されていません。パス：{0} [{1}]", AppPath, IMAGE_SETTING_FILE_NAME);
                LogWriter.Write(LogLevel.Information, ex, String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                throw new Exception(ex);
            }

            //取得処理に入る前にHot Profile認証ロジックを通す
            if (m_imageSettings.GetHotProfileSettingOption)
            {
                // The login needs the Server and Connection just read, so it must follow the
                // deserialization and come before base.Load.
                LoginAndSetEnviromentVariables();
            }

            base.Load(path);
            LogWriter.Write(LogLevel.Debug, "初期化完了", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
        }
        
        protected override void CreateDocumentItemIndex(IAboutWriter indexWriter, DocumentSource source, BackgroundWorker bw, ref ResultInfo result)
        {
            //事前に不正な設定が無いかチェックする
            ThrowExceptionIfExistWrongSettings(source);

            // The resolved source folder is used both to place the working directories and as the
            // root for the file search.
            string sep = GetResolvedPath(source.Path);

            if (m_fileSettings.Directories != null)
            {
                m_fileSettings.Directories.SetDirectories(sep);
            }
            // IsTargetNextFolders selects the one-step search over the full search.
            List<string> fileList = m_fileSettings.IsTargetNextFolders ? GetFilePathListOneStep(sep) : GetFilePathList(sep);
            // With no files the base step is skipped entirely, so m_targetFileList is not touched
            // on this run.
            if (fileList.Count <= 0)
            {
                LogWriter.Write(LogLevel.Information, "対象ファイルが見つかりません。処理を終了します。", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                return;
            }

            //MFPルールチェック機能
            if (m_imageSettings.CheckMfpRule)
            {
                LogWriter.Write(LogLevel.Information, String.Format("ファイル{0}件のMFPチェック処理を開始します。", fileList.Count), String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                if (m_ruleChecker == null)
                {
                    m_ruleChecker = new MfpRuleChecker(m_imageSettings.MfpRule);
                }
                foreach (string target in fileList)
                {
                    string errMsg = string.Empty;
                    // errMsg is filled by the checker and appended to the log and move-log text
                    // for a rejected file.
                    if (m_ruleChecker.IsViolateTheRuleOfMFP(target, ref errMsg))
                    {
                        // Path.GetFileName returns null only for a null path; the fallback keeps
                        // the string concatenations below from seeing null.
                        string fileName = Path.GetFileName(target) ?? string.Empty;
                        string log = "画像が不正なため、処理対象から除外します。" + errMsg;
                        LogWriter.Write(LogLevel.Information, "ファイル：" + fileName + " " + log, String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

                        // A rejected image goes to FailedPath and replaces any file of the same
                        // name there. Without Directories it stays where it is.
                        if (m_fileSettings.Directories != null)
                        {
                            string moveToPath = Path.Combine(m_fileSettings.Directories.FailedPath, fileName);
                            // File.Move throws an IOException when the target already exists, so
                            // the old file is deleted first.
                            if (File.Exists(moveToPath))
                            {
                                File.Delete(moveToPath);
                            }

                            File.Move(target, moveToPath);
                        }

                        // The move log is written for every rejected file, whether or not it was
                        // moved.
                        this.WriteMoveLog("依頼できませんでした。", fileName, log);

                        continue;
                    }

                    if (m_targetFileList == null)
                    {
                        m_targetFileList = new List<string>();
                    }
                    m_targetFileList.Add(target);
                }
            }
            else
            {
                // Without the check, the whole list is taken as the same object, not a copy, and
                // it replaces any list gathered earlier.
                m_targetFileList = fileList;
            }

            base.CreateDocumentItemIndex(indexWriter, source, bw, ref result);
        }

        /// <summary>
        /// 認証処理を呼び出してHOT Profileの環境変数をセットする
        /// </summary>
        private void LoginAndSetEnviromentVariables()
        {
            // Guards against a call made before the settings are loaded, or against a settings
            // file with no Connection element.
            if (m_imageSettings == null || m_imageSettings.Connection == null)
            {
                throw new Exception(string.Format("接続情報が設定されていません。[{0}]を確認して下さい。", IMAGE_SETTING_FILE_NAME));
            }

            // The server comes from the settings root, while company code, user and password come
            // from Connection.
            HotProfileLogin script = new HotProfileLogin(m_imageSettings.Server,
                                                         m_imageSettings.Connection.CompanyCode,
                                                         m_imageSettings.Connection.User,
                                                         m_imageSettings.Connection.Password);

            script.LoginAndSetVariables();
        }
    }
}
