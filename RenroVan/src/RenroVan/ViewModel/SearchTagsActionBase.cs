/*
 * Base for tag searches: a subclass implements Search and hands its result list to
 * SelectSearchedResults. That walks the result tree depth first and sets IsSelected on every tag,
 * at any depth, whose Id is among SelectedTags. TagsLoader starts as a new TagsLoader and can be
 * replaced through its setter.
 */
using System.Collections.Generic;
using System.Linq;
using Hammock.TransferTool.Model;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.ViewModel
{
    /// <summary>
    /// タグの検索。結果のうち、選択済みのタグと同じ Id のものを選択状態にする
    /// </summary>
    public abstract class SearchTagsActionBase
    {
        protected SearchTagsActionBase()
        {
            TagsLoader = new TagsLoader();
        }

        public ITagsLoader TagsLoader { get; set; }

        public BcOutsideConfig OutsideConfig { get; set; }

        public LoadedTagsConverter LoadedTagsConverter { get; set; }

        public IEnumerable<TagViewModel> SelectedTags { get; set; }

        public abstract IEnumerable<TagViewModel> Search(string searchText);

        protected void SelectSearchedResults(List<TagViewModel> searchedResults)
        {
            // With no selected tags nothing is marked; a match only ever sets IsSelected to true
            // and never clears it on tags that are not selected.
            if (SelectedTags == null)
            {
                return;
            }
            var selectedIds = new HashSet<long>(SelectedTags.Select(t => t.Id));
            Select(searchedResults, selectedIds);
        }

        private static void Select(IEnumerable<TagViewModel> tags, HashSet<long> selectedIds)
        {
            foreach (var tag in tags)
            {
                if (selectedIds.Contains(tag.Id))
                {
                    tag.IsSelected = true;
                }
                Select(tag.Children, selectedIds);
            }
        }
    }
}
