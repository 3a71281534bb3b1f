namespace AboutTextConverter
{
    using AboutGoogleMapsAPI;
    /// <summary>
    /// Google地図のジオメトリ情報を保持します。
    /// </summary>
    public class GeometryValue
    {
        /// <summary>
        /// 緯度を取得、設定します。
        /// </summary>
        public double Latitude { get; set; }
        /// <summary>
        /// 経度を取得、設定します。
        /// </summary>
        public double Longitude { get; set; }

        /// <summary>
        /// 既定のコンストラクタです。
        /// </summary>
        public GeometryValue()
        {
        }
        /// <summary>
        /// 指定したジオコーディングAPIレスポンスを、現在のインスタンスにコピーして初期化します
        /// </summary>
        /// <param name="geocodingApiResponse">ジオコーディングAPIレスポンス</param>
        public GeometryValue(GoogleGeocodingAPIResponse geocodingApiResponse)
        {
            // Only the latitude and longitude are copied from the response; a null response throws
            // here.
            Latitude = geocodingApiResponse.Latitude;
            Longitude = geocodingApiResponse.Longitude;
        }
    }
}
