/*
 * LoadAll logs in, pages through the tag list 1000 records at a time until the last page, and
 * builds one TagModel per record keyed by its id text. It links children by parent_tag_id, takes
 * as roots the tags whose parent is missing, prunes them with the search text, and splits the
 * roots into common, other users' and my tags by tag code and owner. An error on any page returns
 * a model holding only the error.
 */
using System.Collections.Generic;
using System.Linq;
using AboutHotProfile.Util;
using RenroVan;
using RenroVan.Model;
using RenroVan.ViewModel;

namespace Hammock.TransferTool.Model
{
    /// <summary>
    /// HOT Profile API (business_cards/tags/get_entry_list) から名刺のタグを読み込む。
    /// 名刺所有者 (CardOwner、未設定ならログインしたユーザー) のタグをマイタグ、共有タグ (tag_code 1) を共有タグ、
    /// 他のユーザーの公開タグ (tag_code 2) を他のユーザーのタグとし、parent_tag_id で親子にする。
    /// 検索文字があれば、名前にそれを含むタグとその親だけを残す。
    /// </summary>
    public class TagsLoader : ITagsLoader
    {
        /// <summary>
        /// A single shared instance; CardOwner set on it applies to every user of Instance.
        /// </summary>
        public static TagsLoader Instance { get; } = new TagsLoader();

        public CardOwnerViewModel CardOwner { get; set; }

        public ILoginTokenGetter LoginTokenGetter { get; set; } = new LoginTokenGetter();

        public LoadedTagsModel Load(BcOutsideConfig outsideConfig, string searchText = "")
        {
            return LoadAll(outsideConfig, searchText);
        }

        public LoadedTagsModel LoadAll(BcOutsideConfig outsideConfig, string searchText = "")
        {
            var token = LoginTokenGetter.DoLogin(outsideConfig);
            var records = new List<Dictionary<string, string>>();
            // Loops until Pages is missing or the current page reaches TotalNumber; with a
            // TotalNumber of 3, pages 1, 2 and 3 are fetched.
            for (int page = 1; ; page++)
            {
                var response = HotProfileRestClient.Post<HotProfileGetEntryListResponse>(outsideConfig.Server, "business_cards/tags/get_entry_list", new List<UriParameter>
                {
                    new UriParameter { Name = "company_code", Value = outsideConfig.CompanyCode },
                    new UriParameter { Name = "code", Value = outsideConfig.User },
                    new UriParameter { Name = "user_token", Value = token.UserToken },
                    new UriParameter { Name = "page[number]", Value = page.ToString() },
                    new UriParameter { Name = "page[display_number]", Value = "1000" },
                });
                if (response.Error)
                {
                    // Records already fetched from earlier pages are discarded.
                    return new LoadedTagsModel { Errors = new ApiError { Enable = true, Messages = response.ErrorMessage } };
                }
                records.AddRange(response.GetEntries("tags"));
                if (response.Pages == null || page >= response.Pages.TotalNumber)
                {
                    break;
                }
            }

            // ToDictionary throws on a duplicate id, and long.Parse throws on an id that is not a
            // number. A missing tag_code counts as "1", so such a tag is a common tag; OwnerId is
            // parsed only when user_id is present and non-empty.
            var tags = records.ToDictionary(r => r["id"], r => new TagModel
            {
                Id = long.Parse(r["id"]),
                Name = Value(r, "name"),
                Owner = Value(r, "user_name"),
                OwnerId = string.IsNullOrEmpty(Value(r, "user_id")) ? (long?)null : long.Parse(r["user_id"]),
                TagCode = int.Parse(Value(r, "tag_code") ?? "1"),
            });
            foreach (var tag in tags.Values)
            {
                // Children are found by comparing parent_tag_id with the parsed Id written back as
                // text, and keep the order of the records; every tag scans all records.
                tag.Children = records.Where(r => Value(r, "parent_tag_id") == tag.Id.ToString()).Select(r => tags[r["id"]]).ToList();
            }
            // A tag with no parent, or whose parent is not among the loaded records, becomes a
            // root; each root is then filtered and dropped when Filter returns null.
            var roots = records.Where(r => string.IsNullOrEmpty(Value(r, "parent_tag_id")) || !tags.ContainsKey(r["parent_tag_id"]))
                .Select(r => Filter(tags[r["id"]], searchText)).Where(t => t != null).ToList();

            // The card owner's id when set, otherwise the logged-in user's id.
            long ownerId = CardOwner?.Id ?? token.UserId;
            // Code 1 is common whoever owns it; code 2 owned by someone else is another user's
            // tag; any code other than 1 owned by ownerId is mine. For example, code 3 owned by
            // ownerId lands in MyTags, while code 3 owned by anyone else lands in no list.
            return new LoadedTagsModel
            {
                CommonTags = roots.Where(t => t.TagCode == 1).ToList(),
                OtherUsersTags = roots.Where(t => t.TagCode == 2 && t.OwnerId != ownerId).ToList(),
                MyTags = roots.Where(t => t.TagCode != 1 && t.OwnerId == ownerId).ToList(),
            };
        }

        private static string Value(Dictionary<string, string> record, string name)
        {
            // A missing key gives null instead of throwing.
            return record.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        /// 名前に searchText を含むタグ、または含む子孫を持つタグ (子は同じ条件で絞る)。空の検索文字ならそのまま
        /// </summary>
        private static TagModel Filter(TagModel tag, string searchText)
        {
            // Case-insensitive. A matching tag is returned with its whole subtree, unfiltered.
            if (string.IsNullOrWhiteSpace(searchText) || tag.Name.IndexOf(searchText, System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return tag;
            }
            // Otherwise only the descendants that match, or that contain a match, are kept.
            var children = tag.Children.Select(c => Filter(c, searchText)).Where(c => c != null).ToList();
            if (children.Count == 0)
            {
                return null;
            }
            // A copy, so the tag in the dictionary keeps its full Children.
            return new TagModel { Id = tag.Id, Name = tag.Name, Owner = tag.Owner, OwnerId = tag.OwnerId, TagCode = tag.TagCode, Selectable = tag.Selectable, Children = children };
        }
    }
}
