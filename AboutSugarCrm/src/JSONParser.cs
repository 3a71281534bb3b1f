using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AboutSugarCrm
{
  /// <summary>
  /// Parses a JSON reply into what the response classes read: objects as Dictionary&lt;string, object&gt;,
  /// arrays as object[], numbers, strings, booleans and null as they are. Text that is not JSON gives null.
  /// </summary>
  public class JSONParser
  {
    public object Parse(string json)
    {
      try
      {
        // Dates stay strings, as SugarCRM sends them ("2024-01-01 10:00:00").
        using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
        {
          return Convert(JToken.ReadFrom(reader));
        }
      }
      catch (JsonException)
      {
        return null;
      }
    }

    private static object Convert(JToken token)
    {
      switch (token.Type)
      {
        case JTokenType.Object:
          return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
        case JTokenType.Array:
          return ((JArray)token).Select(Convert).ToArray();
        case JTokenType.Null:
        case JTokenType.Undefined:
          return null;
        default:
          return ((JValue)token).Value;
      }
    }
  }
}
