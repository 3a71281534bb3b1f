/*
 * Wraps the user detail under the response's user key for deserialization.
 */
using Newtonsoft.Json;

namespace RenroVan.Model
{
    public class UserDetailsResponse
    {
        [JsonProperty("user")]
        public UserDetail User
        {
            get; set;
        }
    }
}
