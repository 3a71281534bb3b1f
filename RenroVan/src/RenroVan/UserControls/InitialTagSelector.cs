/*
 * Remembers a set of tag ids taken from SelectedTags and applies them again to tag trees.
 * SelectSharedTags and SelectMyTags do the same two steps. They first clear IsSelected across the
 * whole tree with the tag observer stopped, then walk the tree setting IsSelected on each tag
 * whose Id is remembered. RunSelection instead turns the remembered tag objects off and back on.
 * SelectedTags must be assigned before any selection, because the id set is rebuilt only on
 * assignment.
 */
using System.Collections.Generic;
using Hammock.TransferTool.ViewModel;

namespace RenroVan.UserControls
{
    public class InitialTagSelector : IInitialTagSelector
    {
        /// <summary>
        /// Rebuilt on each SelectedTags assignment. A null assignment leaves it empty, so later
        /// selection selects nothing.
        /// </summary>
        private readonly HashSet<long> _selectedIds = new HashSet<long>();

        private ICollection<TagViewModel> _selectedTag;

        public ICollection<TagViewModel> SelectedTags
        {
            get
            {
                return _selectedTag;
            }
            set
            {
                _selectedTag = value;
                ResetSelectedIds();
            }
        }

        private void ResetSelectedIds()
        {
            _selectedIds.Clear();

            if (null == SelectedTags)
                return;

            foreach (var item in SelectedTags)
            {
                _selectedIds.Add(item.Id);
            }
        }

        /// <summary>
        /// Children are visited before their parent. This step runs with the observer in whatever
        /// state it already has, unlike ClearSelection.
        /// </summary>
        private void SelectTags(IEnumerable<TagViewModel> tagsForSelect)
        {
            foreach (var tag in tagsForSelect)
            {
                SelectTags(tag.Children);

                if (_selectedIds.Contains(tag.Id))
                {
                    tag.IsSelected = true;
                }
            }
        }

        private static void ClearSelection(IEnumerable<TagViewModel> tagsForSelect)
        {
            var wasStopped = TagViewModel.Observer.Stop;
            try
            {
                // The tag observer is stopped while clearing and restored to its previous state
                // even if clearing throws.
                TagViewModel.Observer.Stop = true; 
                foreach (var tag in tagsForSelect)
                {
                    ClearSelection(tag.Children);
                    tag.IsSelected = false;
                }
            }
            finally
            {
                TagViewModel.Observer.Stop = wasStopped;
            }
        }

        public void SelectSharedTags(IEnumerable<TagViewModel> tagsForSelect)
        {
            ClearSelection(tagsForSelect);
            SelectTags(tagsForSelect);
        }

        public void SelectMyTags(IEnumerable<TagViewModel> tagsForSelect)
        {
            ClearSelection(tagsForSelect);
            SelectTags(tagsForSelect);
        }

        /// <summary>
        /// Deselects SelectedTags with the observer stopped, then selects them again after the
        /// observer is turned back on. Unlike ClearSelection, this leaves the observer running
        /// whatever its earlier state was. SelectedTags must not be null here.
        /// </summary>
        public void RunSelection()
        {
            try
            {
                TagViewModel.Observer.Stop = true;
                foreach(var t in SelectedTags)
                    t.IsSelected = false;
            }
            finally
            {
                TagViewModel.Observer.Stop = false;
            }

            foreach(var t in SelectedTags)
                t.IsSelected = true;
        }
    }
}
