/*
 * Result of loading tags. Every collection and Errors start non-null, so consumers can enumerate
 * without null checks, and Errors.Enable starts false.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Hammock.TransferTool.Model
{
    /// <summary>
    /// サーバーから読み込んだタグ: 共有タグ、他のユーザーの公開タグ、名刺所有者のタグ (それぞれ親子のツリー)
    /// </summary>
    public class LoadedTagsModel
    {
        public ApiError Errors { get; set; } = new ApiError();

        public IEnumerable<TagModel> CommonTags { get; set; } = Enumerable.Empty<TagModel>();

        public IEnumerable<TagModel> OtherUsersTags { get; set; } = Enumerable.Empty<TagModel>();

        public IEnumerable<TagModel> MyTags { get; set; } = Enumerable.Empty<TagModel>();
    }

    /// <summary>
    /// タグ (TagCode 1: 共有、2: 公開のマイタグ、3: 非公開のマイタグ)
    /// </summary>
    public class TagModel
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public string Owner { get; set; }

        /// <summary>
        /// Null when the record has no user id.
        /// </summary>
        public long? OwnerId { get; set; }

        public int TagCode { get; set; }

        public bool? Selectable { get; set; }

        public IEnumerable<TagModel> Children { get; set; } = Enumerable.Empty<TagModel>();
    }

    /// <summary>
    /// API 応答の "errors" (flg: エラーか、messages: メッセージ)
    /// </summary>
    public class ApiError
    {
        /// <summary>
        /// JSON "flg" maps to Enable and "messages" to Messages.
        /// </summary>
        [JsonProperty("flg")]
        public bool Enable { get; set; }

        [JsonProperty("messages")]
        public string[] Messages { get; set; } = new string[0];
    }
}
