using AboutGoogleMapsAPI;

namespace AboutTextConverter
{
    /// <summary>
    /// GoogleGeometryConverterの設定クラス
    /// </summary>
    public class GoogleGeometryConverterSettings
    {
        /// <summary>
        /// Google geocoding APIの設定
        /// </summary>
        public GoogleKeyAuthGeocodingApiRequestSettings GoogleGeocodingSettings { get; set; }

        /// <summary>
        /// 住所原文の単語分割結果(緯度と経度)出力時のセパレータ
        /// </summary>
        public string Separater { get; set; }

        /// <summary>
        /// 緯度属性の出力先フィールド名
        /// </summary>
        public string OutputLatField { get; set; }

        /// <summary>
        /// 経度属性の出力先フィールド名
        /// </summary>
        public string OutputLngField { get; set; }

        /// <summary>
        /// ジオコーディングキャッシュ情報保存数
        /// </summary>
        public int CacheCount { get; set; }

        /// <summary>
        /// ジオコーディングキャッシュファイル保存先
        /// </summary>
        public string CachePath { get; set; }

        /// <summary>
        /// geometryフィールドが、値を持っている場合、処理をしないで、値を終了するか否か
        /// </summary>
        public bool SkipWhenHasValue { get; set; }
    }
}
