/*
 * Replaces the text value with an ID that HlcIdManager returns for a key string built from the
 * document. LoadPlugin stores the module and config manager and calls Initialize. Initialize loads
 * and validates the settings file and then creates the manager; any failure there is logged and
 * rethrown, so a converter that loaded without an exception has both settings and a manager.
 * ConvertText builds the key with CreateBaseString and assigns the resulting ID to text.
 * UnloadPlugin, also reached through Dispose, disposes the manager.
 */
using System;
using System.Reflection;
using AboutPlugin;
using AboutTextConverter.Workers;
using AboutUtil;

namespace AboutTextConverter
{
    /// <summary>
    /// テキストをHLCIDに変換するコンバータです。
    /// </summary>
    public class HlcIdConverter : ITextConverter, IDisposable
    {
        /// <summary>
        /// ConfigManagerを保持します。
        /// </summary>
        private IAboutConfigManager m_configManager;

        /// <summary>
        /// プラグインの情報を保持します。(初期値はモジュールから取得します)。
        /// </summary>
        private PluginModule m_moduleSetting;

        /// <summary>
        /// 設定です。
        /// </summary>
        private HlcIdConverterSettings m_settings;

        /// <summary>
        /// HLCIDを管理するクラスです。
        /// </summary>
        private HlcIdManager m_idManager;

        #region ITextConverter メンバー

        /// <summary>
        /// 初期処理を行います。
        /// </summary>
        /// <param name="module">プラグインの設定を渡します。</param>
        /// <param name="configManager">設定管理クラスを渡します。</param>
        /// <param name="indexManager">検索エンジンの情報を保持したクラスを渡します。</param>
        public void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager)
        {
            //プラグインをセット。
            m_moduleSetting = module;

            //コンフィグマネージャーをセット。
            m_configManager = configManager;

            //内部で利用する設定を読み込みます。
            Initialize();
        }

        /// <summary>
        /// プラグインの初期処理を行います。
        /// </summary>
        private void Initialize()
        {
            //初期化メソッド
            try
            {
                // A missing module or Config name is an error here. It is logged and thrown, and
                // the catch below wraps it again.
                if (m_moduleSetting == null || String.IsNullOrEmpty(m_moduleSetting.Config))
                {
                    LogWriter.Write(LogLevel.DEBUG,
                                    "HlcIdConverterの設定が不足しています。ModuleSettingが正しくありません。",
                                    String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                  MethodBase.GetCurrentMethod().Name));
                    throw new Exception("HlcIdConverterの設定が不足しています。ModuleSettingが正しくありません。");
                }

                // LoadConfig does not throw on a missing or unreadable file; it leaves m_settings
                // null, and CheckSettings reports that.
                LoadConfig(m_moduleSetting.Config);
                //設定チェック
                CheckSettings();

                // The manager receives the whole settings object and the config manager, and it is
                // created only after every required setting has passed the checks.
                m_idManager = new HlcIdManager(m_settings, m_configManager);
            }
            catch (Exception e)
            {
                LogWriter.WriteException("ID発行クラスのインスタンス化に失敗しました。", e,
                                         String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                       MethodBase.GetCurrentMethod().Name));
                throw new Exception("ID発行クラスのインスタンス化に失敗しました。", e);
            }
        }

        /// <summary>
        /// 設定をチェックします。
        /// </summary>
        private void CheckSettings()
        {
            // Every check throws and so ends Initialize. Settings must exist, UniqueFields must
            // hold at least one name, and Output, IdFormat and FixedValue must be non-empty.
            // Output and IdFormat are not read in this class but reach HlcIdManager through
            // m_settings.
            if (m_settings == null)
            {
                throw new Exception("HlcIdConverterの設定見つかりません。");
            }

            if (m_settings.UniqueFields == null || m_settings.UniqueFields.Count <= 0)
            {
                throw new Exception("HlcIdConverterの設定が不正です。UniqueFieldsが設定されていません。");
            }

            if (String.IsNullOrEmpty(m_settings.Output))
            {
                throw new Exception("HlcIdConverterの設定が不正です。Outputが設定されていません。");
            }

            if (String.IsNullOrEmpty(m_settings.IdFormat))
            {
                throw new Exception("HlcIdConverterの設定が不正です。IdFormatが設定されていません。");
            }

            if (String.IsNullOrEmpty(m_settings.FixedValue))
            {
                throw new Exception("HlcIdConverterの設定が不正です。FixedValueが設定されていません。");
            }
        }

        /// <summary>
        /// 設定ファイルを読み込みます。
        /// </summary>
        /// <param name="fileName">設定ファイル名です。</param>
        private void LoadConfig(string fileName)
        {
            // Without a config manager, LoadConfig returns without loading anything, so
            // CheckSettings then throws for the null settings.
            if (m_configManager == null)
            {
                LogWriter.Write(LogLevel.ERROR, "TextConverterが初期化されていません。ConfigManagerが未設定です。",
                                String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));
                return;
            }
            LogWriter.Write(LogLevel.ERROR, String.Format("ファイル[{0}]の読込み開始", fileName),
                            String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                          MethodBase.GetCurrentMethod().Name));
            try
            {
                // A missing file is logged at DEBUG level and a failed deserialization is logged
                // by the catch; neither throws here.
                if (m_configManager.Exists(fileName))
                {
                    m_settings = m_configManager.Deserialize(typeof(HlcIdConverterSettings), fileName) as HlcIdConverterSettings;
                }
                else
                {
                    LogWriter.Write(LogLevel.DEBUG,
                                    String.Format(typeof(HlcIdConverterSettings).Name + "の設定ファイル[{0}]が見つかりません。", fileName),
                                    String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                  MethodBase.GetCurrentMethod().Name));
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteException(typeof(HlcIdConverterSettings).Name + "の設定ファイル読み込みに失敗しました。", e,
                                         String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                       MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// テキストの変換を行います。
        /// </summary>
        /// <param name="doc">処理を行うドキュメントです(TYPE_DOCUMENT_PROCESSの場合のみ渡されます)(普通は、nullです)。</param>
        /// <param name="type">プラグインタイプです。(例：TagDef.XML_TAG_SUB_ADDTIONALINFORMATION)。</param>
        /// <param name="subType">プラグインサブタイプです。(例：TagDef.XML_TAG_SUB_ADDTIONALINFORMATION_GEOMETRY)。</param>
        /// <param name="fi">処理に利用するタグ情報が渡されます。</param>
        /// <param name="text">処理前のText情報が渡されます。</param>
        /// <param name="match">処理を行ったかどうかをセットします。</param>
        /// <returns>
        /// true:正常に終了しました。
        /// false:異常が発生しました。
        /// </returns>
        public bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi,
                                ref string text, ref bool match)
        {
            // No input checks are made. The incoming text is overwritten with the ID, the method
            // returns true whenever GetOrCreateId returns, and match is not set.
            var baseString = CreateBaseString(doc);
            text = m_idManager.GetOrCreateId(baseString);
            return true;
        }

        private string CreateBaseString(IAboutDocument doc)
        {
            // With no document, the key is FixedValue alone.
            if (doc == null)
            {
                return m_settings.FixedValue;
            }

            String baseString = String.Empty;

            // The values of UniqueFields are appended in their configured order with no separator,
            // and empty or missing values are skipped. Example: FixedValue "P" and UniqueFields
            // [Code, Name], with Code "12" and Name empty, give "P12". A document in which all
            // these fields are empty gives just "P", the same key as a null document.
            foreach (var key in m_settings.UniqueFields)
            {
                string unique = doc.Get(key);
                if (!String.IsNullOrEmpty(unique))
                {
                    baseString += unique;
                }
            }
            return m_settings.FixedValue + baseString;
        }

        /// <summary>
        /// 終了処理を行います。
        /// </summary>
        public void UnloadPlugin()
        {
            // Disposes the manager only when Initialize created one; Dispose calls this method as
            // well.
            if (m_idManager != null)
            {
                m_idManager.Dispose();
            }
        }

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        public void Dispose()
        {
            UnloadPlugin();
        }

        #endregion
    }
}
