/*
 * Login reply read by WebApiService.Login, which keeps UserToken and UserId for later requests;
 * ApiVersion is carried as raw text.
 */
using Newtonsoft.Json;

namespace RenroVan.Service.Internal.Messages
{
    /// <summary>
    /// Tokens APIのレスポンス変換クラス
    /// HotProfileRestClient.Postで使用する。
    /// </summary>
    sealed class TokensResult
    {
        [JsonProperty("user_token")]
        public string UserToken { get; set; }

        [JsonProperty("user_id")]
        public int UserId { get; set; }

        [JsonProperty("api_version")]
        public string ApiVersion { get; set; }
    }
}
