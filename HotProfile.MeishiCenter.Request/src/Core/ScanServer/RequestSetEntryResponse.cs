/*
 * Reply of the set_entry call: the new record's id and name, or an error number with its
 * description.
 */
using Newtonsoft.Json;
using System;

namespace HotProfile.MeishiCenter.Request.Core.ScanServer
{
    internal class RequestSetEntryResponse
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// A value above zero makes RequestApi throw.
        /// </summary>
        [JsonProperty("number")]
        public long Number { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }
    }
}
