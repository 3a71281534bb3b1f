/*
 * Records one update run (times, versions, exit code, error text and target state) in a form
 * XmlSerializer can handle, which needs a public parameterless constructor and public read-write
 * properties.
 */
using System;

namespace AboutUtil.UpdateTool
{
    // アップデート結果を記録する
    // なお、XmlSerializeを行うため、全項目をパブリック化すること
    public class UpdateResult
    {
        /// <summary>
        /// Backing field for ExitCode; serialization sees only the property.
        /// </summary>
        private int _exitCode;

        // アップデート開始時刻
        public DateTime StartDateTime { get; set; }
        // アップデート終了時刻
        public DateTime EndDateTime { get; set; }
        // アップデート前のバージョン
        public string BeforeUpdateVersion { get; set; }
        // アップデート後のバージョン
        public string AfterUpdateVersion { get; set; }
        // 終了コード
        public int ExitCode
        {
            get { return this._exitCode; }
            set { this._exitCode = value; }
        }
        // エラーメッセージ
        public string ErrorMessage { get; set; }
        // アップデート対象の状態
        public UpdateTargetState UpdateTargetStatus { get; set; }
    }
}
