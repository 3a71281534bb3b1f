/*
 * Maps one department node of the JSON response, with child departments nested under "departments"
 * to any depth. The constructor starts with an empty child list, so a node built without that key
 * still has a list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenroVan.Model
{
    [JsonObject("department")]
    public class Organization
    {
        public Organization()
        {
            ChildOrganizations = new List<Organization>();
        }

        [JsonProperty("departments")]
        public List<Organization> ChildOrganizations { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("check_flg")]
        public bool IsChecked { get; set; }
    }
}
