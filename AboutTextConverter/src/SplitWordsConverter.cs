/*
 * Splits text into words with a SplitWordsAnalyzer configured by the dictionary file named in the
 * module config, then adds the words found under one analyzer key as fields. LoadPlugin stores the
 * managers and builds the analyzer; when the config is missing the analyzer stays null and every
 * ConvertText call returns false. ConvertText looks up the analyzer result by fi.Text and adds
 * each value as a stored, analyzed field named fi.New; the text itself is never changed.
 */
using System;
using System.Reflection;
using AboutPlugin;
using AboutTextMining.Analyzers;
using AboutUtil;
using System.Xml.Serialization;
using AboutIndexManager;

namespace AboutTextConverter
{
    /// <summary>
    /// 単語分割用コンバータ
    /// </summary>
    public class SplitWordsConverter : ITextConverter
    {
        private IAboutConfigManager m_configManager;
        private IAboutIndexManager m_indexManager;
        private PluginModule m_moduleSetting;
        private SplitWordsAnalyzer m_splitWordsAnalyzer;

        public SplitWordsConverter()
        {
            m_splitWordsAnalyzer = null;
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
            if (m_splitWordsAnalyzer == null)
            {
                LogWriter.Write(
                    LogLevel.Debug,
                    "単語解析クラスのインスタンスが作成されていません。",
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return false;
            }

            
            var fld = doc.Fields.Find(s => s.Name == fi.New);
            // An existing field named fi.New is only logged at debug level; new values are added
            // alongside it rather than replacing it.
            if (doc.Fields.Exists(s => s.Name == fi.New))
            {
                LogWriter.Write(
                    LogLevel.Debug,
                    string.Format("既に存在するフィールド名が指定されています。このフィールドに値を追加します(正常動作)。フィールド[{0}]", fi.New),
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }


            // 単語分割(あくまで分割でOK)
            var dic = m_splitWordsAnalyzer.GetAnalyzedValues(text);
            // A null analyzer result counts as success: true is returned with nothing added.
            if (dic == null)
            {
                LogWriter.Write(LogLevel.Warn,
                    "単語の分割結果がありませんでした。",
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return true;    // 正常と返却しておく
            }

            // A missing key, unlike a null result, is treated as a failure and returns false.
            if (dic.ContainsKey(fi.Text) == false)
            {
                LogWriter.Write(LogLevel.Warn,
                    string.Format("指定されたFieldInfoが見つかりません。FieldInfo.Text[{0}]", fi.Text),
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                return false;
            }
            foreach (var v in dic[fi.Text])
            {
                doc.Add(m_indexManager.CreateField(fi.New,
                            v,
                            DocumentField.FieldStore.YES,
                            DocumentField.FieldIndex.ANALYZED));
            }

            // True whenever the key was found, even if its list of values was empty.
            return true;
        }

        public void UnloadPlugin()
        {
        }

        private void Initialize()
        {
            try
            {
                // Missing config leaves the analyzer null without throwing, so loading succeeds
                // and conversions are skipped.
                if (m_moduleSetting == null || string.IsNullOrEmpty(m_moduleSetting.Config))
                {
                    LogWriter.Write(LogLevel.Error,
                        "SplitWordsConverterの設定が不足しています。ModuleSettingが正しくありません。",
                        string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                    return;
                }

                // 単語解析クラスのインスタンス化
                m_splitWordsAnalyzer = new SplitWordsAnalyzer();
                m_splitWordsAnalyzer.ConfigManager = m_configManager;
                m_splitWordsAnalyzer.DictionaryFileName = m_moduleSetting.Config;
                m_splitWordsAnalyzer.Initialize();
            }
            catch(Exception e)
            {
                // Setup errors are logged and rethrown wrapped, so a dictionary that cannot be
                // loaded makes LoadPlugin fail.
                LogWriter.WriteException(
                    "単語解析クラスのインスタンス化に失敗しました。",
                    e,
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                throw new Exception("単語解析クラスのインスタンス化に失敗しました。", e);
            }
        }



    }
}
