/*
 * View model behind a tag tree. It holds the tags shown, the search text, and commands for
 * searching, clearing the search text, clearing selection and creating a top-level tag of the
 * user's own. A search hands the current selection to SearchTagsAction and replaces Tags with the
 * result, while dispatcher processing is disabled and a wait cursor is shown. SearchTagsAction and
 * SelectedTagsViewModel must be set before a search runs, and MyTagCreator before a tag is
 * created. When MyTagCreator is null, the create button is reported as not visible.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using About.Exceptions;
using RenroVan;
using RenroVan.ViewModel;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using AboutWpfLibrary;
using Hammock.MyBusinessCard;

namespace Hammock.TransferTool.ViewModel
{
    public class TagTreeControlViewModel : ViewModelBase
    {
        private readonly DelegateCommand _clearSelectionCommand;
        private IMyTagCreator _myTagCreator;
        private readonly DelegateCommand _createMyTagCommand;

        /// <summary>
        /// Source of the current dispatcher used while searching. It can be replaced; the
        /// constructor sets a default DispatcherFactory.
        /// </summary>
        public IDispatcherFactory DispatcherFactory { get; set; }

        public TagTreeControlViewModel()
        {
            DispatcherFactory = new DispatcherFactory();
            ClearSelectionAction = new ClearSelectionAction();
            _clearSelectionCommand = new DelegateCommand(ClearSelection);
            _clearSearchTextCommand = new DelegateCommand(ClearSearchText);
            _createMyTagCommand = new DelegateCommand(CreateMyTag);
            _searchTagsCommand = new DelegateCommand(SearchTags);
            // Default caption for the clear-selection button, which can be changed afterwards.
            ClearButtonText = "Clear Selection";
        }
        public string ClearButtonText { get; set; }

        private string _searchText = string.Empty;
        private ICommand _clearSearchTextCommand;

        public ICommand ClearSearchTextCommand
        {
            get
            {
                return _clearSearchTextCommand;
            }
        }

        /// <summary>
        /// Empties the text and then searches again with an empty keyword, which also turns
        /// IsSearchMode off.
        /// </summary>
        private void ClearSearchText()
        {
            SearchText = string.Empty;
            SearchTags();
        }

        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                // Notifications fire only when the text actually changes. CanClearSearchText is
                // raised too because its value comes from SearchText.
                if (string.Compare(_searchText, value) != 0)
                {
                    _searchText = value;
                    OnPropertyChanged("SearchText");
                    OnPropertyChanged("CanClearSearchText");
                }
            }
        }

        public bool CanClearSearchText
        {
            get
            {
                return !string.IsNullOrEmpty(SearchText);
            }
        }
        
        private readonly ObservableCollection<TagViewModel> _tags = new ObservableCollection<TagViewModel>();

        public IEnumerable<TagViewModel> Tags
        {
            get
            {
                return _tags;
            }
            // The setter copies into the existing collection rather than replacing it, so bindings
            // keep watching the same ObservableCollection. A null value just empties it. This
            // setter raises no Tags change itself; the IsSearchMode setter does that.
            set
            {
                _tags.Clear();
                if (value != null)
                {
                    foreach (var tag in value)
                    {
                        _tags.Add(tag);
                    }
                }
            }
        }

        public SearchTagsActionBase SearchTagsAction { get; set; }
        public SelectedTagsViewModel SelectedTagsViewModel { get; set; }

        private ICommand _searchTagsCommand;
        public ICommand SearchTagsCommand
        {
            get
            {
                return _searchTagsCommand;
            }
        }
        
        private void SearchTags()
        {
            try
            {
                // Dispatcher processing is paused and a wait cursor shown for the whole search.
                // Both are undone when the using blocks end, even if an exception is thrown.
                using (DispatcherFactory.CurrentDispatcher.DisableProcessing())
                using (new CursorWait())
                {
                    // The search action receives the live selected-tags list before every search.
                    SearchTagsAction.SelectedTags = SelectedTagsViewModel.SelectedTags;
                    var keyword = SearchText.Trim();
                    // Both branches search with the trimmed keyword; only IsSearchMode differs.
                    // For example, "  " trims to empty, so it is searched as empty and search mode
                    // turns off, while " red " is searched as "red" and search mode turns on.
                    if (string.IsNullOrEmpty(keyword))
                    {
                        Tags = SearchTagsAction.Search(keyword);
                        IsSearchMode = false;
                    }
                    else
                    {
                        Tags = SearchTagsAction.Search(keyword);
                        IsSearchMode = true;

                    }
                }
            }
            catch (DisconnectedException de)
            {
                // Only a disconnection is caught and shown as a message box. Any other exception
                // reaches the caller.
                CustomMessageBox.Show(de.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        private bool _isSearchMode;
        public bool IsSearchMode
        {
            get
            {
                return _isSearchMode;
            }
            set
            {
                // Every set raises a Tags change as well as its own, even if the value is
                // unchanged. This is how views pick up the refilled collection after a search.
                _isSearchMode = value;
                OnPropertyChanged("Tags");
                OnPropertyChanged("IsSearchMode");
            }
        }

        #region IHavingSelectedableTags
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
            // Clears only the top-level tags in this tree's list.
            ClearSelectionAction.ClearSelection(Tags);
        }
        #endregion

        #region IHavingMyTagCreator
        public IMyTagCreator MyTagCreator
        {
            get
            {
                return _myTagCreator;
            }
            set
            {
                // IsCreateMytagVisible depends on this value, so its change is raised here.
                _myTagCreator = value;
                OnPropertyChanged("IsCreateMytagVisible");
            }
        }

        public ICommand CreateMyTagCommand
        {
            get
            {
                return _createMyTagCommand;
            }
        }
        
        /// <summary>
        /// Create(null) asks for a tag with no parent, and a null result means there is nothing to
        /// add. The new tag gets the same creator so it can create children of its own.
        /// </summary>
        private void CreateMyTag()
        {
            var created = MyTagCreator.Create(null);
            if (created == null)
            {
                return;
            }
            created.MyTagCreator = MyTagCreator;
            // The tag that was last before the add re-raises IsVisible once the new tag follows
            // it, so its bindings are evaluated again.
            var last = _tags.LastOrDefault();
            _tags.Add(created);
            if (last != null)
            {
                last.OnPropertyChanged("IsVisible");
            }
            // Only a tag that comes back already selected is passed to ReportToObserver.
            if (created.IsSelected)
            {
                MyTagCreator.ReportToObserver(created);
            }
        }

        public bool IsCreateMytagVisible
        {
            get
            {
                return _myTagCreator != null;
            }
        }
        #endregion IHavingMyTagCreator

        public string LimitMessage
        {
            get
            {
                // The limit shown is the fixed number 200, inserted into the TagCountLimit
                // resource text.
                return string.Format(AboutWpfControl.Properties.Resources.TagCountLimit, 200);
            }
        }
    }
}
