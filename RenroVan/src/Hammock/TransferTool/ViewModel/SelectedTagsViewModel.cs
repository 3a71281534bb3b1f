/*
 * Keeps the list of tags currently shown as selected. Tags join through SelectTag, called as the
 * selection observer, or through TagAdded, called as the tags observer, and leave through
 * UnselectTag. Adds skip entries that TagViewModelComparer says are already present, while removal
 * matches by Id. While Stop is set, SelectTag and UnselectTag ignore their calls, but TagAdded
 * still adds. The clear command passes the list to ClearSelectionAction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using RenroVan;
using RenroVan.ViewModel;
using AboutWpfLibrary;
using Hammock.MyBusinessCard;

namespace Hammock.TransferTool.ViewModel
{
    public class SelectedTagsViewModel : ViewModelBase, ITagSelectionObserver, ITagsObserver
    {
        private readonly DelegateCommand _clearSelectionCommand;
        private readonly ObservableCollection<TagViewModel> _selectedTags = new ObservableCollection<TagViewModel>();
        private readonly TagViewModelComparer _comp = new TagViewModelComparer();

        public SelectedTagsViewModel()
        {
            ClearSelectionAction = new ClearSelectionAction();
            _clearSelectionCommand = new DelegateCommand(ClearSelection);
        }

        /// <summary>
        /// While true, selection changes reported by tags are not reflected in the list.
        /// </summary>
        public bool Stop { get; set; }

        public ClearSelectionAction ClearSelectionAction { get; set; }

        public ICommand ClearSelectionCommand 
        {
            get
            {
                return _clearSelectionCommand;
            }
        }

        private void ClearSelection()
        {
            ClearSelectionAction.ClearSelection(SelectedTags);
        }

        #region ITagsObserver
        /// <summary>
        /// Adds even when Stop is set, because the duplicate check here does not look at Stop.
        /// </summary>
        public void TagAdded(TagViewModel tagViewModel)
        {
            if (!_selectedTags.Contains(tagViewModel, _comp))
            {
                _selectedTags.Add(tagViewModel);
                SelectTag(tagViewModel);
            }
        }
        #endregion

        #region ITagSelectionObserver
        public IEnumerable<TagViewModel> SelectedTags
        {
            get
            {
                return _selectedTags;
            }
        }

        public void SelectTag(TagViewModel selectedTag)
        {
            if (!Stop && !_selectedTags.Contains(selectedTag, _comp))
            {
                _selectedTags.Add(selectedTag);
            }
        }

        public void UnselectTag(TagViewModel unselectedTag)
        {
            if (!Stop)
            {
                // Matching by Id means a different TagViewModel instance for the same tag still
                // removes the entry, and a missing Id is ignored.
                var rm = _selectedTags.FirstOrDefault(t => t.Id == unselectedTag.Id);
                if (rm != null)
                {
                    _selectedTags.Remove(rm);
                }
            }
        }
        #endregion

    }
}
