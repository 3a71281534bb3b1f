// Stand-in for the Google Geocoding API (what 012's AboutGoogleMapsAPI client calls):
// GET /maps/api/geocode/json?address=..&key=.. answers from the address table it is given:
// {"status":"OK","results":[{"geometry":{"location":{"lat":..,"lng":..}}}]} for a known address, {"status":"ZERO_RESULTS"}
// otherwise, {"status":"REQUEST_DENIED"} without a key. POST /maps/api/geocode/table with lines "address<TAB>lat<TAB>lng"
// adds to the table. Every address asked for is kept in Requests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class GeocodingStandIn : StandIn
    {
        public override string Prefix => "/maps/api/geocode/";

        public Dictionary<string, double[]> Table { get; } = new Dictionary<string, double[]>();

        public List<string> Requests { get; } = new List<string>();

        public GeocodingStandIn(IDictionary<string, double[]> table = null)
        {
            if (table != null)
                foreach (var entry in table) Table[entry.Key] = entry.Value;
        }

        public override void Handle(HttpListenerContext context, string path)
        {
            if (path == "table" && context.Request.HttpMethod == "POST")
            {
                foreach (var line in ReadBody(context.Request).Split('\n'))
                {
                    var columns = line.TrimEnd('\r').Split('\t');
                    if (columns.Length < 3) continue;
                    Table[columns[0]] = new[] { double.Parse(columns[1], CultureInfo.InvariantCulture), double.Parse(columns[2], CultureInfo.InvariantCulture) };
                }
                Reply(context, new JObject { ["status"] = "OK", ["count"] = Table.Count }.ToString());
                return;
            }

            var query = System.Web.HttpUtility.ParseQueryString(context.Request.Url.Query, System.Text.Encoding.UTF8);
            string address = query["address"] ?? "";
            Requests.Add(address);
            double[] location;
            JObject answer;
            // A known address must match a table key exactly, and its single result holds only
            // geometry.location; the real API matches addresses loosely and also returns fields
            // such as formatted_address, place_id and types.
            if (string.IsNullOrEmpty(query["key"]))
                answer = new JObject { ["status"] = "REQUEST_DENIED", ["results"] = new JArray() };
            else if (Table.TryGetValue(address, out location))
                answer = new JObject
                {
                    ["status"] = "OK",
                    ["results"] = new JArray(new JObject
                    {
                        ["geometry"] = new JObject { ["location"] = new JObject { ["lat"] = location[0], ["lng"] = location[1] } }
                    })
                };
            else
                answer = new JObject { ["status"] = "ZERO_RESULTS", ["results"] = new JArray() };
            Reply(context, answer.ToString());
        }
    }
}
