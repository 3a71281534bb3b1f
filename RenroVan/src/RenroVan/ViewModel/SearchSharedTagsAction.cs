/*
 * Searches shared tags. It loads tags for the config and search text, converts the common part and
 * the other-users part with their own tag types, joins them, applies the base class's selection
 * and returns the list.
 */
using System.Collections.Generic;
using System.Linq;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.ViewModel
{
    internal class SearchSharedTagsAction : SearchTagsActionBase
    {
        public override IEnumerable<TagViewModel> Search(string searchText)
        {
            var loadedTags = TagsLoader.Load(OutsideConfig, searchText);

            LoadedTagsConverter.StartConvertTags();
            var commonTags = LoadedTagsConverter.ConvertTags(loadedTags.CommonTags, TagType.SharedTag);
            var otherUsersTags = LoadedTagsConverter.ConvertTags(loadedTags.OtherUsersTags, TagType.OtherUsers);
            // Union drops duplicates using TagViewModel's default equality, not
            // TagViewModelComparer, and keeps common tags first.
            var searchedResults = commonTags.Union(otherUsersTags).ToList();

            SelectSearchedResults(searchedResults);

            return searchedResults;
        }
    }
}
