/*
 * Looks text up in a classification dictionary and either replaces it with the first matching
 * value or adds all the values as document fields. LoadPlugin stores the module and managers and
 * calls Initialize. Initialize reads DictionaryTextConverterSettings from the module's Config file
 * through LoadConfig and builds an ExtractionAnalyzer from the dictionary file name and folder in
 * those settings. If any of that setup is missing, the analyzer stays null and ConvertText returns
 * false without touching text or the document.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using AboutPlugin;
using AboutUtil;
using AboutTextMining.Analyzers;

namespace AboutTextConverter
{
    /// <summary>
    /// 辞書分類翻訳エンジン
    /// </summary>
    public class DictionaryTextConverter : ITextConverter
    {
        #region メンバ変数

        // コンフィグマネージャ
        private IAboutConfigManager m_configManager;

        // プラグイン設定
        private PluginModule m_moduleSetting;

        //コンバータ設定
        private DictionaryTextConverterSettings m_settings = null;

        // 抽出アナライザ
        private ExtractionAnalyzer m_extractionAnalyzer = null;

        /// <summary>
        /// This is used only to create the fields added when fi.New is set.
        /// </summary>
        private IAboutIndexManager m_indexManager;

        #endregion

        #region ITextConverter メンバ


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
            // This stays false unless text is replaced or fields are added.
            bool bReturn = false;

            if (this.m_extractionAnalyzer == null) { return bReturn; }
			
			//抽出対象文字列
			string str = text;
			
			// The result maps output names to value lists, and fi.Text selects which list is used.
			Dictionary<string, List<string>> retList = this.m_extractionAnalyzer.GetAnalyzedValues(str);
            if (retList == null) { return false; }
			
			if (retList.ContainsKey(fi.Text) == false) 
			{
                string names = string.Empty;

                // Example: keys A and B build the string "A B ", which is trimmed to "A B" in the
                // trace message.
                foreach (string key in retList.Keys)
                {
                    names = names + key + ' ';
                }
                LogWriter.Write(LogLevel.Trace, string.Format("辞書の出力値と一致する名前が見つかりません。keys:[{0}] subtype:[{1}]", names.Trim(), fi.Text), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return false;
			}
			
            List<string> valList = retList[fi.Text];

            // With no New field the first value replaces text in place; an empty list leaves
            // text unchanged.
            if (string.IsNullOrEmpty(fi.New) == true)
            {
                if (valList != null && valList.Count > 0)
                {
                    text     = valList[0];
                    bReturn  = true;
                }
            }
            else
            {
                // Every value becomes a stored, analyzed field named fi.New, and the call returns
                // true even when the list is empty.
                foreach (string val in valList)
                {
                    doc.Add(this.m_indexManager.CreateField(fi.New, val, DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
                }

                bReturn = true;
            }

            return bReturn;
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
                // A missing Config is logged as fatal and the method returns without throwing,
                // leaving the converter inactive.
                if (this.m_moduleSetting == null || string.IsNullOrEmpty(this.m_moduleSetting.Config))
                {
                    LogWriter.Write(LogLevel.Fatal, "DictionaryTextConverterの設定が不足しています。ModuleSettingが正しくありません。",
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return;
                }

                this.LoadConfig(this.m_moduleSetting.Config);
                // LoadConfig logs instead of throwing when the file is missing or unreadable, so a
                // null m_settings here is how that failure shows up.
                if (this.m_settings == null) { return; }

                this.m_extractionAnalyzer = new ExtractionAnalyzer();
                this.m_extractionAnalyzer.ConfigManager = this.m_configManager;
                this.m_extractionAnalyzer.DictionaryFileName = this.m_settings.DictionaryFileName;
                this.m_extractionAnalyzer.DictionaryFolder = this.m_settings.DictionaryFolder;
                // Failures in LoadConfig are caught inside it, so the catch below handles errors
                // from building or initializing the analyzer, logging them and rethrowing them
                // wrapped.
                this.m_extractionAnalyzer.Initialize();
            }
            catch (Exception e)
            {
                LogWriter.WriteException("辞書解析クラスのインスタンス化に失敗しました。",
                                e,
                                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                throw new Exception("辞書解析クラスのインスタンス化に失敗しました。", e);
            }
        }

        /// <summary>
        /// ファイル（ストアド設定情報）を読込んでオブジェクトを作成する
        /// </summary>
        /// <param name="fileName"></param>
        private void LoadConfig(string fileName)
        {
            // Without a config manager nothing is read and m_settings stays null.
            if (this.m_configManager == null)
            {
                LogWriter.Write(LogLevel.Trace, "TextConverterが初期化されていません。ConfigManagerが未設定です。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return;
            }

            LogWriter.Write(LogLevel.Trace, string.Format("ファイル[{0}]の読込み開始", fileName), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                // A missing file is logged as fatal, and deserialization errors are caught and
                // logged, so neither one stops the caller.
                if (this.m_configManager.Exists(fileName))
                {
                    this.m_settings = (DictionaryTextConverterSettings)this.m_configManager.Deserialize(typeof(DictionaryTextConverterSettings), fileName);
                }
                else
                {
                    LogWriter.Write(LogLevel.Fatal, string.Format("DictionaryTextConverterの設定ファイル[{0}]が見つかりません。", fileName),
                                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteException("DictionaryTextConverterの設定ファイル読み込みに失敗しました。", e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }
        #endregion
    }
}
