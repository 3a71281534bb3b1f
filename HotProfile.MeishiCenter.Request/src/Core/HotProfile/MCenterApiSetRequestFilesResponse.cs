/*
 * JSON shape of the set_request_file reply, whose status code is read through
 * ParseStringConverter.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace HotProfile.MeishiCenter.Request.Core.HotProfile
{
    internal class MCenterApiSetRequestFilesResponse
    {
        [JsonProperty("object_path")]
        public string ObjectPath { get; set; }

        [JsonProperty("errors")]
        public Errors Errors { get; set; }

        [JsonProperty("status_code")]
        [JsonConverter(typeof(ParseStringConverter))]
        public MCenterApiStatusCode? StatusCode { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonIgnore]
        public bool IsError => !(StatusCode.HasValue && StatusCode == MCenterApiStatusCode.Success);
    }

    /// <summary>
    /// Error block of the reply, holding a flag and its messages.
    /// </summary>
    public class Errors
    {
        [JsonProperty("flg")]
        public bool Flg { get; set; }

        [JsonProperty("messages")]
        public IList<string> Messages { get; set; }
    }
}
