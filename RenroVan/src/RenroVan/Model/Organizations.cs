/*
 * JSON shape of the department response: the top-level departments plus an unassigned group and
 * its users. The constructors fill defaults (an empty array, an empty name and an empty user
 * list), so an object built without JSON has no null members. IsEmpty treats a null or empty name
 * as meaning there is no unassigned group.
 */
using Newtonsoft.Json;

namespace RenroVan.Model
{
    public class Organizations
    {
        public Organizations()
        {
            Departments = new Organization[0];
            Unassigned = new Unassigned();
        }

        [JsonProperty("departments")]
        public Organization[] Departments { get; set; }

        [JsonProperty("unassigned")]
        public Unassigned Unassigned { get; set; }
    }

    public class Unassigned
    {
        public Unassigned()
        {
            Name = string.Empty;
            CardOwners = new System.Collections.Generic.List<CardOwnerModel>();
        }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(Name);
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("users")]
        public System.Collections.Generic.List<CardOwnerModel> CardOwners { get; set; }
    }
}
