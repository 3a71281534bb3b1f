/*
 * One transfer target from the entry-list reply, with a nullable numeric id and a display name.
 */
using Newtonsoft.Json;

namespace RenroVan.Model
{
    public class Instillationlocation
    {
        [JsonProperty("id")]
        public int? Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
    }
}
