/*
 * Holds the state of one tree row (title, count, option text, image, expansion, checkbox and child
 * nodes) and reports changes to WPF bindings through INotifyPropertyChanged. Each notifying setter
 * compares the new value with its field, stores it, and then passes its own property name as a
 * string to NotifyPropertyChanged. That name must match the property exactly, or bindings to it
 * will not refresh. Subclasses use the same public method to announce their own properties.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace AboutWpf
{
    /// <summary>
    /// ツリーノードクラス
    /// </summary>
    public class NTNode : INotifyPropertyChanged
    {
        #region プロパティ

        /// <summary>
        /// Setters in this class notify only when the value differs, so repeated assignment of the
        /// same value is silent.
        /// </summary>
        private ObservableCollection<NTNode> m_nodes = null;
        /// <summary>
        /// Nodes ObservableCollectionのアクセス用
        /// </summary>
        public ObservableCollection<NTNode> Nodes
        {
            get { return this.m_nodes; }
            set
            {
                // This is a reference comparison, so a different collection with the same items
                // still notifies. Adding to or removing from the current collection raises nothing
                // here; the collection's own change events cover that.
                if (value != this.m_nodes)
                {
                    this.m_nodes = value;
                    this.NotifyPropertyChanged("Nodes");
                }
            }
        }

        /// <summary>
        /// The only constructor assigns every field, so these initial values are always replaced.
        /// For example, Keyword holds whatever title was passed, including null.
        /// </summary>
        private string m_keyword = "";
        /// <summary>
        /// Keyword string変数のアクセス用
        /// </summary>
        public string Keyword
        {
            get { return this.m_keyword; }
            set
            {
                // For strings, != compares contents, so assigning an equal string from another
                // source stays silent.
                if (value != this.m_keyword)
                {
                    this.m_keyword = value;
                    this.NotifyPropertyChanged("Keyword");
                }
            }
        }

        private long m_count = 0;
        /// <summary>
        /// Count long変数のアクセス用
        /// </summary>
        public long Count
        {
            get { return this.m_count; }
            set
            {
                if (value != this.m_count)
                {
                    this.m_count = value;
                    this.NotifyPropertyChanged("Count");
                }
            }
        }

        private string m_option = string.Empty;
        /// <summary>
        /// Option string変数のアクセス用
        /// </summary>
        public string Option
        {
            get { return this.m_option; }
            set
            {
                if (value != this.m_option)
                {
                    this.m_option = value;
                    this.NotifyPropertyChanged("Option");
                }
            }
        }

        private BitmapImage m_image = null;
        /// <summary>
        /// 項目の画像のアクセス用
        /// </summary>
        public BitmapImage ItemImage
        {
            get { return this.m_image; }
            set
            {
                // Images compare by reference, so a new BitmapImage of the same picture still
                // raises a notice.
                if (value != this.m_image)
                {
                    this.m_image = value;
                    this.NotifyPropertyChanged("ItemImage");
                }
            }
        }

        private bool m_isExpanded = false;
        public bool IsExpanded
        {
            get { return this.m_isExpanded; }
            set
            {
                if (value != this.m_isExpanded)
                {
                    this.m_isExpanded = value;
                    this.NotifyPropertyChanged("IsExpanded");
                }
            }
        }

        private object m_tag = null;
        /// <summary>
        /// Tagのアクセス用
        /// </summary>
        public object Tag
        {
            // Tag and IsLoaded raise no change notice, so bindings to them will not update after
            // construction.
            get { return this.m_tag; }
            set { this.m_tag = value; }
        }

        public bool IsLoaded { get; set; }

        /// <summary>
        /// Collapsed is the starting value only in the field; the constructor always overwrites it
        /// with checkVisibility.
        /// </summary>
        private Visibility m_checkBoxVisibility = Visibility.Collapsed;
        public Visibility CheckBoxVisibility
        {
            get { return this.m_checkBoxVisibility; }
            set
            {
                if (value != this.m_checkBoxVisibility)
                {
                    this.m_checkBoxVisibility = value;
                    this.NotifyPropertyChanged("CheckBoxVisibility");
                }
            }
        }

        private bool m_checkBoxIsChecked = false;
        public bool CheckBoxIsChecked
        {
            get { return this.m_checkBoxIsChecked; }
            set
            {
                if (value != this.m_checkBoxIsChecked)
                {
                    this.m_checkBoxIsChecked = value;
                    this.NotifyPropertyChanged("CheckBoxIsChecked");
                }
            }
        }
        #endregion

        #region コンストラクタ

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged events fire while the node is
        /// being built.
        /// </summary>
        public NTNode(string title, long count, string option, bool expand, BitmapImage source, object tag, ObservableCollection<NTNode> nodes
            , bool isChecked, Visibility checkVisibility, bool isLoaded)
        {
            this.m_keyword = title;
            this.m_count = count;
            this.m_option = option;
            this.m_tag = tag;
            // The caller's collection is stored as the same object, so later changes the caller
            // makes to it show up under this node.
            this.m_nodes = nodes;        // これは直接設定
            this.m_image = source;
            this.m_isExpanded = expand;
            this.m_checkBoxIsChecked = isChecked;
            this.m_checkBoxVisibility = checkVisibility;
            this.IsLoaded = isLoaded;
        }
        #endregion

        #region プロパティ変更の通知に関する実装
        /// <summary>
        /// The event is null while nothing is subscribed, which is why the notifier checks it
        /// before raising it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copying the handler to a local first would guard against a subscriber detaching between
        /// the null check and the call.
        /// </summary>
        public void NotifyPropertyChanged(string info)
        {
            // Without subscribers the call does nothing, so setters can notify freely before any
            // binding exists.
            if (PropertyChanged != null)
            {
                // The name passed in is not checked against real properties; a misspelled name
                // raises an event that no binding matches.
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion
    }
}
