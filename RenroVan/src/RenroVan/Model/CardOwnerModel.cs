/*
 * Immutable card owner record that receives its values through the constructor, whose JsonProperty
 * attributes map the snake_case keys department_ids, business_card_private_flg and default_tags.
 */
using AboutHotProfile.ApiResponse;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace RenroVan.Model
{
    public sealed class CardOwnerModel
    {
        public long Id { get; }
        public bool Enabled { get; }
        public ReadOnlyCollection<int> DepartmentIds { get; }
        public string Code { get; }
        public string Name { get; }
        public bool BusinessCardPrivateFlg { get; }

        public IEnumerable<HotProfileDefaultTag> DefaultTag { get; }

        public CardOwnerModel(int id, bool enabled, [JsonProperty("department_ids")] IEnumerable<int> departmentIds, string code, string name, [JsonProperty("business_card_private_flg")] bool businessCardPrivateFlg, [JsonProperty("default_tags")] IEnumerable<HotProfileDefaultTag> defaultTag)
        {
            Id = id;
            Enabled = enabled;
            // Copied into an array, so later changes to the source sequence do not show through; a
            // null departmentIds throws ArgumentNullException here.
            DepartmentIds = new ReadOnlyCollection<int>(departmentIds.ToArray());
            Code = code;
            Name = name;
            BusinessCardPrivateFlg = businessCardPrivateFlg;
            DefaultTag = defaultTag;
        }
    }
}
