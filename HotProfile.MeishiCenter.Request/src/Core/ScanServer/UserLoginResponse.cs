/*
 * Shape of the scan server's login reply: id is the session id, name_value_list holds user fields,
 * and number with description report errors.
 */
using Newtonsoft.Json;

namespace HotProfile.MeishiCenter.Request.Core.ScanServer
{
    internal class UserLoginResponse
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("module_name")]
        public string ModuleName { get; set; }

        [JsonProperty("name_value_list")]
        public NameValueList NameValueList { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A value above zero means the login failed, and UserApi then throws.
        /// </summary>
        [JsonProperty("number")]
        public long Number { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }

    /// <summary>
    /// Each user field arrives as an object with a name and a value, so every property is a User
    /// rather than a plain string.
    /// </summary>
    internal class NameValueList
    {
        [JsonProperty("user_id")]
        public User UserId { get; set; }

        [JsonProperty("user_name")]
        public User UserName { get; set; }

        [JsonProperty("user_language")]
        public User UserLanguage { get; set; }

        [JsonProperty("user_currency_id")]
        public User UserCurrencyId { get; set; }

        [JsonProperty("user_currency_name")]
        public User UserCurrencyName { get; set; }
    }

    /// <summary>
    /// One name/value pair; UserApi reads Value of user_id as the user id.
    /// </summary>
    internal class User
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
