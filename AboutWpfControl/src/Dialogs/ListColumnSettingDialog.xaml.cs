/*
 * Lets the user reorder, show or hide and resize list columns described by NPFieldInfo objects,
 * then accept or cancel. The window wraps each field in a ListItem inside a ViewModel bound to
 * gridBase. The view model keeps a second ViewModel built from the same fields as a snapshot, so
 * Save is enabled only after an edit that leaves at least one column visible. The Up and Down
 * commands move a contiguous block of selected rows by moving one neighbour across it, then call
 * back into the window to scroll a moved row into view. After the dialog closes, GetResult reads
 * the edited values back out in list order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using AboutUtil;
using AboutWpf;

namespace AboutWpfControl.Dialogs
{
	/// <summary>
	/// ListColumnSettingDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class ListColumnSettingDialog : Window
	{
		/// <summary>
		/// Created once in the constructor and set as gridBase's DataContext; GetResult reads from
		/// it.
		/// </summary>
		public ViewModel VM { get; private set; }

        public List<NPFieldInfo> GetResult()
        {
            // Each Field getter writes the row's current header, width and checked state into its
            // NPFieldInfo, so the list comes back in the order shown in the dialog with the edits
            // applied.
            return VM.Items.Select(sel => sel.Field).ToList();
        }

        public ListColumnSettingDialog(List<NPFieldInfo> fields)
		{
			InitializeComponent();

			// Passing true makes the view model take its own unedited snapshot of the fields for
			// change detection; the view model constructor selects the first item, so fields must
			// not be empty.
			VM = new ViewModel(fields, SelectionChanged, true);
			gridBase.DataContext = VM;
			listView.SelectedIndex = 0;
		}

		private void SelectionChanged(ViewModel.ListItem item)
		{
			// Invoked by the Up and Down commands with the row that should stay visible after a
			// move.
			listView?.ScrollIntoView(item);
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
            // Setting DialogResult throws when the window was not shown with ShowDialog; the empty
            // catch swallows that and any other error.
            try { this.DialogResult = false; } catch { }
        }
        private void buttonWindowClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try { this.Close(); } catch { }
        }
        /// <summary>
        /// ウィンドウをドラッグ操作で移動する
        /// </summary>
        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left mouse button is down, hence the empty catch.
            try { this.DragMove(); } catch { }
        }
        private void TextBlock_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
        private void TextBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = sender as TextBlock;
            if (textBlock == null) return;
        }
        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            //TextBoxの入力を終了にしてTextBlockにもどす
            TextBox textBox = sender as TextBox;
            if (textBox == null) return;

            var item = textBox.DataContext as ViewModel.ListItem;
            if (item == null) return;

            // The same step runs from KeyDown and LostFocus, so every way of leaving the box
            // switches the row out of editing.
            item.IsEditable = false;
        }
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            //TextBoxの入力を終了にしてTextBlockにもどす
            if ((e.Key == Key.Return) || (e.Key == Key.F2))
            {
                TextBox textBox = sender as TextBox;
                if (textBox == null) return;

                var item = textBox.DataContext as ViewModel.ListItem;
                if (item == null) return;

                item.IsEditable = false;
            }
        }
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            //TextBoxの入力を終了にしてTextBlockにもどす
            TextBox textBox = sender as TextBox;
            if (textBox == null) return;

            var item = textBox.DataContext as ViewModel.ListItem;
            if (item == null) return;

            item.IsEditable = false;
        }

        /// <summary>
        /// Holds the rows and the commands bound by the dialog; SelectedItem is the single current
        /// row, while SelectedItems are all rows whose IsSelected flag is set, and the commands act
        /// on the latter.
        /// </summary>
        public class ViewModel : AboutWpfLibrary.ViewModelBase
		{
			/// <summary>
			/// Snapshot ViewModel made from the same fields when isBackup is true, used by
			/// IsUpdated; it stays null inside the snapshot itself, which keeps the constructor
			/// from recursing.
			/// </summary>
			private ViewModel m_preViewModel = null;

            /// <summary>
            /// A lazy query over Items in list order, run again on every enumeration, so it
            /// reflects moves and selection changes made since it was obtained; it yields nothing
            /// when Items is null and is never null itself.
            /// </summary>
            public IEnumerable<ListItem> SelectedItems
			{
				get
				{
					IEnumerable<ListItem> items = Items;
					if (items != null)
					{
						foreach (var item in items.Where(w => w.IsSelected)) yield return item;
					}
				}
			}

			private ListItem m_selectedItems = null;

			public ListItem SelectedItem
			{
				get { return m_selectedItems; }
				set
				{
					m_selectedItems = value;
					if (value != null)
					{
						// The ColumnWidth setter writes this value back to every selected row, so
						// selecting a 120-wide row while three rows are selected sets all three to
						// 120.
						ColumnWidth = m_selectedItems.Width.ToString();
					}
					RaisePropertyChanged("SelectedItem");
				}
			}

			private string m_columnWidth = null;

			public string ColumnWidth
			{
				get { return m_columnWidth; }
				set
				{
					m_columnWidth = value;
					if (SelectedItems != null)
					{
						foreach (var item in SelectedItems)
						{
							double width;
							// Text that does not parse still becomes ColumnWidth but leaves widths
							// alone: "80" sets every selected row to 80, while "abc" changes none.
							if (double.TryParse(value, out width)) item.Width = width;
						}
					}
					RaisePropertyChanged("ColumnWidth");
				}
			}

			private ObservableCollection<ListItem> m_items = null;

			public ObservableCollection<ListItem> Items
			{
				get { return m_items; }
				set
				{
					m_items = value;
					RaisePropertyChanged("Items");
				}
			}

			private AboutWpfLibrary.DelegateCommand m_commandUp = null;

			public AboutWpfLibrary.DelegateCommand CommandUp
			{
				get
				{
					if (m_commandUp == null)
					{
						// Built on first access, with IsExecCommandUp passed as the condition for
						// running ExecCommandUp; the other commands follow the same pattern.
						m_commandUp = new AboutWpfLibrary.DelegateCommand(ExecCommandUp, IsExecCommandUp);
					}
					return m_commandUp;
				}
			}

			private AboutWpfLibrary.DelegateCommand m_commandDown = null;

			public AboutWpfLibrary.DelegateCommand CommandDown
			{
				get
				{
					if (m_commandDown == null)
					{
						m_commandDown = new AboutWpfLibrary.DelegateCommand(ExecCommandDown, IsExecCommandDown);
					}
					return m_commandDown;
				}
			}

			private AboutWpfLibrary.DelegateCommand m_commandEnable = null;

			public AboutWpfLibrary.DelegateCommand CommandEnable
			{
				get
				{
					if (m_commandEnable == null)
					{
						m_commandEnable = new AboutWpfLibrary.DelegateCommand(ExecCommandEnable, IsExecCommandEnable);
					}
					return m_commandEnable;
				}
			}

			private AboutWpfLibrary.DelegateCommand m_commandDisable = null;

			public AboutWpfLibrary.DelegateCommand CommandDisable
			{
				get
				{
					if (m_commandDisable == null)
					{
						m_commandDisable = new AboutWpfLibrary.DelegateCommand(ExecCommandDisable, IsExecCommandDisable);
					}
					return m_commandDisable;
				}
			}

			private AboutWpfLibrary.WindowCommand m_commandSave = null;

			public AboutWpfLibrary.WindowCommand CommandSave
			{
				get
				{
					if (m_commandSave == null)
					{
						// CanExecSave gates saving, while Cancel has no condition.
						m_commandSave = new AboutWpfLibrary.WindowCommand(ExecSave, CanExecSave);
					}
					return m_commandSave;
				}
			}
			private AboutWpfLibrary.WindowCommand m_commandCancel = null;

			public AboutWpfLibrary.WindowCommand CommandCancel
			{
				get
				{
					if (m_commandCancel == null)
					{
						m_commandCancel = new AboutWpfLibrary.WindowCommand(ExecCancel);
					}
					return m_commandCancel;
				}
			}

			/// <summary>
			/// Starts as a no-op and is replaced by the constructor's callback.
			/// </summary>
			public System.Action<ListItem> SelectionChanged { get; set; } = new System.Action<ListItem>(x => { });

			private bool ContainsChecked(IEnumerable<ListItem> items)
			{
				if (items == null) return false;
				foreach (var item in items)
				{
					if (item.IsChecked) return true;
				}
				return false;
			}

			/// <summary>
			/// False when nothing is selected; otherwise false as soon as any selected row's
			/// validator result equals invalid. With invalid false this means every row passes, and
			/// with invalid true it means no row passes.
			/// </summary>
			private bool IsSelectedItemsValidate(Func<ListItem, bool> validator, bool invalid = false)
			{
				if (validator == null) return false;
				var selected = SelectedItems;
				if (selected == null || selected.Count() <= 0) return false;

				foreach (var item in selected)
				{
					if (validator(item) == invalid) return false;
				}
				return true;
			}

			/// <summary>
			/// Because SelectedItems follows list order, neighbouring selected rows must differ by
			/// exactly one index: rows at 2,3,4 give true, and rows at 2,4 give false. A single row
			/// counts as sequential, but an empty selection does not.
			/// </summary>
			private bool IsSelectedItemSequential(IEnumerable<ListItem> items)
			{
				if (items == null || items.Count() <= 0) return false;

				var last = items.First();
				var sub = 1;
				foreach (var item in items.Skip(1))
				{
					sub = Math.Abs(Items.IndexOf(last) - Items.IndexOf(item));
					if (sub != 1) return false;
					last = item;
				}
				return true;
			}

			private void ExecCommandUp()
			{
				IEnumerable<ListItem> items = SelectedItems;

				// Moves the row just above the block to just below it, shifting the block up one
				// place: for A,B,C,D with B,C selected, index is 0 and lastInsertIndex 2, removing
				// A gives B,C,D, and inserting at 2 gives B,C,A,D.
				int index = Items.IndexOf(items.First()) - 1;
				int lastInsertIndex = index + items.Count();
				var item = Items[index];
				Items.RemoveAt(index);
				// After the removal the target is at most Items.Count, which Insert takes as the
				// end; this check keeps it from going past that.
				if (lastInsertIndex > Items.Count)
				{
					Items.Insert(Items.Count, item);
				}
				else
				{
					Items.Insert(lastInsertIndex, item);
				}
                // SelectedItems is re-run here, so this is the block's first row at its new
                // position.
                SelectionChanged?.Invoke(items.First());
			}

			private bool IsExecCommandUp()
			{
				if (!IsSelectedItemSequential(SelectedItems)) return false;
				// Up needs a contiguous selection that does not include the first row.
				return IsSelectedItemsValidate(x => Items.IndexOf(x) > 0);
			}

			private void ExecCommandDown()
			{
				IEnumerable<ListItem> items = SelectedItems;

				// Mirror of Up, where the row just below the block is reinserted where the block
				// started: for A,B,C,D with B,C selected, insertIndex is 1 and index 3, and moving
				// D to 1 gives A,D,B,C.
				int insertIndex = Items.IndexOf(items.First());
				int index = Items.IndexOf(items.First()) + items.Count();
				var item = Items[index];
				Items.RemoveAt(index);
				Items.Insert(insertIndex, item);
                SelectionChanged?.Invoke(items.Last());
			}

			private bool IsExecCommandDown()
			{
				if (!IsSelectedItemSequential(SelectedItems)) return false;
				// Down needs a contiguous selection that does not include the last row.
				return IsSelectedItemsValidate(x => Items.IndexOf(x) < Items.Count - 1);
			}

			private void ExecCommandEnable()
			{
				IEnumerable<ListItem> items = SelectedItems;
				foreach (var item in items)
				{
					item.IsChecked = true;
				}
			}

			private bool IsExecCommandEnable()
			{
				// The inner call is true only when there is a selection and every selected row is
				// already checked. Enable is therefore available when some selected row is
				// unchecked, and also when nothing is selected, in which case it changes nothing.
				return !IsSelectedItemsValidate(x => !x.IsChecked, true);
			}

			private void ExecCommandDisable()
			{
				IEnumerable<ListItem> items = SelectedItems;
				foreach (var item in items)
				{
					item.IsChecked = false;
				}
			}
			private bool IsExecCommandDisable()
			{
				// Same pattern as Enable: available unless every selected row is already
				// unchecked.
				return !IsSelectedItemsValidate(x => x.IsChecked, true);
			}

			private void ExecSave(Window window)
			{
				if (window == null) return;
				// A null window does nothing; otherwise the dialog is marked accepted before it
				// closes.
				window.DialogResult = true;
				window.Close();
			}
			
			private bool IsUpdated()
			{
				// Compares position by position with the snapshot, so a reorder counts as a change
				// when it puts a different header at some index, and a move undone again does not.
				// It needs the snapshot, so it works only on a ViewModel built with isBackup true.
				if (m_preViewModel.Items.Count != this.Items.Count) return true;
				for (int i = 0; i < this.Items.Count; i++)
				{
					if (m_preViewModel.Items[i].Header != this.Items[i].Header) return true;
					if (m_preViewModel.Items[i].IsChecked != this.Items[i].IsChecked) return true;
					if (m_preViewModel.Items[i].Width != this.Items[i].Width) return true;
				}
				return false;
			}

			private bool IsValid()
			{
				// Saving needs at least one checked column; a list with every row unchecked is
				// rejected.
				if (this.Items.All(all => !all.IsChecked)) return false;
				return true;
			}

			private bool CanExecSave()
			{
				if (!IsUpdated()) return false;
				if (!IsValid()) return false;
				return true;
			}

			private void ExecCancel(Window window)
			{
				if (window == null) return;
				// Closes without setting DialogResult.
				window.Close();
			}

			public ViewModel(List<NPFieldInfo> fields, System.Action<ListItem> selectionChanged, bool isBackup = true)
			{
				// Each NPFieldInfo is wrapped in a ListItem in the given order; First below throws
				// if fields is empty.
				this.Items = new ObservableCollection<ListItem>(fields.Select(sel => new ListItem(sel)));
				// This also sets ColumnWidth, but no row has IsSelected yet, so no width changes.
				this.SelectedItem = Items.First();
				SelectionChanged = new System.Action<ListItem>(selectionChanged);

				if (isBackup)
				{
					// Built with isBackup false, so the snapshot gets no snapshot of its own.
					m_preViewModel = new ViewModel(fields, selectionChanged, false);
				}
			}

			/// <summary>
			/// One row: a bindable copy of an NPFieldInfo's name, visibility and width, plus the UI
			/// flags IsSelected and IsEditable, which are never written back.
			/// </summary>
			public class ListItem : AboutWpfLibrary.ViewModelBase
			{

				public bool IsChecked
				{
					get { return m_isChecked; }
					set
					{
						m_isChecked = value;
						RaisePropertyChanged("IsChecked");
					}
				}
				private bool m_isChecked = false;

				public bool IsSelected
				{
					get { return m_isSelected; }
					set
					{
						m_isSelected = value;
						RaisePropertyChanged("IsSelected");
					}
				}
				private bool m_isSelected = false;

				public string Header
				{
					get { return m_header; }
					set
					{
						m_header = value;
						RaisePropertyChanged("Header");
					}
				}
				private string m_header = null;

				public bool IsEditable
				{
					get { return m_isEditable; }
					set
					{
						m_isEditable = value;
						RaisePropertyChanged("IsEditable");
					}
				}
				private bool m_isEditable = false;

				public double Width
				{
					get { return m_width; }
					set
					{
						m_width = value;
						RaisePropertyChanged("Width");
					}
				}
				private double m_width = 0;

				public NPFieldInfo Field
				{
					get
					{
						// Returns the wrapped object itself after writing the row's values into
						// it. Widths are truncated to int, so 120.7 becomes 120, and a width of 0
						// or less becomes null.
						var field = m_field;
						field.FieldName = Header;
						if (Width > 0) field.Width = (int)Width;
                        else field.Width = null;
                        field.IsVisible = IsChecked;
                        return field;
					}
					private set { m_field = value; }
				}
				private NPFieldInfo m_field = null;

                public ListItem(NPFieldInfo field)
                {
                    this.Field = field;
                    this.IsChecked = field.IsVisible;
                    this.Header = field.FieldName;
                    // A missing width shows as 0, which the Field getter turns back into null.
                    this.Width = field.Width ?? 0;
                }
            }

        }
	}
}
