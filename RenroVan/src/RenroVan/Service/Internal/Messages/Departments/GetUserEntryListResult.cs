/*
 * Deserializes one page of the department-user listing reply. Each UserResult entry pairs a user
 * with a single department id. A user in several departments therefore appears once per
 * department, possibly on different pages. WebApiService keeps requesting pages until
 * Pages.TotalNumber is reached and groups the entries by Id to build one card owner per user.
 */
using AboutHotProfile.ApiResponse;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RenroVan.Service.Internal.Messages.Departments
{
    /// <summary>
    /// GetUserEntryListAPIのレスポンス変換クラス
    /// HotProfileRestClient.Postで使用する。
    /// </summary>
    sealed class GetUserEntryListResult
    {
        /// <summary>
        /// ユーザー一覧を取得
        /// </summary>
        [JsonProperty("departments_users")]
        public List<UserResult> Users { get; } = new List<UserResult>()
        {
        };

        /// <summary>
        /// ページ情報を取得
        /// </summary>
        [JsonProperty("pages")]
        public PagesResult Pages { get; set; }

        /// <summary>
        /// The department id is nullable; WebApiService drops null ids when it collects a user's
        /// departments.
        /// </summary>
        public sealed class UserResult
        {
            [JsonProperty("department_id")]
            public int? DepartmentId { get; set; }

            [JsonProperty("id")]
            public int Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("email")]
            public string Email { get; set; }

            [JsonProperty("tel")]
            public string Tel { get; set; }

            /// <summary>
            /// Integer flag; WebApiService treats only the value 1 as enabled.
            /// </summary>
            [JsonProperty("enable")]
            public int Enable { get; set; }

            [JsonProperty("business_card_private_flg")]
            public bool BusinessCardPrivateFlg { get; set; }

            [JsonProperty("default_tags")]
            public HotProfileDefaultTag[] DefaultTags { get; set; }
        }

        /// <summary>
        /// Paging block; WebApiService requests pages starting from 1 and stops once the requested
        /// page number reaches TotalNumber. For example, TotalNumber 3 means pages 1, 2 and 3 are
        /// fetched.
        /// </summary>
        public sealed class PagesResult
        {
            /// <summary>
            /// 総件数を取得
            /// </summary>
            [JsonProperty("total_count")]
            public int TotalCount { get; set; }

            /// <summary>
            /// 総ページ数を取得
            /// </summary>
            [JsonProperty("total_number")]
            public int TotalNumber { get; set; }

            /// <summary>
            /// 現在の表示ページを取得
            /// </summary>
            [JsonProperty("current_number")]
            public int CurrentNumber { get; set; }

            /// <summary>
            /// 取得する件数を取得
            /// </summary>
            [JsonProperty("display_number")]
            public int DisplayNumber { get; set; }
        }
    }
}
