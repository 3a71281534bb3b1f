/*
 * Shared serialization helpers: JSON through Newtonsoft.Json with a single settings object, and
 * XML through XmlSerializer, used to write package files and to copy objects.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class SerializeExtension
    {
        public static string ToJson<T>(this T self) => JsonConvert.SerializeObject(self, JsonConverterExtension.Settings);

        /// <summary>
        /// The JSON text goes through FileInfo.WriteAsync, so the named file is replaced and
        /// written as UTF-8.
        /// </summary>
        public static async Task<FileInfo> ToJsonAndSaveAsync<T>(this T souece, DirectoryInfo directory, string fileName)
        {
            var json = JsonConvert.SerializeObject(souece, typeof(T), JsonConverterExtension.Settings);
            var file = new FileInfo(Path.Combine(directory.FullName, fileName));
            await file.WriteAsync(json).ConfigureAwait(false);
            return file;
        }

        public static string ToXml<T>(this T data)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var ms = new MemoryStream())
            {
                serializer.Serialize(ms, data);
                // The XML is produced as bytes in memory and decoded as UTF-8 to return it as a
                // string.
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }
    }

    internal static class DeserializeExtension
    {
        public static T FromJson<T>(this string json) => JsonConvert.DeserializeObject<T>(json, JsonConverterExtension.Settings);
    }

    internal static class JsonConverterExtension
    {
        /// <summary>
        /// Properties such as $type get no special handling, date-like strings stay strings while
        /// parsing, and DateTime values are written in ISO 8601 form, with text lacking a zone read
        /// back as UTC.
        /// </summary>
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings()
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters =
            {
                new Newtonsoft.Json.Converters.IsoDateTimeConverter() {  DateTimeStyles = System.Globalization.DateTimeStyles.AssumeUniversal }
            }
        };
    }
}
