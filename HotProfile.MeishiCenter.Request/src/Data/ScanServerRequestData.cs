/*
 * Request record serialized with Newtonsoft.Json. Each property's JSON key is the one given in its
 * JsonProperty attribute, so renaming a property leaves the serialized name unchanged.
 */
using Newtonsoft.Json;

namespace HotProfile.MeishiCenter.Request.Data
{
    /// <summary>
    /// The request registered on the scan server (name_value_list of set_entry to velmetix_request) and
    /// saved as request.json. The field names are not in the code: they follow the members in snake case.
    /// </summary>
    public class ScanServerRequestData
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// The two counts are ints and serialize as JSON numbers; every other member is a string,
        /// so callers format dates, flags and ids themselves before assigning them.
        /// </summary>
        [JsonProperty("regist_count")]
        public int RegistCount { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("request_type")]
        public string RequestType { get; set; }

        [JsonProperty("request_device")]
        public string RequestDevice { get; set; }

        [JsonProperty("customer_id")]
        public string CustomerId { get; set; }

        [JsonProperty("company_name")]
        public string CompanyName { get; set; }

        /// <summary>
        /// A flat string, unlike the Owner data class; the owner's id and department go in
        /// owner_user_id and owner_department.
        /// </summary>
        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("owner_user_id")]
        public string OwnerUserId { get; set; }

        [JsonProperty("owner_department")]
        public string OwnerDepartment { get; set; }

        [JsonProperty("assigned_user_id")]
        public string AssignedUserId { get; set; }

        [JsonProperty("priority_language")]
        public string PriorityLanguage { get; set; }

        [JsonProperty("priority_hand_written")]
        public string PriorityHandWritten { get; set; }

        [JsonProperty("second_language")]
        public string SecondLanguage { get; set; }

        [JsonProperty("image_file_path")]
        public string ImageFilePath { get; set; }

        [JsonProperty("oem_info")]
        public string OemInfo { get; set; }

        [JsonProperty("request_date")]
        public string RequestDate { get; set; }

        [JsonProperty("camera_type")]
        public string CameraType { get; set; }
    }
}
