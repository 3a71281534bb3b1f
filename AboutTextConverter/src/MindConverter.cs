/*
 * Extracts mind-map values from text with a MindAnalyzer driven by the dictionary file named in
 * the module config. LoadPlugin stores the managers and builds the analyzer, also initializing the
 * shared Cabocha analyzer with the "-f3" option if it is not yet initialized. ConvertText looks up
 * the analyzed values under the key in fi.Text; with no fi.New it replaces the text with the first
 * value, otherwise it adds every value as a field named fi.New and leaves the text alone.
 */
using System;
using System.Reflection;
using AboutPlugin;
using AboutTextMining.Analyzers;
using AboutUtil;

namespace AboutTextConverter
{
    /// <summary>
    /// 指定されたタグ間に記述されているマインドマップを解析とインデックス化対応を行います。
    /// </summary>
    public class MindConverter : ITextConverter
    {
        private IAboutConfigManager m_configManager;
        private PluginModule m_moduleSetting;
        /// <summary>
        /// Stays null when the module config is missing, which makes ConvertText return false on
        /// every call.
        /// </summary>
        private MindAnalyzer m_mindAnalyzer;
        private IAboutIndexManager m_indexManager;

        public MindConverter()
        {
            m_mindAnalyzer = null;
        }

        public void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager)
        {
            m_moduleSetting = module;
            m_configManager = configManager;
            m_indexManager = indexManager;

            Initialize();
        }

        public bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi, ref string text, ref bool match)
        {
            bool res = false;

            if (m_mindAnalyzer == null)
            {
                return false;
            }

            var dic = m_mindAnalyzer.GetAnalyzedValues(text);
            if (dic == null)
            {
                return false;
            }

            if (dic.ContainsKey(fi.Text) == false)
            {
                // The available keys are logged space-separated to show why the lookup failed,
                // e.g. keys A and B log as "A B".
                var keys = string.Empty;
                foreach (var k in dic.Keys)
                {
                    keys += k + " ";
                }
                LogWriter.Write(LogLevel.Debug,
                    string.Format("辞書の出力値と一致する名前が見つかりません。keys:[{0}] subtype:[{1}]", keys.Trim(), fi.Text),
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                return false;
            }

            var targetMaps = dic[fi.Text];

            // The result is true only in the replacement branch; adding fields to the document
            // still returns false.
            if (string.IsNullOrEmpty(fi.New))
            {
                if (targetMaps != null)
                {
                    text = targetMaps[0];
                    res = true;
                }
            }
            else
            {
                foreach (var targetMap in targetMaps)
                {
                    doc.Add(m_indexManager.CreateField(fi.New, targetMap, DocumentField.FieldStore.YES, DocumentField.FieldIndex.ANALYZED));
                }
            }

            return res;
        }

        public void UnloadPlugin()
        {
        }

        private void Initialize()
        {
            try
            {
                // Missing config is logged and leaves the analyzer null instead of throwing, so
                // loading succeeds but conversions do nothing.
                if (m_moduleSetting == null || string.IsNullOrEmpty(m_moduleSetting.Config))
                {
                    LogWriter.Write(LogLevel.Error,
                        "MindConverterの設定が不足しています。ModuleSettingが正しくありません。",
                        string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                    return;
                }

                // Mindアナライザ
                m_mindAnalyzer = new MindAnalyzer();
                m_mindAnalyzer.ConfigManager = m_configManager;
                m_mindAnalyzer.DictionaryFileName = m_moduleSetting.Config;
                m_mindAnalyzer.Initialize();
                // The Cabocha analyzer is static and shared, so its initialization is skipped when
                // another instance already did it.
                if (!CabochaStaticAnalyzer.IsInitilaized())
                {
                    CabochaStaticAnalyzer.Initialize("-f3");
                }
            }
            catch (Exception e)
            {
                // Setup failures are logged and rethrown wrapped, so LoadPlugin itself fails.
                LogWriter.WriteException(
                    "意志解析クラスのインスタンス化に失敗しました。",
                    e,
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception("意志解析クラスのインスタンス化に失敗しました。", e);
            }
        }

    }
}
