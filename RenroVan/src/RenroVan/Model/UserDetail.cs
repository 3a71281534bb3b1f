/*
 * Json.NET shape of one user as returned by the user detail request, with each property bound to
 * its snake_case key.
 */
using Newtonsoft.Json;

namespace RenroVan.Model
{
    public class UserDetail
    {
        /// <summary>
        /// Non-nullable, so a missing id reads as 0; the loader's fallback object also has Id 0.
        /// </summary>
        [JsonProperty("id")]
        public int Id
        {
            get; set;
        }

        /// <summary>
        /// Nullable properties stay null when their key is absent or null, so callers can tell a
        /// missing value from false or zero.
        /// </summary>
        [JsonProperty("authority_kbn")]
        public int? AuthorityKbn
        {
            get; set;
        }

        /// <summary>
        /// Role ids and full role objects arrive under separate keys and are not checked against
        /// each other here.
        /// </summary>
        [JsonProperty("role_ids")]
        public int[] RoleIds
        {
            get; set;
        }

        [JsonProperty("code")]
        public string Code
        {
            get; set;
        }

        [JsonProperty("enable_flg")]
        public bool? Enable
        {
            get; set;
        }

        [JsonProperty("business_card_mail_flg")]
        public bool? BusinessCardMail
        {
            get; set;
        }

        [JsonProperty("name")]
        public string Name
        {
            get; set;
        }

        [JsonProperty("department")]
        public string Department
        {
            get; set;
        }

        [JsonProperty("post")]
        public string Post
        {
            get; set;
        }

        [JsonProperty("tel")]
        public string Tel
        {
            get; set;
        }

        [JsonProperty("mobile_tel")]
        public string MobileTel
        {
            get; set;
        }

        [JsonProperty("email")]
        public string Email
        {
            get; set;
        }

        [JsonProperty("mobile_email")]
        public string MobileEmail
        {
            get; set;
        }

        [JsonProperty("display_language_type")]
        public int? DisplayLanguageType
        {
            get; set;
        }

        [JsonProperty("roles")]
        public Role[] Roles
        {
            get; set;
        }

        /// <summary>
        /// Both template ids are nullable and stay null when the response carries no value.
        /// </summary>
        [JsonProperty("daily_reports_default_display_template_id")]
        public int? DailyReportsDefaultDisplayTemplateId
        {
            get; set;
        }

        [JsonProperty("deals_default_display_template_id")]
        public int? DealsDefaultDisplayTemplateId
        {
            get; set;
        }
    }
}
