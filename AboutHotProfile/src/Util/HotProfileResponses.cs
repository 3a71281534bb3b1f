/*
 * JSON models for the remote API's replies. All derive from HotProfileResponse, which reads the
 * shared "errors" object and exposes Error, ErrorMessage and ToString for reporting. The list
 * response also collects per-module record arrays and flattens them with GetEntries, which the
 * indexer reads page by page alongside Pages.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AboutHotProfile.Util
{
    /// <summary>
    /// API 応答の "errors" ({"flg": bool, "messages": [..]})
    /// </summary>
    public class HotProfileErrors
    {
        [JsonProperty("flg")]
        public bool Flg { get; set; }

        [JsonProperty("messages")]
        public string[] Messages { get; set; }
    }

    /// <summary>
    /// HOT Profile API の応答の共通部分
    /// </summary>
    public class HotProfileResponse
    {
        [JsonProperty("errors")]
        public HotProfileErrors Errors { get; set; }

        [JsonIgnore]
        public bool Error
        {
            // A reply without an errors object, or with flg false, counts as success.
            get { return Errors != null && Errors.Flg; }
        }

        [JsonIgnore]
        public string[] ErrorMessage
        {
            // This never returns null, so callers can join it directly; with no messages, ToString
            // gives an empty string.
            get { return Errors == null || Errors.Messages == null ? new string[0] : Errors.Messages; }
        }

        public override string ToString()
        {
            // Messages are joined with " / ", e.g. ["a","b"] gives "a / b".
            return string.Join(" / ", ErrorMessage);
        }
    }

    /// <summary>
    /// tokens の応答
    /// </summary>
    public class HotProfileTokensResponse : HotProfileResponse
    {
        [JsonProperty("user_token")]
        public string UserToken { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("api_version")]
        public string ApiVersion { get; set; }
    }

    /// <summary>
    /// set_entry の応答
    /// </summary>
    public class HotProfileSetEntryResponse : HotProfileResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("confirmation_user_ids")]
        public string[] ConfirmationUserIds { get; set; }
    }

    /// <summary>
    /// set_image_file の応答
    /// </summary>
    public class HotProfileSetImageFileResponse : HotProfileResponse
    {
    }

    /// <summary>
    /// daily_reports/set_file の応答
    /// </summary>
    public class HotProfileSetFileResponse : HotProfileResponse
    {
    }

    /// <summary>
    /// notification の応答
    /// </summary>
    public class HotProfileNotificationResponse : HotProfileResponse
    {
    }

    /// <summary>
    /// delete_entry の応答
    /// </summary>
    public class HotProfileDeleteEntryResponse : HotProfileResponse
    {
    }

    /// <summary>
    /// get_entry_list のページ情報
    /// </summary>
    public class HotProfilePages
    {
        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        /// <summary>
        /// This is the number of pages; the indexer stops once the current page reaches it.
        /// </summary>
        [JsonProperty("total_number")]
        public int TotalNumber { get; set; }

        [JsonProperty("current_number")]
        public int CurrentNumber { get; set; }

        [JsonProperty("display_number")]
        public int DisplayNumber { get; set; }
    }

    /// <summary>
    /// get_entry_list の応答 (レコードはモジュール名の配列で返る)
    /// </summary>
    public class HotProfileGetEntryListResponse : HotProfileResponse
    {
        [JsonProperty("pages")]
        public HotProfilePages Pages { get; set; }

        /// <summary>
        /// Collects every top-level property not mapped above, which is where each module's record
        /// array lands under the module name. It is initialized so that lookups work when there are
        /// none.
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, JToken> Lists { get; set; } = new Dictionary<string, JToken>();

        /// <summary>
        /// module のレコード (項目名と値の文字列、配列の値は空白区切り)
        /// </summary>
        public List<Dictionary<string, string>> GetEntries(string module)
        {
            List<Dictionary<string, string>> entries = new List<Dictionary<string, string>>();
            JToken list;
            // A missing module, or a value that is not an array, gives an empty list instead of an
            // error.
            if (!Lists.TryGetValue(module, out list) || !(list is JArray))
            {
                return entries;
            }
            // Only object elements are read; other array elements are skipped.
            foreach (JObject record in list.Children<JObject>())
            {
                Dictionary<string, string> entry = new Dictionary<string, string>();
                foreach (JProperty property in record.Properties())
                {
                    // Array values are joined with single spaces, e.g. ["x","y"] → "x y"; scalar
                    // values are cast to string, so JSON null becomes null.
                    entry[property.Name] = property.Value is JArray
                        ? string.Join(" ", property.Value.Values<string>())
                        : (string)property.Value;
                }
                entries.Add(entry);
            }
            return entries;
        }
    }
}
