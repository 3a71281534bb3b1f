/*
 * Runs dependency parsing on text and adds the extracted parts to the document as fields.
 * LoadPlugin stores the module and the config and index managers, then calls Initialize.
 * Initialize builds a DependencyParsingAnalyzer that uses the module's Config as its dictionary
 * file, and it also sets up the shared static CabochaStaticAnalyzer if that is not yet
 * initialized. ConvertText asks the analyzer for named value lists and adds the list named by
 * fi.Text under fi.New; text is not changed.
 */
namespace AboutTextConverter
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using AboutPlugin;
    using AboutTextMining;
    using AboutTextMining.Analyzers;
    using AboutUtil;

    /// <summary>
    /// 外部アナライザを使用する抽出アルゴリズムにより抽出
    /// </summary>
    public class DependencyParsingConverter : ITextConverter
    {
        #region メンバ変数

        private WordSplitterConfiguration m_config;
        private IAboutConfigManager       m_configManager;
        private IAboutIndexManager        m_indexManager;
        
        // プラグイン設定
        private PluginModule m_moduleSetting;

        // 係り受け解析の抽出アナライザ
        private DependencyParsingAnalyzer m_dependencyParsingAnalyzer;

        #endregion

        #region コンストラクタ


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DependencyParsingConverter()
        {
            m_config = null;
            m_dependencyParsingAnalyzer = null;
        }

        #endregion

        #region Util.IIndexPlugin メンバ


        /// <summary>
        /// プラグイン読み込み
        /// </summary>
        /// <param name="module">プラグインモジュール</param>
        /// <param name="configManager">コンフィグマネージャ</param>
        /// <param name="indexManager">インデックスマネージャ</param>
        public void LoadPlugin(
            PluginModule module,
            IAboutConfigManager configManager,
            IAboutIndexManager indexManager)
        {
            this.m_moduleSetting = module;

            this.m_configManager = configManager;
            this.m_indexManager  = indexManager;

            this.Initialize();
        }

        /// <summary>
        /// テキスト変換
        /// </summary>
        /// <param name="doc">ドキュメント</param>
        /// <param name="type">タイプ</param>
        /// <param name="subType">サブタイプ</param>
        /// <param name="fi">フォーマットインフォメーション</param>
        /// <param name="text">テキスト</param>
        /// <param name="match">変換チェック真偽</param>
        /// <returns>未使用</returns>
        public bool ConvertText(
            IAboutDocument doc,
            string type,
            string subType,
            FormatInfo fi,
            ref string text,
            ref bool match)
        {
            // Initialize leaves the analyzer null when Config is missing, so a badly configured
            // module only logs and returns false here.
            if (this.m_dependencyParsingAnalyzer == null)
            {
                LogWriter.Write(LogLevel.Trace, "係り受け解析クラスのインスタンスが作成されていません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return false;
            }

            // 変換先フィールドを作成
            if (doc.Fields.Find(f => f.Name == fi.New) != null)
            {
                LogWriter.Write(LogLevel.Trace, string.Format("既に存在するフィールド名が指定されています。このフィールドに値を追加します(正常動作)。フィールド[{0}]", fi.New), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }

            // 係り受け解析の解析結果
            Dictionary<string, List<string>> analyzeResult =  this.m_dependencyParsingAnalyzer.GetAnalyzedValues(text);
            // Getting no result at all counts as handled and returns true, while a missing fi.Text
            // key below returns false.
            if (analyzeResult == null)
            {
                LogWriter.Write(LogLevel.Warm, "係り受け解析結果がありませんでした。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;
            }

            if (analyzeResult.ContainsKey(fi.Text) == false)
            {
                LogWriter.Write(LogLevel.Warm, string.Format("指定されたFieldInfoが見つかりません。FieldInfo.Text[{0}]", fi.Text), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return false;
            }

            // Each value in the list becomes its own stored, analyzed field named fi.New; an empty
            // list adds nothing and still returns true.
            foreach (string mypart in analyzeResult[fi.Text])
            {
                doc.Add(this.m_indexManager.CreateField(fi.New, mypart, DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
            }

            return true;
        }

        /// <summary>
        /// プラグイン開放
        /// </summary>
        public void UnloadPlugin() 
        {
        }

        #endregion

        #region メソッド
        /// <summary>
        /// 初期化処理
        /// </summary>
        private void Initialize()
        {
            try
            {
                // Missing settings are logged as fatal but not thrown, so loading succeeds and the
                // converter stays inactive.
                if (this.m_moduleSetting == null || string.IsNullOrEmpty(this.m_moduleSetting.Config))
                {
                    LogWriter.Write(LogLevel.Fatal, "コンバーターの設定が不足しています。ModuleSettingが正しくありません。",
                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return;
                }

                this.m_dependencyParsingAnalyzer = new DependencyParsingAnalyzer();
                this.m_dependencyParsingAnalyzer.ConfigManager = this.m_configManager;
                this.m_dependencyParsingAnalyzer.DictionaryFileName = this.m_moduleSetting.Config;
                this.m_dependencyParsingAnalyzer.Initialize();

                // CaboCha辞書をまとめて同じフォルダ内に入れるため、static CabochaStaticAnalyzerで初期化する
                if (CabochaStaticAnalyzer.IsInitilaized() == false)
                {
                    // The check means only the first instance that finds the static analyzer
                    // uninitialized runs this setup, and later instances reuse it.
                    CabochaStaticAnalyzer.Initialize("-f3");
                }
            }
            catch (Exception e)
            {
                // Any failure, including one in the static setup after the analyzer field has
                // already been set, is logged and rethrown wrapped, so LoadPlugin fails for its
                // caller.
                LogWriter.WriteException("係り受け解析クラスのインスタンス化に失敗しました。",
                                e,
                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                throw new Exception("係り受け解析クラスのインスタンス化に失敗しました。", e);
            }
        }
        
        #endregion
    }
}
