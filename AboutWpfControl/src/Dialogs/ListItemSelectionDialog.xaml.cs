/*
 * Shows a list of documents in a grid with a checkbox on each row, and returns the documents the
 * user checked. Setting Columns builds a DataTable with three kinds of column: a bool selection
 * column, an object column that holds the document itself, and one string column per ColumnItem.
 * It then rebuilds the grid columns and the context menu. Setting Docs afterwards adds one row per
 * document and binds the grid to the table's default view, so Columns must be assigned before
 * Docs. The checkbox cells, the context menu actions, the OK check and SelectedDocs all read or
 * write the same selection column.
 */
using AboutPlugin;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using System.Data;
using System.Windows.Data;
using System.Windows.Input;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    ///  リスト項目選択ダイアログ
    /// </summary>
    public partial class ListItemSelectionDialog : Window
    {
        #region 列名（定数）
        /// <summary>
        /// チェックボックス
        /// </summary>
        private const string SELECTED_COLUMN_NAME = "IsSelectedColumn";

        /// <summary>
        /// Documentクラス
        /// </summary>
        private const string DOCUMENT_COLUMN_NAME = "IAboutDocumentColumn";
        #endregion

        #region フィールド
        /// <summary>
        /// ベースデータテーブル
        /// </summary>
        private DataTable baseDataTable;

        /// <summary>
        /// カラム一覧
        /// </summary>
        private List<ColumnItem> m_columns;
        #endregion
        
        #region セッター
        /// <summary>
        /// カラム一覧
        /// </summary>
        public List<ColumnItem> Columns
        {
            // Order matters here: the table has to exist before LoadData can fill it, and
            // InitializeDataGrid clears ItemsSource, so rows from an earlier column set stop being
            // shown.
            set
            {
                // Kept because LoadData walks this list to fill each row's text cells, and its
                // names must match the string columns added to baseDataTable.
                m_columns = value;
                this.InitializeBaseTable(value);
                this.InitializeDataGrid(value);
            }
        }

        /// <summary>
        /// ドキュメント一覧
        /// </summary>
        public List<IAboutDocument> Docs
        {
            // Each assignment appends rows to the current table instead of replacing them; only a
            // new Columns assignment starts from an empty table.
            set
            {
                this.LoadData(value);
            }
        }

        /// <summary>
        /// 選択したドキュメント一覧
        /// </summary>
        public List<IAboutDocument> SelectedDocs
        {
            // Recomputed on every read from the grid's current items, so it reflects the checkbox
            // state at the moment it is read.
            get
            {
                return this.GetSelectedDocs();
            }
        }

        /// <summary>
        /// ウィンドウタイトル
        /// </summary>
        public string WindowTitle
        {
            set
            {
                textAppName.Text = value;
            }
        }

        /// <summary>
        /// 説明
        /// </summary>
        public string Description
        {
            set
            {
                // The same text is reused as the warning that buttonOK_Click shows when no row is
                // checked.
                textDescription.Text = value;
            }
        }

        /// <summary>
        /// 実行ボタンに表示するテキスト
        /// </summary>
        public string ActionButtonText
        {
            set
            {
                buttonOK.Content = value;
            }
        }

        /// <summary>
        /// 閉じるボタンに表示するテキスト
        /// </summary>
        public string CloseButtonText
        {
            set
            {
                buttonCancel.Content = value;
            }
        }
        #endregion

        #region ユーザ入力値取得
        /// <summary>
        /// 選択したードキュメント一覧取得
        /// </summary>
        /// <returns>選択したードキュメント一覧</returns>
        private List<IAboutDocument> GetSelectedDocs()
        {
            // Returns an empty list when no row is checked.
            List<IAboutDocument> selectedDocs = new List<IAboutDocument>();

            //ドキュメント一覧の各項目を走査する
            foreach (object obj in this.dataGrid.ItemsSource)
            {
                // The grid is bound to a DataView, so its items arrive as DataRowView; any other
                // item type is ignored.
                if (obj is DataRowView)
                {
                    DataRow dataRow = ((DataRowView)obj).Row;
                    object selected = dataRow[SELECTED_COLUMN_NAME];
                    // Testing the type before casting means a DBNull or any non-bool value counts
                    // as unchecked instead of throwing.
                    if (selected is bool && (bool)selected)
                    {
                        // The document object was stored in this cell by LoadData; the as-cast
                        // yields null for anything that is not an IAboutDocument.
                        selectedDocs.Add(dataRow[DOCUMENT_COLUMN_NAME] as IAboutDocument);
                    }
                }
            }
            return selectedDocs;
        }
        #endregion

        #region コンストラクタ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ListItemSelectionDialog ()
        {
            this.InitializeComponent();
        }
        #endregion

        #region ロード処理
        /// <summary>
        /// モデルをロードする
        /// </summary>
        /// <param name="docs">モデル一覧</param>
        private void LoadData(List<IAboutDocument> docs)
        {
            // If Columns has not been set yet, there is no table, and the documents passed in are
            // dropped without any message.
            if (this.baseDataTable == null)
            {
                return;
            }

            //モデン一覧の各項目を走査する
            foreach (IAboutDocument doc in docs)
            {
                //ドキュメントから列情報を取得してDataRowに登録
                DataRow dataRow = this.baseDataTable.NewRow();
                // Every new row starts unchecked.
                dataRow[SELECTED_COLUMN_NAME] = false;
                // Storing the document instance in the row is what lets GetSelectedDocs and the OK
                // button map a checked row back to its document.
                dataRow[DOCUMENT_COLUMN_NAME] = doc;
                foreach (ColumnItem item in this.m_columns)
                {
                    // A column with an empty name has no cell to fill, so it is skipped here and
                    // stays blank in the grid.
                    if (string.IsNullOrEmpty(item.Name))
                    {
                        continue;
                    }
                    string strText = string.Empty;
                    // The raw text is looked up on the document using the column's Name as the
                    // key.
                    string text = doc.Get(item.Name);
                    // Without a FormatOption the raw text is shown as is; otherwise
                    // StringFormatter receives the document, the type and subtype, the raw text,
                    // the formats and the default, and its result is shown.
                    if (item.FormatOption == null)
                    {
                        strText = text;
                    }
                    else
                    {
                        strText = StringFormatter.Format(doc, item.FormatOption.Type, item.FormatOption.SubType, text, item.FormatOption.Formats, item.FormatOption.Default);
                    }

                    // A null from Get or from the formatter becomes an empty string, so every text
                    // cell holds a string.
                    dataRow[item.Name] = strText ?? string.Empty;
                }
                //DataTableに1行追加
                this.baseDataTable.Rows.Add(dataRow);
            }

            // Binding to DefaultView lets the grid sort rows and write checkbox changes through
            // DataRowView items. Setting it again after each load makes the appended rows appear.
            this.dataGrid.ItemsSource = this.baseDataTable.DefaultView;
        }

        /// <summary>
        /// ベースデータテーブル初期化
        /// </summary>
        /// <param name="columns">カラム</param>
        private void InitializeBaseTable(List<ColumnItem> columns)
        {
            // A new table is created on each call, so rows loaded for the previous column set are
            // discarded.
            this.baseDataTable = new DataTable();
            //列種別リスト
            this.baseDataTable.Columns.Add(SELECTED_COLUMN_NAME, typeof(bool));
            // Typed as object so the document instance can be stored as it is; no grid column
            // binds to it, so it is never displayed.
            this.baseDataTable.Columns.Add(DOCUMENT_COLUMN_NAME, typeof(object));
            foreach (ColumnItem item in columns)
            {
                // Column names must be unique and must differ from the two reserved names above,
                // because DataTable.Columns.Add throws DuplicateNameException on a repeated name.
                this.baseDataTable.Columns.Add(item.Name, typeof(string));
            }
        }

        /// <summary>
        /// DataGrid初期化
        /// </summary>
        /// <param name="columns">カラム</param>
        private void InitializeDataGrid(List<ColumnItem> columns)
        {
            //右寄せのスタイルを作成
            Style rightTextStyle = new Style(typeof(TextBlock));
            // The two styles share vertical centring and a 2-unit left and right margin, and
            // differ only in horizontal alignment.
            rightTextStyle.Setters.Add(new Setter(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right));
            rightTextStyle.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
            rightTextStyle.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(2, 0, 2, 0)));
            //左寄せのスタイルを作成
            Style leftTextStyle = new Style(typeof(TextBlock));
            leftTextStyle.Setters.Add(new Setter(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Left));
            leftTextStyle.Setters.Add(new Setter(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center));
            leftTextStyle.Setters.Add(new Setter(TextBlock.MarginProperty, new Thickness(2, 0, 2, 0)));

            // The old binding is removed before the columns are cleared; LoadData binds the grid
            // again once rows exist.
            this.dataGrid.ItemsSource = null;
            this.dataGrid.Columns.Clear();

            //チェックボックスの列を作成
            DataGridTemplateColumn checkColumn = new DataGridTemplateColumn();
            // Lets a click on the blank checkbox header sort rows by their checked state.
            checkColumn.SortMemberPath = SELECTED_COLUMN_NAME;
            checkColumn.Header = string.Empty;

            //DataGridTemplateColumnのCellTemplateに登録するDataTemplateを作成
            DataTemplate cellTemplate = new DataTemplate();
            //DataTemplateがチェックボックスを表示するように、VisualTree要素を登録
            FrameworkElementFactory checkFactory = new FrameworkElementFactory(typeof(CheckBox));
            checkFactory.SetValue(CheckBox.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            checkFactory.SetValue(CheckBox.VerticalAlignmentProperty, VerticalAlignment.Center);
            // Two-state only, matching the bool column, so a click never produces an indeterminate
            // null value.
            checkFactory.SetValue(CheckBox.IsThreeStateProperty, false);
            // Sets the checkbox's DataContext to that of the enclosing DataGridRow, which is the
            // row's DataRowView, so the IsChecked path below resolves against the row data.
            checkFactory.SetBinding(CheckBox.DataContextProperty, new Binding() { Path = new PropertyPath(CheckBox.DataContextProperty), RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGridRow), 1) });
            //チェックボックスのCheckProperty属性とDataRowView（データ）の“IsSelectedColumn”列へ値をBindingで双方向設定
            checkFactory.SetBinding(CheckBox.IsCheckedProperty, new Binding()
            {
                Path = new PropertyPath(SELECTED_COLUMN_NAME),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            //DataTemplateに登録
            cellTemplate.VisualTree = checkFactory;
            //DataTemplateを作成した列に登録
            checkColumn.CellTemplate = cellTemplate;
            //チェックボックスの列をDataGridに追加
            this.dataGrid.Columns.Add(checkColumn);

            //上記のチェックボックス設定を除き、すべてノーマルなテキスト列に行う
            foreach (ColumnItem column in columns)
            {
                // One display column is added per ColumnItem, after the checkbox column, in list
                // order.
                DataGridTextColumn col = new DataGridTextColumn();
                col.Header = column.Text;
                col.SetValue(FrameworkElement.NameProperty, column.Name);
                // Name is read here without a null check, so each ColumnItem must carry at least
                // an empty string. A column with an empty name gets a header but no binding or
                // sort path.
                if (column.Name.Length > 0)
                {
                    // OneWay because the text cells are display only; only the checkbox column
                    // writes back to the table.
                    col.Binding = new Binding(column.Name)
                    {
                        Mode = BindingMode.OneWay
                    };
                    col.SortMemberPath = column.Name;
                }

                //右寄せ・左寄せ
                string align = column.Align;
                // A missing alignment falls back to left.
                if (string.IsNullOrEmpty(align))
                {
                    align = "LEFT";
                }
                // ToUpper makes the test case-insensitive: for example "right" and "Right" both
                // right-align, and any value other than RIGHT left-aligns.
                if (align.ToUpper() == "RIGHT")
                {
                    //右寄せ
                    col.ElementStyle = rightTextStyle;
                }
                else
                {
                    //左寄せ
                    col.ElementStyle = leftTextStyle;
                }

                this.dataGrid.Columns.Add(col);
            }

            // The menu is rebuilt with each column set; if CreateContextMenu fails it returns
            // null, which leaves the grid without a context menu.
            this.dataGrid.ContextMenu = this.CreateContextMenu();
        }
        #endregion

        #region コンテキストメニュー生成/処理
        /// <summary>
        /// コンテキストメニューを生成
        /// </summary>
        /// <returns>コンテキストメニュー</returns>
        private ContextMenu CreateContextMenu()
        {
            // Any exception while building the menu is swallowed and reported to the caller as a
            // null menu.
            try
            {
                //コンテキストメニューを生成する
                var contextMenu = new ContextMenu();
                contextMenu.Items.Clear();

                // The menu passed in is new and empty, so CreateContextMenuCheckBox adds no
                // leading separator.
                contextMenu = this.CreateContextMenuCheckBox(contextMenu);

                return contextMenu;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// チェックボックス操作用のコンテキストメニューを生成
        /// </summary>
        /// <returns>コンテキストメニュー</returns>
        private ContextMenu CreateContextMenuCheckBox(ContextMenu cnt)
        {
            // A null menu is replaced so that callers always get a menu back.
            if (cnt == null)
            {
                cnt = new ContextMenu();
            }
            // A separator is added only when the menu already has items, so this block can be
            // appended to a menu built by other code.
            if (cnt.Items.Count > 0)
            {
                cnt.Items.Add(new Separator());
            }

            // The first two items act on the rows highlighted in the grid; the two after the
            // separator act on every row.
            MenuItem targetMenu = new MenuItem { Header = "選択した項目にチェックを付ける" };
            targetMenu.Click += (sender, e) =>
            {
                this.CheckSelectedDataGrid();
            };
            cnt.Items.Add(targetMenu);

            MenuItem ExceptMenu = new MenuItem { Header = "選択した項目のチェックを外す" };
            ExceptMenu.Click += (selected, e) =>
            {
                this.UncheckSelectedDataGrid();
            };
            cnt.Items.Add(ExceptMenu);

            cnt.Items.Add(new Separator());

            MenuItem AllMenu = new MenuItem { Header = "すべてにチェックを付ける" };
            AllMenu.Click += (sender, e) =>
            {
                this.AllCheckDataGrid();
            };
            cnt.Items.Add(AllMenu);

            MenuItem NotMenu = new MenuItem { Header = "すべてのチェックを外す" };
            NotMenu.Click += (sender, e) =>
            {
                this.AllUncheckDataGrid();
            };
            cnt.Items.Add(NotMenu);

            return cnt;
        }

        /// <summary>
        /// すべてにチェックをつける
        /// </summary>
        private void AllCheckDataGrid()
        {
            // Writes go through the DataRowView, so the two-way bound checkboxes update on screen
            // at once.
            System.Collections.IEnumerable items = this.dataGrid.ItemsSource;
            foreach (object obj in items)
            {
                if (obj is DataRowView)
                {
                    ((DataRowView)obj)[SELECTED_COLUMN_NAME] = true;
                }
            }
        }

        /// <summary>
        /// すべてのチェックを外す
        /// </summary>
        private void AllUncheckDataGrid()
        {
            System.Collections.IEnumerable items = this.dataGrid.ItemsSource;
            foreach (object obj in items)
            {
                if (obj is DataRowView)
                {
                    ((DataRowView)obj)[SELECTED_COLUMN_NAME] = false;
                }
            }
        }

        /// <summary>
        /// 選択した項目にチェックをつける
        /// </summary>
        private void CheckSelectedDataGrid()
        {
            // SelectedItems are the highlighted rows, not the checked ones; with nothing
            // highlighted the method returns without changing anything.
            System.Collections.IList selectedItems = this.dataGrid.SelectedItems;
            if (selectedItems == null || selectedItems.Count < 1)
            {
                return;
            }

            foreach (object selected in selectedItems)
            {
                if (selected is DataRowView)
                {
                    ((DataRowView)selected)[SELECTED_COLUMN_NAME] = true;
                }
            }
        }

        /// <summary>
        /// 選択した項目のチェックを外す
        /// </summary>
        private void UncheckSelectedDataGrid()
        {
            // Mirrors CheckSelectedDataGrid but clears the mark on each highlighted row.
            System.Collections.IList selectedItems = this.dataGrid.SelectedItems;
            if (selectedItems == null || selectedItems.Count < 1)
            {
                return;
            }

            foreach (object selected in selectedItems)
            {
                if (selected is DataRowView)
                {
                    ((DataRowView)selected)[SELECTED_COLUMN_NAME] = false;
                }
            }
        }
        #endregion

        #region イベントハンドラ
        /// <summary>
        /// キャンセルボタン押下
        /// </summary>
        /// <param name="sender">イベント発火元</param>
        /// <param name="e">イベント情報</param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes a window shown with ShowDialog; the
                // InvalidOperationException raised when the window was not shown modally is
                // swallowed.
                this.DialogResult = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender">イベント発火元</param>
        /// <param name="e">イベント情報</param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                bool selected = false;

                // With no rows loaded, OK does nothing and the dialog stays open.
                if (this.dataGrid.ItemsSource == null)
                {
                    return;
                }

                //ドキュメント一覧の各項目を走査する
                foreach (object obj in this.dataGrid.ItemsSource)
                {
                    if (obj is DataRowView)
                    {
                        DataRow dataRow = ((DataRowView)obj).Row;
                        object select = dataRow[SELECTED_COLUMN_NAME];
                        if (select is bool && (bool)select)
                        {
                            selected = true;
                            // A single checked row is enough, so the scan stops at the first one
                            // found.
                            break;
                        }
                    }
                }

                if (!selected)
                {
                    // The dialog stays open after this warning, so the user can check a row and
                    // press OK again.
                    CustomMessageBox.Show(this.textDescription.Text, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                // Closes a modal dialog with a true result, after which the caller reads
                // SelectedDocs.
                this.DialogResult = true;
            }
            catch
            {
            }
        }
        #endregion

        #region ウィンドウイベント
        /// <summary>
        /// ウィンドウ上部のボーダーマウスダウン
        /// (ウィンドウドラッグ処理)
        /// </summary>
        /// <param name="sender">イベント発火元</param>
        /// <param name="e">イベント情報</param>
        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down; that exception is ignored.
                this.DragMove();
            }
            catch
            {
            }
        }

        /// <summary>
        /// ウィンドウ閉じるボタンクリック
        /// </summary>
        /// <param name="sender">イベント発火元</param>
        /// <param name="e">イベント情報</param>
        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing without setting DialogResult makes ShowDialog return false, the same
                // outcome as the cancel button.
                this.Close();
            }
            catch
            {
            }
        }
        #endregion
    }
}
