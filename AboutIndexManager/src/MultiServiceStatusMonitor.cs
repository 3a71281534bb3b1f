using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using AboutPlugin;

namespace AboutIndexManager
{
    /// <summary>
    /// These settings are read through XML serialization, so public fields map directly to the
    /// settings file.
    /// </summary>
    public class StatusMonitorSettings
    {
        /// <summary>
        /// 操作を行う通知マネージャ
        /// </summary>
        public PluginModule Module;

        /// <summary>
        /// ファイル出力先のパス
        /// </summary>
        public String Path;

        /// <summary>
        /// ログ名称の基本
        /// </summary>
        public String LogBaseName;

        /// <summary>
        /// サーバー定義
        /// </summary>
        public List<StatusMonitorServer> Servers;

        /// <summary>
        /// サービス名が格納されているフィールド名
        /// </summary>
        public String ServiceNameField;

        /// <summary>
        /// 契約ＩＤが格納されているフィールド名称
        /// </summary>
        public String ContractIdField;

        /// <summary>
        /// リクエストＩＤが格納されているフィールド名称
        /// </summary>
        public String RequestIdField;

        /// <summary>
        /// 原画像が格納されているフィールド名称
        /// </summary>
        public String ImagePathField;

        /// <summary>
        /// 読み込みエラーが格納されるフィールド名称
        /// </summary>
        public String ReadErrorCommentField;

        public String StausLogName;

    }
    /// <summary>
    /// Tag is excluded from serialization. It carries a runtime reference that the plugin passes
    /// through.
    /// </summary>
    public class StatusMonitorServer
    {
        /// <summary>
        /// サーバーの名称
        /// </summary>
        public String Name;

        /// <summary>
        /// データベースのパス
        /// </summary>
        public String Url;

        /// <summary>
        /// ユーザー
        /// </summary>
        public String User;

        /// <summary>
        /// パスワード
        /// </summary>
        public String Password;

        /// <summary>
        /// モジュール名称
        /// </summary>
        public String Module;

        /// <summary>
        /// プラグインとして透過する参照ポインタ
        /// </summary>
        [XmlIgnore]
        public Object Tag;

    }
    /// <summary>
    /// ステータスを通知するモニターの実体
    /// </summary>
    public class MultiServiceStatusMonitor : IAboutStatusMonitor
    {
        /// <summary>
        /// モニター操作開始
        /// </summary>
        /// <param name="cm">コンフィグマネージャー</param>
        /// <param name="settings">設定</param>
        public virtual void OpenMonitor(IAboutConfigManager cm, StatusMonitorSettings settings)
        {
        }
        /// <summary>
        /// モニタークローズ
        /// </summary>
        public virtual void CloseMonitor()
        {
        }

        /// <summary>
        /// サイレントモード
        /// </summary>
        public Boolean SilentMode { get; set; }

        /// <summary>
        /// ステータス更新通知
        /// </summary>
        /// <param name="doc">ドキュメント</param>
        /// <param name="process">処理名称</param>
        /// <param name="result">結果</param>
        /// <param name="status">ステータス</param>
        /// <param name="ex">例外(任意)</param>
        public virtual void UpdateStatus(IAboutDocument doc, String process, String result, Int32 status, Exception ex)
        {
        }

        /// <summary>
        /// ステータス更新通知
        /// </summary>
        /// <param name="docs">ドキュメント一覧</param>
        public virtual void UpdateStatus(List<IAboutDocument> docs)
        {
        }

        /// <summary>
        /// ステータス更新開始通知
        /// </summary>
        /// <param name="docs">ドキュメント一覧</param>
        public virtual void UpdateStartStatus(List<IAboutDocument> docs)
        {
        }

    }
}
