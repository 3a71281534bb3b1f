/*
 * Adds latitude and longitude to a document by sending a text value, taken as an address, to the
 * Google Geocoding API through GoogleKeyAuthGeocodingApiRequest. LoadPlugin stores the host
 * objects and calls Initialize. Initialize loads and checks the settings file, and only then
 * builds the request object, the response dictionary and the cache limit; ConvertText depends on
 * that having succeeded. ConvertText validates its input, can skip documents that already hold
 * coordinates, asks GetGeometryValue for a value and writes it into up to three fields.
 * GetGeometryValue keeps API responses in memory, keyed by address, and counts requests, which
 * UnloadPlugin logs and resets.
 */
using System;
using AboutPlugin;
using AboutUtil;
using System.Reflection;
using AboutGoogleMapsAPI;
using AboutGoogleMapsAPI.KeyAuth;
using System.Collections.Generic;

namespace AboutTextConverter
{
    /// <summary>
    /// GoogleMapsAPIを利用して、緯度経度情報を取得するコンバータです。
    /// </summary>
    public class GoogleGeometryConverter : ITextConverter, IDisposable
    {
        /// <summary>
        /// ConfigManagerを保持します。
        /// </summary>
        protected IAboutConfigManager m_configManager;
        /// <summary>
        /// 検索エンジンの情報を保持します。
        /// </summary>
        private IAboutIndexManager m_indexManager;
        /// <summary>
        /// プラグインの情報を保持します。(初期値はモジュールから取得します)。
        /// </summary>
        protected PluginModule m_moduleSetting;
        /// <summary>
        /// Google Geocoding API にアクセスするプログラムのインスタンスです。
        /// </summary>
        protected GoogleKeyAuthGeocodingApiRequest m_request;
        /// <summary>
        /// 設定です。
        /// </summary>
        protected GoogleGeometryConverterSettings m_settings;
        /// <summary>
        /// キャッシュ件数の上限です。
        /// </summary>
        protected int m_cacheCount;
        /// <summary>
        /// Googleから受け取った値を保持する辞書です。
        /// </summary>
        private Dictionary<string, GoogleGeocodingAPIResponse> m_responses;
        /// <summary>
        /// リクエスト回数です。
        /// </summary>
        protected int m_requestCount;

        #region ITextConverter メンバー

        /// <summary>
        /// 初期処理を行います。
        /// </summary>
        /// <param name="module">プラグインの設定を渡します。</param>
        /// <param name="configManager">設定管理クラスを渡します。</param>
        /// <param name="indexManager">検索エンジンの情報を保持したクラスを渡します。</param>
        public virtual void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager)
        {
            //プラグインをセット。
            m_moduleSetting = module;

            //コンフィグマネージャーをセット。
            m_configManager = configManager;

            //検索エンジンの情報を保持したクラスをセット。
            m_indexManager = indexManager;

            //内部で利用する設定を読み込みます。
            Initialize();
        }

        /// <summary>
        /// テキストの変換を行います。
        /// </summary>
        /// <param name="doc">ドキュメントデータです。</param>
        /// <param name="type">プラグインタイプです。(例：TagDef.XML_TAG_SUB_ADDTIONALINFORMATION)</param>
        /// <param name="subType">プラグインサブタイプです。(例：TagDef.XML_TAG_SUB_ADDTIONALINFORMATION_GEOMETRY)</param>
        /// <param name="fi">処理で利用するタグ情報を渡します。</param>
        /// <param name="text">処理前のText情報が渡されます。</param>
        /// <param name="match">処理を行ったかどうかをセットします。</param>
        /// <returns>
        /// true:正常に終了しました。
        /// false:異常が発生しました。
        /// </returns>
        public bool ConvertText(IAboutDocument doc, string type, string subType, FormatInfo fi,
                                ref string text, ref bool match)
        {
            #region 必須項目チェック

            // Each failed precondition in this region is logged and reported by returning false
            // rather than by throwing.
            if (String.IsNullOrEmpty(text))
            {
                LogWriter.Write(LogLevel.ERROR, "インプットとなる文字列がありません。",
                                String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));
                return false;
            }

            // m_request stays null when Initialize returned early because the module or its Config
            // name was missing, so this check catches a converter that was loaded without
            // settings.
            if (m_request == null)
            {
                LogWriter.Write(LogLevel.ERROR, "緯度経度取得クラスのインスタンスが作成されていません。",
                                String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));
                return false;
            }

            if (m_settings == null)
            {
                LogWriter.Write(LogLevel.ERROR, "GoogleGeometryConverterクラスの設定が作成されていません。",
                                String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));
                return false;
            }

            // Processing stops only when all three outputs (fi.New, OutputLatField and
            // OutputLngField) are unset; any one of them is enough to continue.
            if (String.IsNullOrEmpty(fi.New) && String.IsNullOrEmpty(m_settings.OutputLatField)
                                             && String.IsNullOrEmpty(m_settings.OutputLngField))
            {
                LogWriter.Write(LogLevel.WARN, "緯度経度の出力先フィールドが指定されていません。",
                                String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));
                return false;
            }

            #endregion

            #region 設定から指定してスキップする場合の処理
            // With SkipWhenHasValue, a non-empty value already in either the latitude or the
            // longitude output field ends processing with true. No API call is made for that
            // document.
            if (m_settings.SkipWhenHasValue)
            {

                //スキップ設定のフィールドに値があれば処理しない。
                var lat = doc.Fields.Find(s => s.Name == m_settings.OutputLatField);
                if (lat != null && !String.IsNullOrEmpty(lat.Value))
                {
                    return true;
                }
                var lng = doc.Fields.Find(s => s.Name == m_settings.OutputLngField);
                if (lng != null && !String.IsNullOrEmpty(lng.Value))
                {
                    return true;
                }
            }
            #endregion
            IAboutField latLngField = doc.Fields.Find(s => s.Name == fi.New);
            // An existing field named fi.New is only logged here; processing goes on and the
            // combined value is still added below.
            if (doc.Fields.Exists(s => s.Name == fi.New))
            {
                LogWriter.Write(LogLevel.ERROR,
                                String.Format("既に存在するフィールド名が指定されています。このフィールドに値を追加します(正常動作)。フィールド[{0}]", fi.New),
                                String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));
            }

            // A null result from the lookup is treated as success, and no fields are added to the
            // document.
            GeometryValue geo = GetGeometryValue(text);
            if (geo == null)
            {
                return true;
            }

            //区切り文字を設定から取得（設定がなければカンマ）
            string lat_string = geo.Latitude.ToString();
            string lng_string = geo.Longitude.ToString();
            // Example: latitude 35.5 and longitude 139.25 with no Separater configured give
            // "35.5,139.25"; with Separater set to ";" they give "35.5;139.25".
            string g_string = lat_string + (string.IsNullOrEmpty(m_settings.Separater) ? "," : m_settings.Separater) + lng_string;

            // 緯度経度値をフィールドに設定（緯度、経度、緯度経度文字列）
            if (!String.IsNullOrEmpty(fi.New))
            {
                // Each output is stored and tokenized and is skipped when its name is empty: the
                // combined string under fi.New, and the separate latitude and longitude strings
                // under the configured names.
                doc.Add(m_indexManager.CreateField(fi.New, g_string, DocumentField.FieldStore.YES, DocumentField.FieldIndex.Tokenized));
            }
            if (!String.IsNullOrEmpty(m_settings.OutputLatField))
            {
                doc.Add(m_indexManager.CreateField(m_settings.OutputLatField, lat_string, DocumentField.FieldStore.YES, DocumentField.FieldIndex.Tokenized));
            }
            if (!String.IsNullOrEmpty(m_settings.OutputLngField))
            {
                doc.Add(m_indexManager.CreateField(m_settings.OutputLngField, lng_string, DocumentField.FieldStore.YES, DocumentField.FieldIndex.Tokenized));
            }



            return true;
        }

        /// <summary>
        /// Returns the coordinates for an address, checking the in-memory response cache first and
        /// calling the API only on a miss. A response that the exception handler rejects yields
        /// null and is not cached. Otherwise the response is cached while there is room, and its
        /// Latitude and Longitude are copied into a new GeometryValue. Subclasses can override this
        /// to change the lookup.
        /// </summary>
        protected virtual GeometryValue GetGeometryValue(string address)
        {
            GeometryValue value = null;
            GoogleGeocodingAPIResponse geo_res;
            // The key is the exact address text, so addresses that differ only in spacing are
            // cached and requested separately. m_cacheCount is positive unless a negative
            // CacheCount was configured, which turns the cache off.
            if (m_cacheCount > 0 && m_responses.ContainsKey(address))
            {
                geo_res = m_responses[address];
            }
            else
            {
                var sw = System.Diagnostics.Stopwatch.StartNew();
                geo_res = m_request.Geocoding(address);
                sw.Stop();
                // The elapsed time of each API call is logged at PROC level.
                LogWriter.Write(LogLevel.PROC, "Google Maps API Request, Stopwatch:" + sw.Elapsed.ToString(),
                    String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                  MethodBase.GetCurrentMethod().Name));

                // m_requestCount counts every call that returned a response object, including
                // responses the handler below rejects.
                if (geo_res != null)
                {
                    m_requestCount++;
                }

                // When the handler reports a problem (returns true), the method returns null
                // before anything is cached, so the same address is requested again on the next
                // lookup.
                if (GoogleMapsAPIExceptionHandling.HandleGoogleMapsAPIException(geo_res, LogLevel.DEBUG,
                                                                                   string.Format("{0}.{1}",
                                                                                                 MethodBase
                                                                                                     .GetCurrentMethod()
                                                                                                     .DeclaringType.
                                                                                                     FullName,
                                                                                                 MethodBase
                                                                                                     .GetCurrentMethod
                                                                                                     ().Name)))
                {
                    return null;
                }

                // The cache only grows. Once it holds m_cacheCount entries, further responses are
                // still used but not stored, and nothing is evicted; with the default limit of
                // 10000, the 10001st distinct address is never cached.
                if (m_cacheCount > 0 && m_responses.Count < m_cacheCount)
                {
                    m_responses.Add(address, geo_res);
                }
            }

            // Covers a null response that got past the handler; the result is then null.
            if (geo_res != null)
            {
                value = new GeometryValue { Latitude = geo_res.Latitude, Longitude = geo_res.Longitude };
            }

            return value;
        }

        /// <summary>
        /// リソースを解放します。
        /// </summary>
        public void Dispose()
        {
            // Dispose only runs UnloadPlugin. Because the counter is cleared on the first call,
            // calling both logs the request count once.
            UnloadPlugin();
        }

        /// <summary>
        /// 終了処理を行います。
        /// </summary>
        public void UnloadPlugin()
        {
            // Logs the number of API requests made since the last unload, with thousands
            // separators (for example 12,345), and then resets the counter. Nothing is logged when
            // the count is zero.
            if (m_requestCount != 0)
            {
                LogWriter.Write(LogLevel.DEBUG,
                                String.Format("GoogleMapsAPIGeocodingへのリクエスト回数は{0}回です。(正常動作)。",
                                              m_requestCount.ToString("N0")),
                                String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));
                m_requestCount = 0;
            }
        }

        #endregion

        /// <summary>
        /// プラグインの初期処理を行います。
        /// </summary>
        private void Initialize()
        {
            //初期化メソッド
            try
            {
                // Without a module or a Config file name, Initialize returns without loading
                // anything and leaves m_request, m_settings and m_responses null. ConvertText then
                // fails its m_request check instead of loading throwing.
                if (m_moduleSetting == null || String.IsNullOrEmpty(m_moduleSetting.Config))
                {
                    LogWriter.Write(LogLevel.DEBUG,
                                    "GoogleGeometryConverterの設定が不足しています。ModuleSettingが正しくありません。",
                                    String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                  MethodBase.GetCurrentMethod().Name));
                    return;
                }

                // LoadConfig logs and swallows its own errors, leaving m_settings null.
                // CheckSettings turns that into an exception, which the catch below logs and
                // rethrows wrapped, so LoadPlugin fails.
                LoadConfig(m_moduleSetting.Config);
                //設定チェック
                CheckSettings();

                // The request object is built only after CheckSettings has confirmed that Key and
                // Url are set.
                m_request = new GoogleKeyAuthGeocodingApiRequest(m_settings.GoogleGeocodingSettings);
            }
            catch (Exception e)
            {
                LogWriter.WriteException("緯度経度取得クラスのインスタンス化に失敗しました。", e,
                                         String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                       MethodBase.GetCurrentMethod().Name));
                throw new Exception("緯度経度取得クラスのインスタンス化に失敗しました。", e);
            }

            // This is reached only when the try block completed. The next lines reset the counter
            // and set the cache limit: a CacheCount of 0 becomes 10000, and any other value,
            // including a negative one, is used as is.
            m_responses = new Dictionary<string, GoogleGeocodingAPIResponse>();

            m_requestCount = 0;

            //キャッシュ数の設定がなければ1万件が上限
            m_cacheCount = (m_settings.CacheCount == 0) ? 10000 : m_settings.CacheCount;
        }


        /// <summary>
        /// 設定ファイルを読み込みます。
        /// </summary>
        /// <param name="fileName">設定ファイル名です。</param>
        private void LoadConfig(string fileName)
        {
            // Without a config manager, nothing is loaded and m_settings keeps its previous value,
            // which is null on the first load.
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
                // A missing file is only logged, and a deserialization exception is logged by the
                // catch; in both cases m_settings is not assigned. If the deserialized object is
                // of another type, the as cast stores null.
                if (m_configManager.Exists(fileName))
                {
                    m_settings =
                        m_configManager.Deserialize(typeof(GoogleGeometryConverterSettings), fileName) as
                        GoogleGeometryConverterSettings;
                }
                else
                {
                    LogWriter.Write(LogLevel.DEBUG,
                                    String.Format(typeof(GoogleGeometryConverterSettings).Name + "の設定ファイル[{0}]が見つかりません。", fileName),
                                    String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                  MethodBase.GetCurrentMethod().Name));
                }
            }
            catch (Exception e)
            {
                LogWriter.WriteException(typeof(GoogleGeometryConverterSettings).Name + "の設定ファイル読み込みに失敗しました。", e,
                                         String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                       MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 設定をチェックします。
        /// </summary>
        private void CheckSettings()
        {
            // The checks run in this order and throw on the first problem: missing settings, then
            // missing GoogleGeocodingSettings, then an empty Key, then an empty Url.
            if (m_settings == null)
            {
                throw new Exception("GoogleGeometryConverterの設定が見つかりません。");
            }

            if (m_settings.GoogleGeocodingSettings == null)
            {
                throw new Exception("GoogleGeometryConverterの設定が不正です。GoogleGeocodingSettingsが設定されていません。");
            }

            GoogleKeyAuthGeocodingApiRequestSettings s = m_settings.GoogleGeocodingSettings;
            if (String.IsNullOrEmpty(s.Key))
            {
                throw new Exception("GoogleGeocodingSettingsの設定が不正です。Keyが設定されていません。");
            }

            if (String.IsNullOrEmpty(s.Url))
            {
                throw new Exception("GoogleGeocodingSettingsの設定が不正です。URLが設定されていません。");
            }
        }
    }
}
