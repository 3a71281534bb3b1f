/*
 * Code-behind for a drop-down that shows a filterable list of check boxes built from the keys of a
 * string-keyed dictionary. Setting ItemsSource rebuilds the nodes in the VMFilteredCombo held as
 * the DataContext of gridBase. Setting SelectedItems through the property system checks the nodes
 * whose titles match its keys. A check-box click refreshes the summary text. Reading SelectedItems
 * maps the checked titles back to their values in ItemsSource. When the toggle button is checked,
 * its screen X is stored and Resize sizes the popup against the main window, using the width last
 * reported by DropDown_SizeChanged. When the popup opens, native focus moves to the filter text
 * box.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;

namespace AboutWpfControl.UserControls {
    public partial class FilteredMultiSelectComboBox {
		/// <summary>
		/// The change callback passes the new dictionary to the view model, which replaces all
		/// nodes; a null value leaves the current nodes in place.
		/// </summary>
		public static readonly DependencyProperty ItemsSourceProperty =
			DependencyProperty.Register(
				nameof(ItemsSource),
				typeof(Dictionary<string, object>),
				typeof(FilteredMultiSelectComboBox),
				new FrameworkPropertyMetadata(
					null,
					new PropertyChangedCallback(OnItemsSourceChanged)
				)
			);

		/// <summary>
		/// Its change callback checks nodes by key and refreshes the text, but the CLR getter below
		/// computes its result from the nodes rather than reading this stored value.
		/// </summary>
		public static readonly DependencyProperty SelectedItemsProperty =
			DependencyProperty.Register(
				nameof(SelectedItems),
				typeof(Dictionary<string, object>),
				typeof(FilteredMultiSelectComboBox),
				new FrameworkPropertyMetadata(
					null,
					new PropertyChangedCallback(OnSelectedItemsChanged)
				)
			);

		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register(
				nameof(Text),
				typeof(string),
				typeof(FilteredMultiSelectComboBox),
				new UIPropertyMetadata(string.Empty)
			);

		public static readonly DependencyProperty DefaultTextProperty =
			DependencyProperty.Register(
				nameof(DefaultText),
				typeof(string),
				typeof(FilteredMultiSelectComboBox),
				new UIPropertyMetadata(string.Empty)
			);

        /// <summary>
        /// Screen X of the toggle button when it was last checked; Resize measures the popup's room
        /// from here to the main window's left edge.
        /// </summary>
        private double TogglePointToScreenXPrevios = 0;
        /// <summary>
        /// Element last reported by DropDown_SizeChanged; it stays null until the first size
        /// change, and until then Resize skips resetting widths.
        /// </summary>
        private FrameworkElement GridPopup = null;

        public static readonly DependencyProperty CheckMenuProperty =
            DependencyProperty.Register(nameof(CheckMenu), typeof(ContextMenu), typeof(FilteredMultiSelectComboBox));

        public FilteredMultiSelectComboBox() {
            InitializeComponent();
            // Each control gets its own view model, and ViewModel reads it back from here. If the
            // DataContext is replaced by another type, ViewModel becomes null and the callbacks
            // return early.
            gridBase.DataContext = new VMFilteredCombo();
        }

        /// <summary>
        /// Win32 call that gives keyboard focus to a native window handle.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        /// <summary>
        /// Follows a fixed path: popup Border, then Grid, then the first child Grid, then that
        /// grid's second child. It returns the handle of the window hosting that element, which is
        /// the popup's own window, so the path has to match the XAML layout.
        /// </summary>
        private IntPtr GetHwnd(Popup popup) {
            var border = popup.Child as Border;
            var g = border.Child as Grid;
            var filterTextBox = (g.Children[0] as Grid).Children[1];

            var source = (HwndSource)PresentationSource.FromVisual(filterTextBox);

            return source.Handle;
        }

        /// <summary>
        /// Native focus is set on the popup window so that typing goes to the filter box as soon as
        /// the list opens.
        /// </summary>
        private void Popup_Opened(object sender, EventArgs e) {
            var p = sender as Popup;

            var hwnd = GetHwnd(p);
            SetFocus(hwnd);
        }

        public event EventHandler ItemSelectionChanged;

        private void OnItemSelectionChanged() {
            if (ItemSelectionChanged != null)
                ItemSelectionChanged(this, EventArgs.Empty);
        }

        public ContextMenu CheckMenu {
            get => (ContextMenu)GetValue(CheckMenuProperty);
            set => SetValue(CheckMenuProperty, value);
        }


        public Dictionary<string, object> ItemsSource {
            get => (Dictionary<string, object>)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string Text {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string DefaultText {
            get => (string)GetValue(DefaultTextProperty);
            set => SetValue(DefaultTextProperty, value);
        }


        /// <summary>
        /// Example: with ItemsSource {"a":1,"b":2} and node "b" checked, the getter returns
        /// {"b":2}. With nothing checked it returns an empty dictionary, and with no ItemsSource it
        /// returns null.
        /// </summary>
        public Dictionary<string, object> SelectedItems {
            get {
                if (ItemsSource == null) {
                    return null;
                }

                var query = ViewModel.Items.Where(w => w.IsSelected);
                if (query.Count() <= 0) {
                    return new Dictionary<string, object>();
                }

                // Checked titles that are not keys of the current ItemsSource are dropped, so the
                // value lookup cannot miss.
                return query.Where((w) => ItemsSource.ContainsKey(w.Title))
                    .ToDictionary(key => key.Title, val => ItemsSource[val.Title]);
            }
            // The setter only changes the check states; it neither stores the dependency property
            // nor updates Text.
            set {
                if (ViewModel == null || ViewModel.Items == null) {
                    return;
                }

                foreach (var item in ViewModel.Items) {
                    if (value != null && value.Any((a) => a.Key == item.Title))
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        public VMFilteredCombo ViewModel => gridBase.DataContext as VMFilteredCombo;

        /// <summary>表示されているノードのチェックを ON にする</summary>
        public void CheckAllFilteredNodes() {
            if (this.ViewModel == null || this.ViewModel.ViewSource == null) {
                return;
            }

            foreach (CheckBoxNode item in this.ViewModel.ViewSource.View) {
                item.IsSelected = true;
            }
        }

        /// <summary>表示されているノードのチェックを OFF にする</summary>
        public void UncheckAllFilteredNodes() {
            if (this.ViewModel == null || this.ViewModel.ViewSource == null) {
                return;
            }

            foreach (CheckBoxNode item in this.ViewModel.ViewSource.View) {
                item.IsSelected = false;
            }
        }

        /// <summary>表示されているノードのチェックを 反転する</summary>
        public void ReverseAllFilteredNodes() {
            if (this.ViewModel == null || this.ViewModel.ViewSource == null) {
                return;
            }

            foreach (CheckBoxNode item in this.ViewModel.ViewSource.View) {
                item.IsSelected = !item.IsSelected;
            }
        }

        /// <summary>
        /// Nodes are built with the CheckMenu value at this moment, so a CheckMenu set later does
        /// not reach existing nodes.
        /// </summary>
        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            FilteredMultiSelectComboBox multi = (FilteredMultiSelectComboBox)d;
            var vm = multi.ViewModel;
            if (vm == null) {
                return;
            }

            vm.SetCheckBoxNode(
                e.NewValue as Dictionary<string, object>,
                multi.CheckMenu
            );
        }

        private static void OnSelectedItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            FilteredMultiSelectComboBox multi = (FilteredMultiSelectComboBox)d;
            var vm = multi.ViewModel;
            if (vm == null) {
                return;
            }

            vm.Update(e.NewValue as Dictionary<string, object>);
        }


        /// <summary>
        /// Rebuilds the comma-joined summary after each click, because toggling a node does not
        /// update Text by itself.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            var vm = ViewModel;
            if (vm == null) {
                return;
            }

            vm.UpdateSelectedNodeText();
        }


        /// <summary>
        /// Takes focus and clears any fixed width so the box sizes to its content; marking the
        /// event handled stops further processing of the capture.
        /// </summary>
        private void TextBox_GotMouseCapture(object sender, MouseEventArgs e) {
            var t = (TextBox)sender;

            t.Focus();
            t.Width = double.NaN;

            e.Handled = true;
        }


        /// <summary>
        /// Enter is swallowed so it does not reach the surrounding controls.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key == Key.Return) {
                e.Handled = true;
            }
        }


        private void ToggleButton_Checked(object sender, RoutedEventArgs e) {
            var px = sender as FrameworkElement;
            if (px == null) {
                return;
            }

            this.TogglePointToScreenXPrevios = px.PointToScreen(new Point()).X;
            this.Resize();
        }

        /// <summary>
        /// Example: main window left at screen X 100, toggle at 300, width 1000. The offset is
        /// |100−300|+100 = 300, so extendSize is 700. An unknown, zero or wider-than-700 actual
        /// width gives width 700; otherwise the measured width is kept.
        /// </summary>
        private void Resize() {
            if (Application.Current == null || Application.Current.MainWindow == null) {
                return;
            }

            var mainWindow = Application.Current.MainWindow;
            var mainWindowWidth = mainWindow.ActualWidth;

            var vm = this.ViewModel;
            if (this.GridPopup != null) {
                // Widths are cleared and layout is forced first, so the next measured ActualWidth
                // reflects the content rather than the previous limit.
                this.GridPopup.Width = double.NaN;
                vm.Width = double.NaN;
                vm.MaxWidth = double.NaN;
                UpdateLayout();
                this.GridPopup.UpdateLayout();
            }

            // メインウィンドウ幅からトグルボタン座標を引いた値を求めて、  ToggleButton を適切なサイズに調整する。
            // ToggleButton が開く Popup の横幅は ToggleButton の幅以上にはならないため、余りを調べて Popup に割り当てる
            var toggleOffset = Math.Abs(mainWindow.PointToScreen(new Point()).X - this.TogglePointToScreenXPrevios) + 100;
            var extendSize = mainWindowWidth - toggleOffset;

            if (double.IsNaN(vm.ActualWidth) || vm.ActualWidth == 0 || vm.ActualWidth > extendSize) {
                vm.Width = extendSize;
                vm.MaxWidth = extendSize;
            }
            else {
                // ドロップダウンを閉じた状態の Combo の幅に合わせる
                vm.Width = vm.ActualWidth;
                vm.MaxWidth = vm.ActualWidth;
            }
        }

        /// <summary>
        /// Records the drop-down's width in the view model and keeps the element so Resize can
        /// later clear its width.
        /// </summary>
        private void DropDown_SizeChanged(object sender, SizeChangedEventArgs e) {
            var px = sender as FrameworkElement;
            if (px == null) {
                return;
            }

            this.ViewModel.ActualWidth = px.ActualWidth;
            this.GridPopup = px;
        }
    }
}
