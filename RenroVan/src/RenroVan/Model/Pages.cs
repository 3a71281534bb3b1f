/*
 * Paging counters read from the total_count, total_number, current_number and display_number keys
 * of a list response.
 */
using Newtonsoft.Json;

namespace RenroVan.Model
{
    public class Pages
    {
        [JsonProperty("total_count")]
        public int TotalCount { get; set; }

        [JsonProperty("total_number")]
        public int TotalNumber { get; set; }

        [JsonProperty("current_number")]
        public int CurrentNumber { get; set; }

        [JsonProperty("display_number")]
        public int DisplayNumber { get; set; }
    }
}
