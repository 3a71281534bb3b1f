// -------------------------------------------------------------------------
//
//                  マルチセレクトコンボボックスコントロール
//
// -------------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// MultiSelectComboBoxMui.xaml の相互作用ロジック
    /// </summary>
    public partial class MultiSelectComboBoxMui : UserControl
    {

        #region 外部公開関数

        /// <summary>
        /// Raised after a user clicks a check box, once SelectedItems and Text have been rebuilt.
        /// Assigning ItemsSource or SelectedItems does not raise it.
        /// </summary>
        public event EventHandler ItemSelectionChanged;

        private void OnItemSelectionChanged()
        {
            if (ItemSelectionChanged != null)
            {
                ItemSelectionChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region DependencyProperty

        // ItemsSource
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty
                                                                        .Register("ItemsSource",
                                                                                    typeof(Dictionary<string,object>),
                                                                                    typeof(MultiSelectComboBoxMui),
                                                                                    new FrameworkPropertyMetadata(
                                                                                    null,
                                                                                    new PropertyChangedCallback(OnItemsSourceChanged)));

        // SelectedItems
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty
                                                                        .Register("SelectedItems",
                                                                                      typeof(Dictionary<string, object>),
                                                                                      typeof(MultiSelectComboBoxMui),
                                                                                      new FrameworkPropertyMetadata(
                                                                                      null,
                                                                                      new PropertyChangedCallback(OnSelectedItemsChanged)));

        // Text
        public static readonly DependencyProperty TextProperty = DependencyProperty
                                                                        .Register("Text",
                                                                                      typeof(string),
                                                                                      typeof(MultiSelectComboBoxMui),
                                                                                      new UIPropertyMetadata(string.Empty));

        // DefaultText
        public static readonly DependencyProperty DefaultTextProperty = DependencyProperty
                                                                        .Register("DefaultText",
                                                                                      typeof(string),
                                                                                      typeof(MultiSelectComboBoxMui),
                                                                                      new UIPropertyMetadata(string.Empty));

        // CheckMenu
        public static readonly DependencyProperty CheckMenuProperty = DependencyProperty
                                                                        .Register("CheckMenu",
                                                                                      typeof(ContextMenu),
                                                                                      typeof(MultiSelectComboBoxMui));

        // MaxWidthPopup
        public static readonly DependencyProperty MaxWidthPopupProperty = DependencyProperty
                                                                        .Register("MaxWidthPopup",
                                                                                      typeof(double),
                                                                                      typeof(MultiSelectComboBoxMui),
                                                                                      new UIPropertyMetadata(double.NaN));

        // WidthPopup
        public static readonly DependencyProperty WidthPopupProperty = DependencyProperty
                                                                        .Register("WidthPopup",
                                                                                      typeof(double),
                                                                                      typeof(MultiSelectComboBoxMui),
                                                                                      new UIPropertyMetadata(double.NaN));

        /// <summary>
        /// Holds the dropdown's last measured width, taken from DropDown_SizeChanged. It stays NaN
        /// until the dropdown has been laid out, and ToggleButton_Click treats NaN as not measured
        /// yet.
        /// </summary>
        public static readonly DependencyProperty ActualWidthPopupProperty = DependencyProperty
                                                                        .Register("ActualWidthPopup",
                                                                                      typeof(double),
                                                                                      typeof(MultiSelectComboBoxMui),
                                                                                      new UIPropertyMetadata(double.NaN));

        #endregion

        #region プロパティ

        /// <summary>
        /// ポップアップの最大幅
        /// </summary>
        public double MaxWidthPopup
        {
            get { return (double)this.GetValue(MaxWidthPopupProperty); }
            set { this.SetValue(MaxWidthPopupProperty, value); }
        }

        /// <summary>
        /// ポップアップの幅
        /// </summary>
        public double WidthPopup
        {
            get { return (double)this.GetValue(WidthPopupProperty); }
            set { this.SetValue(WidthPopupProperty, value); }
        }

        /// <summary>
        /// 実際のポップアップの幅
        /// </summary>
        public double ActualWidthPopup
        {
            get { return (double)this.GetValue(ActualWidthPopupProperty); }
            set { this.SetValue(ActualWidthPopupProperty, value); }
        }

        /// <summary>
        /// コンテキストメニュー
        /// </summary>
        public ContextMenu CheckMenu
        {
            // Handed to each CheckBoxNode when the nodes are built. A menu assigned later reaches
            // the nodes only after ItemsSource is reassigned.
            get { return (ContextMenu)this.GetValue(CheckMenuProperty); }
            set { this.SetValue(CheckMenuProperty, value); }
        }

        /// <summary>
        /// ドロップダウン表示するコレクション
        /// </summary>
        public Dictionary<string, object> ItemsSource
        {
            // The keys become the check box titles and also serve as lookup keys into this
            // dictionary. The values are copied into SelectedItems as they are.
            get { return (Dictionary<string, object>)this.GetValue(ItemsSourceProperty); }
            set { this.SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// 選択されているアイテム
        /// </summary>
        public Dictionary<string, object> SelectedItems
        {
            // Keyed the same way as ItemsSource. Clicks edit this same dictionary in place instead
            // of assigning a new one, so OnSelectedItemsChanged does not fire for them. Assigning
            // a new dictionary re-checks every node whose title is one of its keys.
            get { return (Dictionary<string, object>)this.GetValue(SelectedItemsProperty); }
            set { this.SetValue(SelectedItemsProperty, value); }
        }

        /// <summary>
        /// コンボボックスの Text に表示する文字列
        /// </summary>
        public string Text
        {
            get { return (string)this.GetValue(TextProperty); }
            set { this.SetValue(TextProperty, value); }
        }

        /// <summary>
        /// デフォルトのテキスト
        /// </summary>
        public string DefaultText
        {
            // Shown in Text whenever no node is selected.
            get { return (string)this.GetValue(DefaultTextProperty); }
            set { this.SetValue(DefaultTextProperty, value); }
        }

        #endregion
        #region プロパティ変更関係

        // ItemsSource が変わったら呼ばれる
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // After rebuilding the nodes, SelectedItems is reapplied to them and Text is refreshed.
            MultiSelectComboBoxMui combobox = (MultiSelectComboBoxMui)d;
            combobox.DisplayInControl();
            combobox.SelectNodes();
            combobox.SetText();
        }

        // SelectedItemsが変わったら呼ばれる
        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The order matters: nodes are checked first because SetText reads their IsSelected
            // flags.
            MultiSelectComboBoxMui combobox = (MultiSelectComboBoxMui)d;
            combobox.SelectNodes();
            combobox.SetText();
        }

        #endregion

        #region イベント

        /// <summary>
        /// CheckBoxのチェックが変わったら呼ばれる
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItems and Text are both rebuilt from the nodes' IsSelected flags before
            // listeners are notified.
            SetSelectedItems();
            SetText();
            OnItemSelectionChanged();
        }

        #endregion
        
        #region プライベート変数

        /// <summary>
        /// ノードリスト
        /// </summary>
        private ObservableCollection<CheckBoxNode> _nodeList;

        #endregion UserControlの変数

        #region コンストラクタ

        public MultiSelectComboBoxMui()
        {
            InitializeComponent();

            // Created before SelectedItems is assigned, because that assignment runs
            // OnSelectedItemsChanged, and its SetText walks this list.
            _nodeList = new ObservableCollection<CheckBoxNode>();
            // The registered default is null, so each instance gets its own dictionary here. There
            // are no nodes yet, so Text becomes DefaultText.
            SelectedItems = new Dictionary<string, object>();
        }

        #endregion

        #region プライベートメソッド

        /// <summary>
        /// SelectNodes
        /// </summary>
        private void SelectNodes()
        {
            if (_nodeList == null)
            {
                return;
            }

            foreach (CheckBoxNode node in _nodeList)
            {
                bool isSelected = false;
                
                if (SelectedItems != null)   	// プロパティで受け取ったイテレーションの中にCheckBoxNodeが含まれているか
                {
                    // A node matches when a key equals its title, and the values in SelectedItems
                    // are ignored. Keys with no matching node stay in the dictionary but check
                    // nothing.
                    isSelected = SelectedItems.Any(s => s.Key == node.Title);
                }
                // Every node is written, so nodes missing from SelectedItems are unchecked. A null
                // SelectedItems unchecks all nodes.
                node.IsSelected = isSelected;   // 含まれていれば、IsSelectedをTrueにする。
            }
        }

        /// <summary>
        /// SelectedItems
        /// </summary>
        private void SetSelectedItems()
        {
            if (SelectedItems == null)
            {
                return;
            }

            // The dictionary is cleared and refilled in place. For example, nodes A, B and C with
            // A and C checked leave keys A and C, each paired with its ItemsSource value.
            SelectedItems.Clear();

            foreach (CheckBoxNode node in _nodeList)
            {
                // ItemsSource is indexed by node title, which finds an entry because each node was
                // created from an ItemsSource key.
                if (node.IsSelected && ItemsSource.Count > 0)
                {
                    // 選択したノードを追加
                    SelectedItems.Add(node.Title, ItemsSource[node.Title]);
                }
            }
        }

        /// <summary>
        /// DisplayInControl
        /// </summary>
        private void DisplayInControl()
        {
            // The old nodes are thrown away along with their check states. OnItemsSourceChanged
            // then reapplies those states from SelectedItems.
            _nodeList.Clear();

            // ItemsSourceの値で チェックボックス

            if (ItemsSource != null)
            {
                foreach (KeyValuePair<string,object> item in ItemsSource)
                {
                    // Creates one node per key, in the dictionary's enumeration order. That is
                    // also the order of the names in Text.
                    CheckBoxNode node = new CheckBoxNode(item.Key, this.CheckMenu);
                    _nodeList.Add(node);
                }
            }

            // The drop-down is given this same collection instance every time.
            MultiSelectCombo.ItemsSource = _nodeList;

        }

        /// <summary>
        /// The last dropdown element reported by DropDown_SizeChanged. It is null until the
        /// dropdown has been sized once.
        /// </summary>
        private FrameworkElement GridPopup;

        /// <summary>
        /// SetText
        /// </summary>
        private void SetText()
        {
            if (SelectedItems == null)
            {
                Text = string.Empty;
            }
            else
            {
                StringBuilder displayText = new StringBuilder();

                // Names follow node order, not click order. With A and C checked this builds "A,
                // C, ", and the trim below turns it into "A, C".
                foreach (CheckBoxNode node in _nodeList)
                {
                    if (node.IsSelected)
                    {
                        displayText.Append(node.Title);
                        displayText.Append(", ");
                    }
                }

                // 最後のコンマを消す
                Text = displayText.ToString().TrimEnd(new char[] { ',', ' ' });
            }

            // When nothing is selected, or SelectedItems is null, Text falls back to DefaultText.
            if (string.IsNullOrEmpty(Text))
                Text = DefaultText;
        }

        #endregion

        #region ハンドラ

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            // Without a main window there is no width to fit against, so the popup keeps its
            // previous size.
            if (Application.Current == null || Application.Current.MainWindow == null)
                return;

            var mainWindow = Application.Current.MainWindow;
            var widthSrc = mainWindow.ActualWidth;

            var element = sender as FrameworkElement;
            if (element == null)
                return;

            if (GridPopup != null)
            {
                // Setting Width to NaN returns the dropdown to automatic sizing before the new
                // limit is worked out.
                GridPopup.Width = double.NaN;
                GridPopup.UpdateLayout();
            }

            // x is the button's horizontal distance from the window's left edge in screen
            // coordinates, plus a margin of 100, and width is what remains of the window. For
            // example, a window 1200 wide with the button 300 in gives x = 400 and width = 800.
            var x = Math.Abs(mainWindow.PointToScreen(new Point()).X - element.PointToScreen(new Point()).X) + 100;
            var width = widthSrc - x;

            // If the measured width is NaN or wider than the room left, both values are capped at
            // width, for example 800. Otherwise both take the measured content width, for example
            // 500.
            if (double.IsNaN(ActualWidthPopup) || ActualWidthPopup > width)
            {
                WidthPopup = width;
                MaxWidthPopup = width;
            }
            else
            {
                WidthPopup = ActualWidthPopup;
                MaxWidthPopup = ActualWidthPopup;
            }
        }

        private void DropDown_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            var element = sender as FrameworkElement;
            if (element == null)
                return;

            // Feeds ToggleButton_Click on the next open. Keeping the element lets that handler
            // reset its width.
            ActualWidthPopup = element.ActualWidth;
            GridPopup = element;
        }

        #endregion
    }
}
