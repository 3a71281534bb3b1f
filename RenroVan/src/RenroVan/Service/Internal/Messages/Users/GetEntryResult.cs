/*
 * Deserializes the single-user reply of users/get_entry. The outer User property carries no
 * JsonProperty, so Json.NET binds it by property name and matches that name case-insensitively.
 * Most value-typed fields are nullable, so absent JSON values stay null instead of becoming zero
 * or false. WebApiService.GetUserModel reads Id, Code, Enable, Name and DepartmentIds from it and
 * maps a null Enable to false. The remaining fields, such as roles, contact details and template
 * ids, are carried on the object for any other reader.
 */
using AboutHotProfile.ApiResponse;
using Newtonsoft.Json;

namespace RenroVan.Service.Internal.Messages.Users
{
    /// <summary>
    /// Target type of the users/get_entry post in WebApiService.
    /// </summary>
    internal sealed class GetEntryResult
    {
        /// <summary>
        /// Bound by name from the reply; it stays null when that key is absent.
        /// </summary>
        public UserResult User { get; set; }

        /// <summary>
        /// Flat user record. Department carries text, while DepartmentIds carries the numeric ids
        /// that GetUserModel passes on; an absent department_ids leaves that array null.
        /// </summary>
        public sealed class UserResult
        {
            /// <summary>
            /// ユーザーID
            /// </summary>
            [JsonProperty("id")]
            public int Id { get; set; }

            /// <summary>
            /// Nullable, so an omitted value can be told apart from any number the server sends.
            /// </summary>
            [JsonProperty("authority_kbn")]
            public int? AuthorityKbn { get; set; }

            /// <summary>
            /// 所属権限 1：所属権限 2：全所属管理権限 3：全データ管理権限（社内管理者）
            /// </summary>
            [JsonProperty("role_ids")]
            public int[] RoleIds { get; set; }
            

            /// <summary>
            /// ユーザーコード
            /// </summary>
            [JsonProperty("code")]
            public string Code { get; set; }

            /// <summary>
            /// 有効フラグ true=有効 false=無効
            /// </summary>
            [JsonProperty("enable_flg")]
            public bool? Enable { get; set; }

            /// <summary>
            /// 名刺送信メール
            /// </summary>
            [JsonProperty("business_card_mail_flg")]
            public bool? BusinessCardMail { get; set; }

            /// <summary>
            /// 名前
            /// </summary>
            [JsonProperty("name")]
            public string Name { get; set; }

            /// <summary>
            /// 所属部署
            /// </summary>
            [JsonProperty("department")]
            public string Department { get; set; }

            /// <summary>
            /// 所属部署
            /// </summary>
            [JsonProperty("department_ids")]
            public int[] DepartmentIds { get; set; }

            /// <summary>
            /// 役職
            /// </summary>
            [JsonProperty("post")]
            public string Post { get; set; }

            /// <summary>
            /// TEL
            /// </summary>
            [JsonProperty("tel")]
            public string Tel { get; set; }

            /// <summary>
            /// 携帯電話
            /// </summary>
            [JsonProperty("mobile_tel")]
            public string MobileTel { get; set; }

            /// <summary>
            /// メールアドレス
            /// </summary>
            [JsonProperty("email")]
            public string Email { get; set; }

            /// <summary>
            /// メールアドレス(費費用)
            /// </summary>
            [JsonProperty("mobile_email")]
            public string MobileEmail { get; set; }

            /// <summary>
            /// 表示言語区分 1：日本語 2：英語
            /// </summary>
            [JsonProperty("display_language_type")]
            public int? DisplayLanguageType { get; set; }

            /// <summary>
            /// 役割ID、名称一覧
            /// </summary>
            [JsonProperty("roles")]
            public RoleResult[] Roles { get; set; }

            //商談管理
            /// <summary>
            /// [日報]キャンペーン実績の項目構成で表示するテンプレートID
            /// ※[日報]の表示モードで「キャンペーン実績の項目構成」を選択した場合に利用
            /// </summary>
            [JsonProperty("daily_reports_default_display_template_id")]
            public int? DailyReportsDefaultDisplayTemplateId { get; set; }

            /// <summary>
            /// [商談管理]キャンペーンテーマ別のレイアウトと項目構成で表示するテンプレートID
            /// ※[商談管理]の表示モードで「キャンペーンテーマ別のレイアウトと項目構成」を選択した場合に利用
            /// </summary>
            [JsonProperty("deals_default_display_template_id")]
            public int? DealsDefaultDisplayTemplateId { get; set; }

            /// <summary>
            /// Id and name pair for each entry of the roles array; it is filled separately from the
            /// role_ids array.
            /// </summary>
            public sealed class RoleResult
            {
                /// <summary>
                /// 役割ID
                /// </summary>
                [JsonProperty("id")]
                public int Id { get; set; }

                /// <summary>
                /// 役割名称
                /// </summary>
                [JsonProperty("name")]
                public string Name { get; set; }
            }
        }
    }
}
