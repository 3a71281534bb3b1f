/*
 * Holds one entry of a JSON response as a plain object; Newtonsoft.Json binds each property to the
 * key named in its attribute.
 */
using Newtonsoft.Json;

namespace AboutHotProfile.ApiResponse
{
    /// <summary>
    /// ユーザーの初期タグ (API 応答の "default_tags")
    /// </summary>
    public class HotProfileDefaultTag
    {
        /// <summary>
        /// Read as a 64-bit integer, while TagCode is a 32-bit int.
        /// </summary>
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("user_name")]
        public string UserName { get; set; }

        [JsonProperty("tag_code")]
        public int TagCode { get; set; }
    }
}
