/*
 * Newtonsoft converter that reads MCenterApiStatusCode from JSON text such as "200" and writes it
 * back as text. A JSON null, or text that is not an integer, becomes null.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace HotProfile.MeishiCenter.Request.Core.HotProfile
{
    internal class ParseStringConverter : JsonConverter
    {
        public static readonly ParseStringConverter Singleton = new ParseStringConverter();

        public override bool CanConvert(Type t) => t == typeof(MCenterApiStatusCode) || t == typeof(MCenterApiStatusCode?);

        public override object ReadJson(JsonReader reader, Type t, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var numberValue = serializer.Deserialize<string>(reader);

            if (int.TryParse(numberValue, out int forceConvert))
            {
                // Enum.ToObject does not check the value, so a code such as 404 becomes an unnamed
                // enum value rather than null.
                return (MCenterApiStatusCode)(Enum.ToObject(typeof(MCenterApiStatusCode), forceConvert));
            }

            // A null here leaves StatusCode empty, which IsError counts as an error.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object untypedValue, JsonSerializer serializer)
        {
            if (untypedValue == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            // Unboxes the enum to its int value and writes it as invariant-culture text, so
            // Success becomes "200".
            var numberValue = (int)untypedValue;
            serializer.Serialize(writer, numberValue.ToString(CultureInfo.InvariantCulture));
        }
    }
}
