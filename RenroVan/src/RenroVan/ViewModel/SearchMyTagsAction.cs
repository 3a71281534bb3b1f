/*
 * Searches the user's own tags. It loads matching tags for the config and search text, converts
 * the MyTags part to view models, and merges in TemporaryTags. It then applies the base class's
 * selection and returns the list. All temporary tags are hidden first; those matching the text are
 * then shown and attached. A child goes under a result parent found by Id, or its own parent is
 * added. A root is added when no result has its Id. With non-blank text, children of the affected
 * parents whose names lack the text are then hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.ViewModel
{
    internal class SearchMyTagsAction : SearchTagsActionBase
    {
        public TemporaryTags TemporaryTags { get; set; }

        public override IEnumerable<TagViewModel> Search(string searchText)
        {
            var loadedTags = TagsLoader.Load(OutsideConfig, searchText);

            LoadedTagsConverter.StartConvertTags();
            var searchedResults = LoadedTagsConverter.ConvertTags(loadedTags.MyTags, TagType.MyTag).ToList();

            MergeTemporaryParents(searchText, searchedResults);

            SelectSearchedResults(searchedResults);

            return searchedResults;
        }

        private void MergeTemporaryParents(string searchText, List<TagViewModel> searchedResults)
        {
            // With no TemporaryTags assigned, the converted results are returned without any
            // merging.
            if (TemporaryTags == null)
            {
                return;
            }
            foreach (var temporaryTag in TemporaryTags)
            {
                temporaryTag.IsVisible = false;
            }

            var temporaryChildTags = GetTemporaryChildTags(searchText);
            var temporaryParentTags = GetTemporaryParentTags(searchText);

            // Seeded with the matched root tags and compared by Id, so a parent reached through
            // different objects with the same Id is kept only once.
            var hasToModifyParents = new HashSet<TagViewModel>(temporaryParentTags, new TagViewModelComparer());

            foreach (var childTag in temporaryChildTags)
            {
                childTag.IsVisible = true;
                // Matched by Id rather than by reference, so a converted tag with the same Id
                // counts as the child's parent.
                var parentTag = searchedResults
                                .FirstOrDefault(t => t.Id == childTag.Parent.Id);

                if (parentTag == null)
                {
                    // No result has this parent's Id, so the child's own parent object is shown
                    // and appended as a new root entry.
                    childTag.Parent.IsVisible = true;
                    searchedResults.Add(childTag.Parent);
                    hasToModifyParents.Add(childTag.Parent);
                }
                else
                {
                    parentTag.IsVisible = true;
                    parentTag.AddChild(childTag);
                    hasToModifyParents.Add(parentTag);
                }
            }

            // The deferred query is evaluated again here. A root is appended only when no result
            // already has its Id, so loaded roots are not listed twice.
            foreach (var parentTag in temporaryParentTags)
            {
                parentTag.IsVisible = true;
                var findedParentTag = searchedResults
                                      .FirstOrDefault(t => t.Id == parentTag.Id);

                if (findedParentTag == null)
                {
                    searchedResults.Add(parentTag);
                }
            }

            ModifyVisibility(searchText, hasToModifyParents);
        }

        /// <summary>
        /// Blank text keeps every child visible. Otherwise, any child of an affected parent whose
        /// name does not contain the text, ignoring case, is hidden. For example, text "sal" keeps
        /// "Sales" and hides "Admin". Children are never made visible here.
        /// </summary>
        private void ModifyVisibility(string searchText, HashSet<TagViewModel> hasToModifyParents)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return;
            }

            foreach (var tags in hasToModifyParents)
            {
                foreach (var tag in tags.Children)
                {
                    if (0 > tag.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase))
                    {
                        tag.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Roots are temporary tags with no Parent. With non-blank text, only roots whose name
        /// contains the text, ignoring case, are kept.
        /// </summary>
        private IEnumerable<TagViewModel> GetTemporaryParentTags(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return TemporaryTags
                       .Where(t => t.Parent == null);
            }

            return TemporaryTags
                   .Where(t => t.Parent == null)
                   .Where(t => 0 <= t.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Children are temporary tags that have a Parent, filtered by name the same way as the
        /// roots.
        /// </summary>
        private IEnumerable<TagViewModel> GetTemporaryChildTags(string searchText)
        {
            if (string.IsNullOrWhiteSpace(searchText))
            {
                return TemporaryTags
                       .Where(t => t.Parent != null);
            }

            return TemporaryTags
                   .Where(t => t.Parent != null)
                   .Where(t => 0 <= t.Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase));
        }
    }
}
