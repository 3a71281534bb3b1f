/*
 * Records each single-document update as one tab-separated line in a daily log file. OpenMonitor
 * must run first: it resolves and creates the log folder under the config manager's home path and,
 * when the settings file exists, loads the extra document fields to log. UpdateStatus then writes
 * a fixed set of columns, one column per configured field and the exception message, adding a
 * header line when the day's file does not exist yet. The list-based overloads and CloseMonitor do
 * nothing.
 */
using AboutPlugin;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace AboutIndexManager
{
    /// <summary>
    /// 名刺交換サーバリクエストログの出力設定クラス
    /// </summary>
    public class MeishiRequestStatusMonitorSettings
    {
        /// <summary>
        /// ログ出力するフィールドの設定
        /// </summary>
        [XmlArrayItem("Field")]
        public List<MeishiRequestStatusMonitorField> LogFields { get; set; }
    }

    /// <summary>
    /// RequestLogテーブルのログ出力情報クラス
    /// </summary>
    public class MeishiRequestStatusMonitorField
    {
        /// <summary>
        /// タイトル
        /// </summary>
        public string Header { get; set; }
        /// <summary>
        /// フィールド名
        /// </summary>
        public string Name { get; set; }
    }

    /// <summary>
    /// 名刺交換サーバリクエスト記録クラス
    /// </summary>
    public class MeishiRequestStatusMonitor : IAboutStatusMonitor
    {
        /// <summary>
        /// 共通設定クラス
        /// </summary>
        protected StatusMonitorSettings m_settings;

        /// <summary>
        /// ログ出力設定クラス
        /// </summary>
        protected MeishiRequestStatusMonitorSettings m_requestSettings;

        /// <summary>
        /// ログの書き出し先
        /// </summary>
        protected string m_logdir;

        /// <summary>
        /// ロックオブジェクト
        /// </summary>
        private readonly Object m_thisLock = new Object();

        /// <summary>
        /// モニター設定ファイル名
        /// </summary>
        private const string SETTING_FILE_NAME = "meishirequestmonitor-settings.txt";

        #region IAboutStatusMonitor メンバー

        /// <summary>
        /// モニター準備
        /// </summary>
        /// <param name="cm">コンフィグマネージャー</param>
        /// <param name="settings">モニター設定オブジェクト</param>
        public void OpenMonitor(IAboutConfigManager cm, StatusMonitorSettings settings)
        {
            this.m_settings = settings;
            // settings.Path is combined with HomePath, so an absolute Path replaces the home path,
            // as Path.Combine does.
            this.m_logdir = Path.Combine(cm.HomePath, this.m_settings.Path);
            if (!Directory.Exists(this.m_logdir))
            {
                Directory.CreateDirectory(this.m_logdir);
            }

            // Without the file, m_requestSettings stays null and only the fixed columns and the
            // detail column are written.
            if (cm.Exists(SETTING_FILE_NAME))
            {
                this.m_requestSettings = cm.Deserialize(typeof(MeishiRequestStatusMonitorSettings), SETTING_FILE_NAME) as MeishiRequestStatusMonitorSettings;
            }
        }

        /// <summary>
        /// モニター終了
        /// </summary>
        public void CloseMonitor()
        {
        }

        /// <summary>
        /// モニター変更通知
        /// </summary>
        /// <param name="doc">更新に使用されたドキュメント</param>
        /// <param name="process">更新処理名</param>
        /// <param name="result">更新結果</param>
        /// <param name="status">ステータスコード</param>
        /// <param name="ex">発生した例外</param>
        public void UpdateStatus(IAboutDocument doc, string process, string result, int status, Exception ex)
        {
            string text = string.Empty;
            DateTime now = DateTime.Now;
            // The same timestamp sets the first column and the file name, so a line always goes
            // into the file of the day it reports.
            text += now.ToString("yyyy/MM/dd HH:mm:ss");
            text += "\t";
            text += process;
            text += "\t";
            // Status 0 is written as success, any other code as failure.
            text += (status == 0) ? "成功" : "失敗";
            text += "\t";
            // Newlines are stripped from result and, below, from the exception message, so each
            // record stays on one line; null gives an empty column.
            text += (result == null) ? string.Empty : result.Replace(Environment.NewLine, string.Empty);
            text += "\t";

            // Null settings or a null field list mean no extra columns, in both the record and the
            // header.
            IEnumerable<MeishiRequestStatusMonitorField> logFields =
                (this.m_requestSettings == null || this.m_requestSettings.LogFields == null)
                    ? Enumerable.Empty<MeishiRequestStatusMonitorField>()
                    : this.m_requestSettings.LogFields;

            foreach (string fieldName in logFields.Select(s => s.Name))
            {
                // Each value is followed by a tab, so the detail column always comes last.
                text += doc.Get(fieldName);
                text += "\t";
            }

            text += (ex == null) ? string.Empty : ex.Message.Replace(Environment.NewLine, string.Empty);

            // A LogBaseName of req gives req plus the eight-digit yyyyMMdd date and .log, so a new
            // file starts each day.
            string path = Path.Combine(this.m_logdir, string.Format("{0}{1}.log", this.m_settings.LogBaseName, now.ToString("yyyyMMdd")));

            #region 初回起動時にヘッダを書き込む
            // The header is written only when the file is missing, and its columns line up with
            // the record: four fixed columns, one per configured Header in the same order, then
            // the detail column.
            if (!File.Exists(path))
            {
                string header = string.Empty;
                header += "処理日時\t";
                header += "種類\t";
                header += "結果\t";
                header += "結果内容\t";
                foreach (string h in logFields.Select(s => s.Header))
                {
                    header += h + "\t";
                }
                header += "詳細";
                this.WriteLog(header, path);
            }
            #endregion

            this.WriteLog(text, path);
        }

        /// <summary>
        /// モニター変更通知
        /// </summary>
        /// <param name="docs">更新に使用されたドキュメント</param>
        public void UpdateStatus(List<IAboutDocument> docs)
        {
        }

        /// <summary>
        /// モニター変更通知
        /// </summary>
        /// <param name="docs">更新に使用されたドキュメント</param>
        public void UpdateStartStatus(List<IAboutDocument> docs)
        {
        }

        /// <summary>
        /// サイレントモード（実際にログ出力を行うかどうか）を取得、設定します。
        /// </summary>
        public bool SilentMode { get; set; }

        #endregion

        /// <summary>
        /// 行の文字列を渡し、ログの出力を行う。
        /// </summary>
        /// <param name="text">行の文字列</param>
        /// <param name="path">出力先パス</param>
        private void WriteLog(string text, string path)
        {
            // Any write failure is swallowed, so the line is lost without notice.
            try
            {
                // The lock serialises appends from concurrent calls on this monitor instance.
                lock (this.m_thisLock)
                {
                    // Lines are appended in UTF-16 through Encoding.Unicode.
                    using (StreamWriter writer = new StreamWriter(path, true, Encoding.Unicode))
                    {
                        writer.WriteLine(text);
                    }
                }
            }
            catch
            {
            }
        }
    }
}
