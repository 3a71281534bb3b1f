/*
 * One node in a tag tree: a named tag with an Id, an optional owner, child tags, visibility and
 * expansion flags, and a command to create a child tag of the user's own. Selection changes go to
 * one static ITagSelectionObserver shared by every tag, so whichever observer was set last
 * receives select and unselect calls from all tags. Children are added through AddChild, which
 * sets the parent and adds the child on the application dispatcher, skipping Ids already present.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AboutWpfControl;
using AboutWpfLibrary;
using Hammock.MyBusinessCard;

namespace Hammock.TransferTool.ViewModel
{
    [DebuggerDisplay("{Id} : {Name} / {Owner}")]
    public class TagViewModel : ViewModelBase
    {
        private bool _isSelected;
        private readonly DelegateCommand _createMyTagCommand;
        private TagViewModel _parent;
        private ShareType _shareType;
        private bool _isVisible = true;
        private bool _isExpanded = true;
        private readonly ObservableCollection<TagViewModel> _children = new ObservableCollection<TagViewModel>();
        private bool _showCreateTagButton = true;

        public TagViewModel()
        {
            _createMyTagCommand = new DelegateCommand(CreateMyTag);
        }
        
        public string Name { get; set; }

        public string Owner { get; set; }

        public bool ShowOwner
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Owner);
            }
        }

        /// <summary>
        /// The owner is appended after a slash when set; for example, Name "Work" and Owner "Sales"
        /// give "Work / Sales". An owner made only of spaces is still appended here, even though
        /// ShowOwner reports false.
        /// </summary>
        public string FullName
        {
            get
            {
                if (string.IsNullOrEmpty(Owner))
                {
                    return Name;
                }
                return string.Format("{0} / {1}", Name, Owner);
            }
        }

        public TagType Type { get; set; }

        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set 
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                _isExpanded = value;
                OnPropertyChanged("IsExpanded");
            }
        }

        /// <summary>
        /// An unselectable tag always reads as unselected and ignores writes, whatever the stored
        /// flag holds.
        /// </summary>
        public bool IsSelected
        {
            get
            {
                if (Unselectable)
                {
                    return false;
                }
                return _isSelected;
            }
            set
            {
                if (Unselectable)
                {
                    return;
                }
                // Setting the value it already has returns early, so neither the notification nor
                // the observer call repeats.
                if (_isSelected.Equals(value))
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");
                // The observer is told after PropertyChanged is raised, and only for real changes
                // on selectable tags.
                if (Observer != null)
                {
                    if (value)
                    {
                        Observer.SelectTag(this);
                    }
                    else
                    {
                        Observer.UnselectTag(this);
                    }
                }
            }
        }

        public bool Unselectable { get; set; }

        public IEnumerable<TagViewModel> Children
        {
            get
            {
                return _children;
            }
        }

        /// <summary>
        /// Parent and the button flag are set straight away. The Id check and the add both run
        /// inside the action passed to the application dispatcher's DispatchInvoke, so the check
        /// sees the collection as it is when the add runs.
        /// </summary>
        public void AddChild(TagViewModel child)
        {
            child.Parent = this;
            // Child tags never show the create-tag button.
            child.ShowCreateTagButton = false;
            System.Windows.Application.Current.Dispatcher.DispatchInvoke(() =>
            {
                if (_children.FirstOrDefault(t => t.Id == child.Id) == null)
                {
                    _children.Add(child);
                }
            });
        }

        public bool ShowCreateTagButton
        {
            get
            {
                return _showCreateTagButton;
            }
            set
            {
                _showCreateTagButton = value;
                OnPropertyChanged("ShowCreateTagButton");
            }
        }

        public IMyTagCreator MyTagCreator { get; set; }
        public ICommand CreateMyTagCommand
        {
            get
            {
                return _createMyTagCommand;
            }
        }
        
        /// <summary>
        /// The creator receives this tag as the parent, and a null result means there is nothing to
        /// add. The new tag is selected before it is added, so the observer's SelectTag hears of it
        /// first; it is then reported through ReportToObserver.
        /// </summary>
        private void CreateMyTag()
        {
            var created = MyTagCreator.Create(this);
            if (created == null)
            {
                return;
            }
            created.IsSelected = true;
            AddChild(created);
            MyTagCreator.ReportToObserver(created);
        }
        
        /// <summary>
        /// Static, so one observer is shared by all tag instances.
        /// </summary>
        public static ITagSelectionObserver Observer { get; set; }
        
        public TagViewModel Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                // Level is computed from Parent, so its change is raised here. Unselectable is
                // raised too, so bindings read it again.
                _parent = value;
                OnPropertyChanged("Parent");
                OnPropertyChanged("Level");
                OnPropertyChanged("Unselectable");
            }
        }

        /// <summary>
        /// Counts ancestors by following Parent links: a root is 0, its child 1 and a grandchild 2.
        /// </summary>
        public int Level
        {
            get
            {
                int rVal = 0;
                TagViewModel t = Parent;
                while (t != null)
                {
                    rVal++;
                    t = t.Parent;
                }
                return rVal;
            }
        }

        public ShareType ShareType
        {
            get
            {
                return _shareType;
            }
            set
            {
                _shareType = value;
                OnPropertyChanged("ShareType");
            }
        }

        public long Id { get; set; }
    }
}
