/*
 * JSON mapping of a role's id and name.
 */
using Newtonsoft.Json;

namespace RenroVan.Model
{
    public class Role
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
