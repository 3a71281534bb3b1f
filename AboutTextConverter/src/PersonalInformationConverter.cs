/*
 * Replaces characters in text one by one using two parallel strings from the format info: each
 * character found in fi.Old becomes the character at the same position in fi.New. LoadPlugin only
 * stores the managers and calls Initialize, which does nothing.
 */
using System;
using System.Xml.Serialization;
using AboutPlugin;
using AboutTextMining.Analyzers;
using AboutUtil;
using System.Reflection;


namespace AboutTextConverter
{
    /// <summary>
    /// 指定されたタグ間に記述されている個人情報を解析とインデックス化対応を行います。
    /// </summary>
    class PersonalInformationConverter : ITextConverter
    {
        private IAboutConfigManager m_configManager;
        private PluginModule m_moduleSetting;
        private DictionaryTextConverterSettings m_settings;
        private ExtractionAnalyzer m_extractionAnalyzer;
        private IAboutIndexManager m_indexManager;

        public PersonalInformationConverter()
		{
            m_extractionAnalyzer = null;
            m_settings = null;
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
            bool re = false;
            string rep = "";
            byte[] by = new byte[1];

            // Each character is checked against fi.Old from its start and the first hit wins, so
            // Old "ab" with New "xy" turns "cab" into "cxy"; fi.New needs a character at every
            // position fi.Old can match.
            for ( int i = 0; i < text.Length; i++ )
            {
                char c = text[ i ];

                for ( int j = 0; j < fi.Old.Length; j++ )
                {
                    if( c == fi.Old[ j ] )
                    {
                        c = fi.New[ j ];
                        // Set when at least one character was mapped, even if it mapped to itself.
                        re = true;
                        break;
                    }
                }
				
                rep += c.ToString();
            }

            text = rep;
            return re;
        }

        public void UnloadPlugin()
        {
        }

        private void Initialize()
        {
        }

        /// <summary>
        /// 設定ファイル読込関数
        /// </summary>
        /// <param name="fileName">設定ファイルのパス</param>
        private void LoadConfig(string fileName)
        {
            // Without a config manager the load is abandoned with a debug log and m_settings keeps
            // its current value.
            if (m_configManager == null)
            {
                LogWriter.Write(LogLevel.Debug,
                    "TextConverterが初期化されていません。ConfigManagerが未設定です。",
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return;
            }

            LogWriter.Write(LogLevel.Debug,
                string.Format("ファイル[{0}]の読込み開始", fileName),
                string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            try
            {
                // A missing file is logged as an error and read failures are logged without
                // rethrowing, so m_settings can stay null after this call.
                if (m_configManager.Exists(fileName))
                {
                    m_settings = (DictionaryTextConverterSettings)m_configManager.Deserialize(typeof(DictionaryTextConverterSettings), fileName);
                }
                else
                {
                    LogWriter.Write(LogLevel.Error,
                        string.Format("DictionaryTextConverterの設定ファイル[{0}]が見つかりません。", fileName),
                        string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteException(
                    "DictionaryTextConverterの設定ファイル読み込みに失敗しました。",
                    e,
                    string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

	}
}
