using System;
using AboutUtil;

namespace AboutGoogleMapsAPI
{
    /// <summary>Geocoding server settings (XML): the request URL and the API key; settings point it at 127.0.0.1.</summary>
    public class GoogleKeyAuthGeocodingApiRequestSettings
    {
        public string Url { get; set; }

        public string Key { get; set; }
    }

    /// <summary>A geocoding answer: "OK", "ZERO_RESULTS" or the server's error status, with the first result's location.</summary>
    public class GoogleGeocodingAPIResponse
    {
        public string Status { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }

    public static class GoogleMapsAPIExceptionHandling
    {
        /// <summary>True (after logging at level) when the response is missing or its status is not "OK".</summary>
        public static bool HandleGoogleMapsAPIException(GoogleGeocodingAPIResponse response, LogLevel level, string method)
        {
            if (response == null)
            {
                LogWriter.Write(level, "GoogleMapsAPIからの応答がありません。", method);
                return true;
            }
            if (response.Status != "OK")
            {
                LogWriter.Write(level, string.Format("ステータスコード:{0}, GoogleMapsAPIを利用してデータを取得できませんでした。", response.Status), method);
                return true;
            }
            return false;
        }
    }
}
