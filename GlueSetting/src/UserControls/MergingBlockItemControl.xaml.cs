/*
 * Lists the rows of a shared DataTable that belong to one MergingBlock in a DataGrid, with one
 * column per BlockItem, and passes Add, Edit and Delete button clicks on to its owner as events.
 * The owner sets MergingBlock, Table and ValueKey and then calls LoadSettings, which builds the
 * columns, shows the rows whose key_column equals ValueKey and shows how many rows can still be
 * added under MergingBlock.Max. The selection helpers read a row's first cell as its edit key and
 * copy the cells from the third one onward into the block's item FieldValues.
 */
using AboutPlugin;
using AboutUtil;
using GlueSetting.Converter;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;

namespace GlueSetting.UserControls
{
    /// <summary>
    /// MergingBlockItemControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MergingBlockItemControl : UserControl
    {
        #region Private Field

        /// <summary>
        /// Name of the Table column that is compared with ValueKey to decide which rows this
        /// control lists.
        /// </summary>
        private const string KEY_COLUMN = "key_column";
        private const string COLUMN_BASE_NAME = "column";
        #endregion -- Private Field --

        #region Public Property

        /// <summary>
        /// 繰返しブロック
        /// </summary>
        public MergingBlock MergingBlock
        { get; set; }

        /// <summary>
        /// DataTable プロパティ
        /// </summary>
        public DataTable Table
        { get; set; }

        /// <summary>
        /// Key プロパティ
        /// </summary>
        public string ValueKey
        { get; set; }

        public string FileKey
        { get; set; }

        #endregion -- Public Property --

        #region Event Handr

        /// <summary>
        /// Plain CLR events, not routed through the element tree; each is raised with this control
        /// as sender and a new RoutedEventArgs.
        /// </summary>
        public event RoutedEventHandler ButtonClick_Add;

        public event RoutedEventHandler ButtonClick_Edit;

        public event RoutedEventHandler ButtonClick_Delete;

        #endregion -- Event Hander --

        #region Constructor

        public MergingBlockItemControl()
        {
            InitializeComponent();
        }

        #endregion -- Constructor --

        #region Eevnt Functions
        private void OnButtonClick_Add()
        {
            // Nothing is raised when no handler is attached.
            if (ButtonClick_Add != null) ButtonClick_Add(this, new RoutedEventArgs());
        }

        private void OnButtonClick_Edit()
        {
            if (ButtonClick_Edit != null) ButtonClick_Edit(this, new RoutedEventArgs());
        }

        private void OnButtonClick_Delete()
        {
            if (ButtonClick_Delete != null) ButtonClick_Delete(this, new RoutedEventArgs());
        }


        #endregion -- Event Functions --

        #region Public Function
        /// <summary>
        /// 設定ファイル読込み時
        /// </summary>
        public void LoadSettings()
        {
            // ColumnをBlockItemに基づいて作成
            InitializeDataGrid();

            // データを表示
            ShowData();

            // 追加可能残数を表示
            ShowRemainingCount();
        }

        /// <summary>
        /// テンプレートファイル読込み時
        /// </summary>
        /// <param name="templatePath"></param>
        public void LoadTemplate(string templatePath)
        {
            // DataRowを上書きしているわけでは無いので、再表示のみ
            ShowData();
        }

        /// <summary>
        /// A Max below 1 means there is no limit, so the label is hidden. Otherwise the remaining
        /// count is Max minus the rows shown, so Max 5 with 3 listed rows shows 2. Any exception,
        /// such as an unset MergingBlock, is swallowed and the label is left as it was.
        /// </summary>
        private void ShowRemainingCount()
        {
            try
            {
                // 上限が無い場合は残数を表示しない
                if (MergingBlock.Max < 1)
                {
                    stackMaxLabel.Visibility = Visibility.Collapsed;
                }
                else
                {
                    stackMaxLabel.Visibility = Visibility.Visible;
                    // 残数を表示
                    countTextBlock.Text = (MergingBlock.Max - dataGrid.Items.Count).ToString();
                }

            }
            catch
            {
                // 何もしない
            }
        }

        /// <summary>
        /// 件数を返す
        /// </summary>
        /// <returns></returns>
        public int GetItemsCount()
        {
            // Counts only the rows that pass ValueKey's filter, not every row in Table.
            if (dataGrid.Items == null) return 0;

            return dataGrid.Items.Count;
        }

        /// <summary>
        /// 選択状態のEditKeyを返す
        /// </summary>
        public List<string> GetSelectedEditKeys()
        {
            List<string> selecteditems = new List<string>();

            // Returns null rather than an empty list here. Each selected item is cast to
            // DataRowView because ShowData binds a DataView, and the first cell of the row is its
            // key.
            if (dataGrid.SelectedItems == null) return null;

            foreach (DataRowView rv in dataGrid.SelectedItems)
            {
                selecteditems.Add(rv.Row.ItemArray[0].ToString());
            }

            return selecteditems;
        }


        /// <summary>
        /// 選択状態のEditKeyを返す
        /// </summary>
        public string GetSelectedEditKey()
        {
            string selecteditem = string.Empty;

            // Returns the key of the current row only, or null when nothing is selected.
            if (dataGrid.SelectedItem == null) return null;

            DataRowView dataview = dataGrid.SelectedItem as DataRowView;

            selecteditem = dataview.Row.ItemArray[0].ToString();

            return selecteditem;
        }

        /// <summary>
        /// 選択されているMergingBlockを返す
        /// </summary>
        /// <returns></returns>
        public MergingBlock GetSelectedMergingBlock()
        {
            // Returns null when no row is selected. Otherwise the cells from index 2 onward are
            // copied in order into ItemList, and any cells beyond the item count are ignored. For
            // example, a row with cells k, v, a, b, c and two items sets the items to a and b. The
            // same MergingBlock instance is returned, so each call overwrites the values from the
            // previous call.
            if (dataGrid.SelectedItem == null) return null;

            DataRowView dateview = dataGrid.SelectedItem as DataRowView;

            int index = 0;

            // MergingBlockに選択行の値を設定
            // 最初の２カラムは除く
            for (int i = 2; i < dateview.Row.ItemArray.Length; i++)
            {
                // 想定行数のみ取る
                // 項目数より、DataGridのフィールド数が多い可能性がある
                if (MergingBlock.ItemList.Count <= index) break;

                MergingBlock.ItemList[index].FieldValue = dateview.Row.ItemArray[i].ToString();
                index++;
            }

            return MergingBlock;
        }

        #endregion -- Public Function --

        #region Private Function

        /// <summary>
        /// データ表示
        /// </summary>
        private void ShowData()
        {
            // Field<string> reads DBNull as null, so a null ValueKey lists only the rows whose
            // key_column is empty.
            dataGrid.ItemsSource = Table.AsEnumerable().Where(n => n.Field<string>(KEY_COLUMN) == ValueKey).AsDataView();
        }

        /// <summary>
        /// Grid初期化
        /// ※要望, MergingBlockを基にRow追加等はしない
        /// </summary>
        private void InitializeDataGrid()
        {
            // Columns cannot be built without the block's item list.
            if (MergingBlock == null) throw new Exception(".mergingファイルの設定が見つかりません。");

            LogWriter.Write(LogLevel.TRACE, "MergingBlockのロード Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            //同じMergingBlockやNameの取扱いが不明確なので、今回は2件以上のMergingBlockを想定しない。わからずらいと思うので。
            dataGrid.ItemsSource = null;
            // Clears the old source and columns first so that repeated loads do not stack
            // duplicate columns.
            dataGrid.Columns.Clear();

            foreach (BlockItem item in MergingBlock.ItemList)
            {

                // One text column per item, in ItemList order, with the item's Text as its header.
                DataGridTextColumn column = new DataGridTextColumn();

                // ヘッダー(テキスト)
                column.Header = item.Text;

                // NameにFieldを設定
                column.SetValue(FrameworkElement.NameProperty, item.Field);

                // Fieldで指定されていればBinding
                if (item.Field.Length > 0)
                {
                    // Binds by column name to the row's field. OneWay makes the grid display-only,
                    // and an item with an empty Field gets an unbound column that has a header
                    // only.
                    var Field = new Binding(item.Field);
                    Field.Mode = BindingMode.OneWay;

                    // Password values are shown through a masking converter in a smaller font, and
                    // SELECT items with value/text pairs are shown through a converter built from
                    // those pairs.
                    if (item.ItemType == BlockItemType.PASSWORD_BOX)
                    {
                        Field.Converter = new PasswordMaskConverter();
                        column.FontSize = 9;
                    }
                    else if (item.ItemType == BlockItemType.SELECT)
                    {
                        if (item.SelectionValueTextItems != null && item.SelectionValueTextItems.Count >= 0)
                        {
                            var previewValueTextSelections = item.SelectionValueTextItems;
                            var previewConverter = new ValueToTextConverter(previewValueTextSelections);
                            Field.Converter = previewConverter;
                        }
                    }
                    column.Binding = Field;
                    // Sorting uses the raw cell value, not the text produced by a converter.
                    column.SortMemberPath = item.Field;
                }

                dataGrid.Columns.Add(column);
            }

            LogWriter.Write(LogLevel.TRACE, "MergingBlockのロード End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        #endregion -- Private Function

        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Marks the routed SelectionChanged as handled so it does not bubble up to parent
            // elements.
            e.Handled = true;
        }

        /// <summary>
        /// Each button handler only raises the matching event for the owner.
        /// </summary>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            OnButtonClick_Add();
        }

        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            OnButtonClick_Edit();
        }

        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            OnButtonClick_Delete();
        }
    }
}
