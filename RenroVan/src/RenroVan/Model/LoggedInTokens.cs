/*
 * Login reply fields, with the API version text also exposed as a parsed Version.
 */
using Newtonsoft.Json;
using System;

namespace RenroVan.Model
{
    public class LoggedInTokens
    {
        [JsonProperty("user_token")]
        public string UserToken { get; set; }

        [JsonProperty("user_id")]
        public long UserId { get; set; }

        [JsonProperty("api_version")]
        public string ApiVersionText { get; set; }

        [JsonIgnore]
        public Version ApiVersion
        {
            // Parsed on each read, so text like "1.2" gives version 1.2, and null or malformed
            // text throws.
            get { return new Version(this.ApiVersionText); }
        }
    }
}
