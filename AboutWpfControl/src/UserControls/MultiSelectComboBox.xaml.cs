/*
 * Provides a drop-down of check boxes built from a string-keyed ItemsSource dictionary. It keeps
 * the checked keys in the SelectedItems dictionary and a comma-joined summary in Text. Setting
 * ItemsSource rebuilds the CheckBoxNode list and reapplies SelectedItems, and setting
 * SelectedItems re-ticks the nodes. A check-box click copies node state into SelectedItems,
 * refreshes Text and raises ItemSelectionChanged. DefaultText fills Text whenever nothing is
 * selected, and each toggle sizes the popup from the last measured drop-down width and the main
 * window's width.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// MultiSelectComboBox.xaml の相互作用ロジック
    /// </summary>
    public partial class MultiSelectComboBox : UserControl
    {
        /// <summary>
        /// Raised only from CheckBox_Click, not when ItemsSource or SelectedItems are assigned in
        /// code.
        /// </summary>
        public event EventHandler ItemSelectionChanged;
        private void OnItemSelectionChanged()
        {
            if (ItemSelectionChanged != null)
                ItemSelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Created once in the constructor and reused, because DisplayInControl clears and refills
        /// this list rather than replacing it.
        /// </summary>
        private ObservableCollection<CheckBoxNode> _nodeList;
        /// <summary>
        /// Holds the drop-down element last seen by DropDown_SizeChanged, and stays null until the
        /// drop-down has been laid out at least once.
        /// </summary>
        private FrameworkElement GridPopup;
        public MultiSelectComboBox()
        {
            InitializeComponent();

            this._nodeList = new ObservableCollection<CheckBoxNode>();
            // _nodeList must exist before this assignment, because the change from the null
            // default runs OnSelectedItemsChanged, and SetText iterates _nodeList without a null
            // check. The empty dictionary also lets clicks record selections without the caller
            // supplying one.
            this.SelectedItems = new Dictionary<string, object>();
        }

        /// <summary>
        /// The three popup widths default to NaN (auto). DropDown_SizeChanged writes
        /// ActualWidthPopup, and ToggleButton_Click derives WidthPopup and MaxWidthPopup from it.
        /// </summary>
        public double MaxWidthPopup
        {
            set { SetValue(MaxWidthPopupProperty, value); }
            get { return (double)GetValue(MaxWidthPopupProperty); }
        }
        public double WidthPopup
        {
            set { SetValue(WidthPopupProperty, value); }
            get { return (double)GetValue(WidthPopupProperty); }
        }
        public double ActualWidthPopup
        {
            set { SetValue(ActualWidthPopupProperty, value); }
            get { return (double)GetValue(ActualWidthPopupProperty); }
        }

        /// <summary>
        /// The callback fires only when a different dictionary is assigned. Adding to or removing
        /// from the current dictionary does not rebuild the nodes or refresh Text.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(Dictionary<string, object>),
            typeof(MultiSelectComboBox),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnItemsSourceChanged)));

        public static readonly DependencyProperty SelectedItemsProperty =
            DependencyProperty.Register("SelectedItems", typeof(Dictionary<string, object>),
            typeof(MultiSelectComboBox),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSelectedItemsChanged)));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string),
            typeof(MultiSelectComboBox), new UIPropertyMetadata(string.Empty));

        public static readonly DependencyProperty DefaultTextProperty =
            DependencyProperty.Register("DefaultText", typeof(string),
            typeof(MultiSelectComboBox), new UIPropertyMetadata(string.Empty));

        /// <summary>
        /// Each node copies this menu when it is built, so a later change reaches only nodes
        /// created by a subsequent ItemsSource change.
        /// </summary>
        public static readonly DependencyProperty CheckMenuProperty =
            DependencyProperty.Register("CheckMenu", typeof(ContextMenu), typeof(MultiSelectComboBox));

        public static readonly DependencyProperty MaxWidthPopupProperty =
            DependencyProperty.Register("MaxWidthPopup", typeof(double), typeof(MultiSelectComboBox),
            new UIPropertyMetadata(double.NaN));
        public static readonly DependencyProperty WidthPopupProperty =
            DependencyProperty.Register("WidthPopup", typeof(double), typeof(MultiSelectComboBox),
            new UIPropertyMetadata(double.NaN));
        public static readonly DependencyProperty ActualWidthPopupProperty =
            DependencyProperty.Register("ActualWidthPopup", typeof(double), typeof(MultiSelectComboBox),
            new UIPropertyMetadata(double.NaN));


        public ContextMenu CheckMenu
        {
            set { SetValue(CheckMenuProperty, value); }
            get { return (ContextMenu)GetValue(CheckMenuProperty); }
        }
        public Dictionary<string, object> ItemsSource
        {
            set { SetValue(ItemsSourceProperty, value); }
            get { return (Dictionary<string, object>)GetValue(ItemsSourceProperty); }
        }
        public Dictionary<string, object> SelectedItems
        {
            set { SetValue(SelectedItemsProperty, value); }
            get { return (Dictionary<string, object>)GetValue(SelectedItemsProperty); }
        }
        public string Text
        {
            set { SetValue(TextProperty, value); }
            get { return (string)GetValue(TextProperty); }
        }
        public string DefaultText
        {
            set { SetValue(DefaultTextProperty, value); }
            get { return (string)GetValue(DefaultTextProperty); }
        }

        /// <summary>
        /// After rebuilding the nodes, SelectedItems is reapplied to them and Text is refreshed.
        /// ItemsSource is expected to be a non-null dictionary.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiSelectComboBox control = (MultiSelectComboBox)d;
            control.DisplayInControl();
            control.SelectNodes();
            control.SetText();
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiSelectComboBox control = (MultiSelectComboBox)d;
            control.SelectNodes();
            control.SetText();
        }

        /// <summary>
        /// Here the nodes are the source of truth: their IsSelected flags are copied into
        /// SelectedItems before Text is rebuilt from them.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            SetSelectedItems();
            SetText();

            OnItemSelectionChanged();
        }

        private void SelectNodes()
        {
            if (this._nodeList == null) return;
            foreach (CheckBoxNode node in this._nodeList)
            {
                bool selected = false;
                if (SelectedItems != null)
                {
                    // Keys compare with ordinal ==, so a selected key that matches no node is
                    // ignored, and a key differing only in case leaves its node unchecked.
                    selected = SelectedItems.Any(s => s.Key == node.Title);
                }
                node.IsSelected = selected;
            }
        }

        private void SetSelectedItems()
        {
            // With no SelectedItems dictionary, a click records nothing, and SetText then clears
            // Text to DefaultText.
            if (this.SelectedItems == null) return;            
            // The same dictionary is cleared and refilled rather than replaced. As a result,
            // OnSelectedItemsChanged does not run, and anyone holding the dictionary sees the new
            // contents.
            SelectedItems.Clear();
            foreach (CheckBoxNode node in this._nodeList)
            {
                // Node titles are ItemsSource keys, so this lookup finds each value as long as
                // ItemsSource has not been changed in place since the nodes were built.
                if (node.IsSelected && ItemsSource.Count > 0)
                {
                    SelectedItems.Add(node.Title, ItemsSource[node.Title]);
                }
            }
        }

        private void DisplayInControl()
        {
            // Every node starts unchecked, and SelectNodes, which OnItemsSourceChanged calls next,
            // ticks the selected ones.
            this._nodeList.Clear();
            foreach (KeyValuePair<string, object> item in ItemsSource)
            {
                CheckBoxNode node = new CheckBoxNode(item.Key, CheckMenu);
                this._nodeList.Add(node);
            }

            this.MultiSelectCombo.ItemsSource = this._nodeList;
        }

        private void SetText()
        {
            // With SelectedItems null, Text is cleared even when some nodes are checked.
            if (this.SelectedItems == null)
            { this.Text = string.Empty; }
            else
            {
                // Titles follow node order, not click order. For example, with nodes A, B and C
                // and both C and A checked, the builder holds "A,C," and the trim gives "A,C".
                StringBuilder builder = new StringBuilder();
                foreach (CheckBoxNode node in this._nodeList)
                {
                    if (node.IsSelected)
                    {
                        builder.Append(node.Title);
                        builder.Append(',');
                    }
                }
                this.Text = builder.ToString().TrimEnd(',');
            }

            // Text is left empty only when nothing is checked and DefaultText is empty as well.
            if (string.IsNullOrEmpty(Text))
                Text = DefaultText;
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Sizing uses the application's main window, not necessarily the window that hosts
            // this control.
            if (Application.Current == null) return;
            if (Application.Current.MainWindow == null) return;

            Window mainWindow = Application.Current.MainWindow;
            var windowWidth = mainWindow.ActualWidth;
            var senderElement = sender as FrameworkElement;
            if (senderElement == null) return;

            if (GridPopup != null)
            {
                // Resetting to NaN lets the drop-down size to its content again, so its next
                // measured width does not simply repeat the last fixed width.
                GridPopup.Width = double.NaN;
                GridPopup.UpdateLayout();
            }

            var popupLoc = mainWindow.PointToScreen(new Point(0, 0));
            var senderElementLoc = senderElement.PointToScreen(new Point(0, 0));
            // The control's horizontal distance from the main window's left edge, plus a 100-unit
            // margin, is subtracted from the window width. For example, a window 800 wide with the
            // control 250 in gives maxWidth 800 - 350 = 450.
            var spaceOnRight = Math.Abs(popupLoc.X - senderElementLoc.X) + 100;
            var maxWidth = windowWidth - spaceOnRight;
            // An unmeasured (NaN) drop-down or one wider than maxWidth is capped at maxWidth.
            // Otherwise the measured width is kept, so 300 stays 300 when maxWidth is 450.
            if (double.IsNaN(ActualWidthPopup) || ActualWidthPopup > maxWidth)
            {
                WidthPopup = maxWidth;
                MaxWidthPopup = maxWidth;
            }
            else
            {
                WidthPopup = ActualWidthPopup;
                MaxWidthPopup = ActualWidthPopup;
            }
        }

        private void DropDown_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var dropDown = sender as FrameworkElement;
            if (dropDown == null) return;
            ActualWidthPopup = dropDown.ActualWidth;
            GridPopup = dropDown;
        }

    }

    /// <summary>
    /// One row of the drop-down, holding the key shown, its checked flag and the context menu
    /// passed in by the owner. Every setter raises PropertyChanged even when the value is
    /// unchanged, so bound views refresh on each assignment, including the resets done by
    /// SelectNodes.
    /// </summary>
    public class CheckBoxNode : INotifyPropertyChanged
    {
        private string _title;
        private bool _isSelected;
        private ContextMenu _checkMenu;

        public CheckBoxNode(string title, ContextMenu menu)
        {
            this.Title = title;
            this.CheckMenu = menu;
        }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                NotifyPropertyChanged("Title");
            }
        }

        public bool IsSelected
        {
            get { return this._isSelected; }
            set
            {
                this._isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public ContextMenu CheckMenu
        {
            get { return _checkMenu; }
            set
            {
                _checkMenu = value;
                NotifyPropertyChanged("CheckMenu");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
