/*
 * Extends the Google geocoding converter with a persistent cache kept in a separate file-system
 * index under the config home path. A lookup splits the address at its full-width space into a
 * shortened form and the full form. It checks the pending in-memory dictionary and then the index,
 * shortened form first, before calling the API. OK and ZERO_RESULTS answers are added to the
 * pending dictionary, which is written to the index and emptied when it reaches m_cacheCount
 * entries. A cached latitude and longitude of exactly zero marks an address the API could not
 * find, so that address is not requested again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AboutUtil;
using AboutPlugin;
using AboutGoogleMapsAPI;
using AboutIndexManager;

namespace AboutTextConverter
{
    /// <summary>
    /// GoogleMapsAPIを利用して、緯度経度情報を取得するコンバータです。
    /// キャッシュ機能付きです。
    /// </summary>
    public class GoogleGeometryConverterWithCache : GoogleGeometryConverter
    {
        //キャッシュ用のインデックスのインスタンスを格納します。
        private IAboutIndexManager m_indexManager = null;

        //キャッシュインデックスのフィールド名
        private const string FIELD_ADDRESS = "Address";
        private const string FIELD_LATITUDE = "Latitude";
        private const string FIELD_LONGITUDE = "Longitude";

        //default設定。
        private const string DEFAULT_CACHE_FOLDER_NAME = "lat_long_cache";

        //インデックスに保存する前の一時キャッシュ
        private Dictionary<string, AboutTextConverter.GeometryValue> m_tempCacheDictionary = null;

        /// <summary>
        /// base.LoadPlugin stores the host's index manager in the base class's own private field,
        /// and the base ConvertText uses that field for the output fields. This class's
        /// m_indexManager is a separate field that serves the cache index only. LoadCacher reads
        /// m_settings and HomePath, so it must run after the base has loaded the settings.
        /// </summary>
        public override void LoadPlugin(PluginModule module, IAboutConfigManager configManager, IAboutIndexManager indexManager)
        {
            base.LoadPlugin(module, configManager, indexManager);

            LoadCacher();

            LogWriter.Write(LogLevel.WARN, string.Format("緯度経度取得コンバータ キャッシュ数：{0} パス：{1}", m_cacheCount, m_configManager.HomePath), String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// キャッシュを読み込みます。
        /// </summary>
        protected void LoadCacher()
        {
            string cacheFolder_name = DEFAULT_CACHE_FOLDER_NAME;
            if (!String.IsNullOrEmpty(m_settings.CachePath))
            {
                cacheFolder_name = m_settings.CachePath;
            }

            // Path.Combine returns CachePath unchanged when it is an absolute path. A relative
            // name, such as the default lat_long_cache, is resolved under HomePath and then
            // normalized by GetFullPath.
            string cacheFolder_path = System.IO.Path.GetFullPath(System.IO.Path.Combine(m_configManager.HomePath, cacheFolder_name));

            LogWriter.Write(LogLevel.WARN, "緯度経度付与コンバーター キャッシュ保存先：" + cacheFolder_path, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                              MethodBase.GetCurrentMethod().Name));

            m_indexManager = new FileSystemIndexManager(cacheFolder_path, "", 1000);
            m_tempCacheDictionary = new Dictionary<string, GeometryValue>();
        }

        /// <summary>
        /// This override does not call the base version, so the base in-memory response cache and
        /// request counter are not used. The zero sentinel from the cache becomes null without an
        /// API call; only a complete miss (null) leads to Geocoding.
        /// </summary>
        protected override GeometryValue GetGeometryValue(String address)
        {
            var _address = new Address(address);
            var value = SearchGeometryValueFromCache(_address);
            //キャッシュを参照して緯度経度が存在しなかった場合はnull
            if (value != null && Math.Abs(value.Latitude) <= 0 && Math.Abs(value.Longitude) <= 0)
                return null;

            return value ?? Geocoding(_address);
        }

        /// <summary>
        /// Tries the shortened address first and falls back to the full address only when that
        /// gives null. Each form that is requested gets its own cache entry.
        /// </summary>
        private GeometryValue Geocoding(Address address)
        {
            if (String.IsNullOrEmpty(address.WithoutBuildingName))
                return Geocoding(address.FullAddress);

            var value = Geocoding(address.WithoutBuildingName);
            return value ?? Geocoding(address.FullAddress);
        }

        private GeometryValue Geocoding(string address)
        {
            GoogleGeocodingAPIResponse geo_res = this.m_request.Geocoding(address);
            string methodName = String.Format("{0}.{1}", Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()), MethodBase.GetCurrentMethod().Name);
            if (geo_res == null)
            {
                LogWriter.Write(LogLevel.DEBUG,
                                "緯度経度取得クラスのインスタンスが作成されていません。",
                                methodName);
                return null;
            }

            string msg = String.Format("ステータスコード:{0}, GoogleMapsAPIを利用してデータを取得できませんでした。", geo_res.Status);
            // Only OK and ZERO_RESULTS are cached. ZERO_RESULTS is stored as latitude 0 and
            // longitude 0, the marker that GetGeometryValue turns into null. Any other status is
            // only logged, so that address is retried on the next lookup.
            switch (geo_res.Status)
            {
                case "OK":
                    var ret = new GeometryValue(geo_res);
                    SaveGeometryValueToCache(address, ret);
                    return ret;
                case "ZERO_RESULTS":
                    LogWriter.Write(LogLevel.DEBUG, msg, methodName);
                    SaveGeometryValueToCache(address, new GeometryValue { Latitude = 0, Longitude = 0 });
                    return null;
                default:
                    LogWriter.Write(LogLevel.DEBUG, msg, methodName);
                    return null;
            }
        }

        /// <summary>
        /// Googleから取得した緯度経度をキャッシュ用のインデックスに保存します。
        /// </summary>
        /// <param name="address">住所の文字列です。キャッシュをヒットするキーになります。</param>
        /// <param name="value">緯度経度の値です。</param>
        private void SaveGeometryValueToCache(string address, GeometryValue value)
        {
            //辞書にキャッシュを保存
            m_tempCacheDictionary.Add(address, value);

            //キャッシュがm_cacheCountに達した場合
            //indexに保存し、辞書ファイルをクリアします。
            if (m_cacheCount <= 0 || m_tempCacheDictionary.Count >= m_cacheCount)
            {
                // Runs when the pending dictionary reaches m_cacheCount entries, which is every
                // 10000 new entries with the default limit. When the limit is 0 or negative, it
                // runs on every save. Entries below the threshold exist only in memory, where
                // SearchGeometryValueFromCache still finds them. The address is indexed tokenized
                // so it can be queried; latitude and longitude are stored untokenized as their
                // ToString text.
                IAboutWriter _saver = m_indexManager.CreateWriter(false);
                foreach (var cache in m_tempCacheDictionary)
                {
                    var doc = m_indexManager.CreateDocument();
                    doc.Add(m_indexManager.CreateField(
                            FIELD_ADDRESS, cache.Key, DocumentField.FieldStore.YES, DocumentField.FieldIndex.Tokenized));
                    doc.Add(m_indexManager.CreateField(
                            FIELD_LATITUDE, cache.Value.Latitude.ToString(),
                            DocumentField.FieldStore.YES, DocumentField.FieldIndex.Untokenized));
                    doc.Add(m_indexManager.CreateField(
                            FIELD_LONGITUDE, cache.Value.Longitude.ToString(),
                            DocumentField.FieldStore.YES, DocumentField.FieldIndex.Untokenized));

                    _saver.AddDocument(doc);
                }
                // The dictionary is emptied only after every entry has been passed to the writer,
                // and before Optimize and Close.
                m_tempCacheDictionary.Clear();
                _saver.Optimize();
                _saver.Close();
            }
        }

        /// <summary>
        /// 渡された住所に対応するキャッシュをGooglMapから取得したデータを検索します。
        /// </summary>
        /// <param name="address">Google Geocoding APIにインプットする予定の住所</param>
        /// <returns>キャッシュされた緯度経度（見つからない場合はnull）</returns>
        private GeometryValue SearchGeometryValueFromCache(string address)
        {
            // Pending entries are checked before the index because they are not written there
            // until the next flush.
            if (m_tempCacheDictionary.ContainsKey(address))
            {
                return m_tempCacheDictionary[address];
            }

            IAboutSearcher _reopen = m_indexManager.CreateSearcher();

            //スペース削除
            string escapedAddress = System.Text.RegularExpressions.Regex.Replace(address, @"\s", String.Empty);
            // Whitespace is removed from the address for the Address: query. The Find below then
            // keeps only the hit whose stored Address equals the original text exactly, whitespace
            // included.
            IAboutResponse response = _reopen.Query("Address:" + escapedAddress, null, false);

            if (response == null)
            {
                return null;
            }

            List<IAboutDocument> result = response.Documents;
            if (result.Count <= 0)
            {
                return null;
            }

            var doc = result.Find(item => item.Get(FIELD_ADDRESS) == address);
            if (doc == null)
            {
                return null;
            }

            // A latitude that is missing or does not parse stays 0, and a missing longitude
            // returns early with 0. A partly stored entry can therefore read as the zero sentinel
            // or as a half-zero value.
            var value = new GeometryValue();
            string sLat = doc.Get(FIELD_LATITUDE);
            if (!String.IsNullOrEmpty(sLat))
            {
                double lat;
                if (double.TryParse(sLat, out lat))
                {
                    value.Latitude = lat;
                }
            }
            string sLng = doc.Get(FIELD_LONGITUDE);
            if (String.IsNullOrEmpty(sLng))
            {
                return value;
            }
            double lng;
            if (double.TryParse(sLng, out lng))
            {
                value.Longitude = lng;
            }
            return value;
        }

        /// <summary>
        /// An empty or absent shortened form goes straight to the full address. If the shortened
        /// form holds the zero sentinel, the full form's entry is preferred and the sentinel is
        /// returned only when the full form has none. If the shortened form is absent, the full
        /// form's entry or null is returned.
        /// </summary>
        private GeometryValue SearchGeometryValueFromCache(Address address)
        {
            if (String.IsNullOrEmpty(address.WithoutBuildingName))
                return SearchGeometryValueFromCache(address.FullAddress);

            var value = SearchGeometryValueFromCache(address.WithoutBuildingName);
            if (value != null && Math.Abs(value.Latitude) <= 0 && Math.Abs(value.Longitude) <= 0)
                return SearchGeometryValueFromCache(address.FullAddress) ?? value;
            return value ?? SearchGeometryValueFromCache(address.FullAddress);
        }

        protected class Address
        {
            private const char PARSE_PATTERN = '　'; // 全角スペース

            public String FullAddress { get; private set; }
            public String WithoutBuildingName { get; private set; }

            public Address(String address)
            {
                FullAddress = address;
                String address2;
                if (TryParse(address, out address2))
                {
                    WithoutBuildingName = address2;
                }
            }

            private static Boolean TryParse(String address, out String withoutBuildingName)
            {
                withoutBuildingName = null;

                try
                {
                    String[] parts = address.Split(new Char[] { PARSE_PATTERN });

                    if (parts.Length == 1) return false;

                    withoutBuildingName = parts[0];
                    return true;
                }
                catch (Exception) { return false; }
            }
        }
    }
}
