/*
 * Deserializes the department tree reply and turns it into an OrganizationModel. DepartmentResult
 * nests itself through its own departments list. ToModel on the root converts each top-level
 * department, and each of those recursively converts its children into DepartmentModel. The
 * optional unassigned block becomes an UnassignedModel.
 */
using RenroVan.Model;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace RenroVan.Service.Internal.Messages.Departments
{
    /// <summary>
    /// GetEntryListNousersAPIのレスポンス変換クラス
    /// HotProfileRestClient.Postで使用する。
    /// </summary>
    sealed class GetEntryListNousersResult
    {
        /// <summary>
        /// 部署一覧を取得
        /// </summary>
        [JsonProperty("departments")]
        public List<DepartmentResult> Departments { get; } = new List<DepartmentResult>();

        /// <summary>
        /// 未所属情報を取得
        /// </summary>
        [JsonProperty("unassigned")]
        public UnassignedResult Unassigned { get; set; }

        /// <summary>
        /// Model情報で取得する
        /// </summary>
        /// <returns></returns>
        public OrganizationModel ToModel()
        {
            // A missing unassigned block leaves Unassigned null, and that null is passed on
            // instead of an empty model; departments are passed as a deferred LINQ projection.
            return new OrganizationModel(this.Departments.Select(n => n.ToModel()), this.Unassigned?.ToModel());
        }

        /// <summary>
        /// JSONのチェイン情報型を表現
        /// </summary>
        public sealed class DepartmentResult
        {
            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("check_flg")]
            public bool IsChecked { get; set; }

            /// <summary>
            /// Getter-only list: Json.NET fills the initialized instance, so absent children leave
            /// it empty rather than null.
            /// </summary>
            [JsonProperty("departments")]
            public List<DepartmentResult> Departments { get; } = new List<DepartmentResult>();

            public DepartmentModel ToModel()
            {
                // Recursion depth follows the JSON nesting; a leaf converts with an empty child
                // sequence.
                return new DepartmentModel(Id, Name, IsChecked, this.Departments.Select(n => n.ToModel()));
            }
        }

        public sealed class UnassignedResult
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            public UnassignedModel ToModel()
            {
                return new UnassignedModel(this.Name);
            }
        }
    }
}
