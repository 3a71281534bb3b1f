/*
 * JSON shape of a tag-creation reply: an error object or, on success, the new tag's id.
 */
using Hammock.TransferTool.Model;
using Newtonsoft.Json;

namespace RenroVan.Model
{
    public class CreateTagResponse
    {
        [JsonProperty("errors")]
        public ApiError Errors { get; set; }
        [JsonProperty("id")]
        public long? Id { get; set; }
    }
}
