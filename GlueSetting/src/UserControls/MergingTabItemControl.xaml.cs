/*
 * Shows one tab for each visible merging block and holds the CSV tables behind those tabs.
 * LoadSetting runs after MergingSetting, ApplicationPath, ConfigManager and, if wanted,
 * SetOutPutFileInfo have been set. For each output path it builds or reuses one OutPutFileInfo,
 * shifts numeric values for display, and gives the same DataTable object to that tab's
 * MergingBlockItemControl. The add, edit and delete handlers change that shared table in place,
 * find the file through m_activeMergingBlock, which tab selection keeps current, and set
 * m_editedFlag. GetOutPutFileInfoIfEdited then returns copies shifted back to file form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AboutPlugin;
using AboutUtil;
using GlueSetting.Dialogs;

namespace GlueSetting.UserControls
{
    /// <summary>
    /// MergingTabItemControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MergingTabItemControl : UserControl, IMergingValueEditor
    {
        #region メンバ変数
        /// <summary>
        /// 編集済みフラグ
        /// </summary>
        private bool m_editedFlag = false;                      //編集済みかどうかのフラグ

        /// <summary>
        /// sv_list設定
        /// </summary>
        private MergingBlock m_activeMergingBlock;              //選択されているsv_listブロック設定情報
        #endregion

        #region コンストラクタ
        /// <summary>
        /// The list starts empty, so LoadSetting can run without a prior SetOutPutFileInfo and then
        /// reads every file from disk.
        /// </summary>
        public MergingTabItemControl()
        {
            InitializeComponent();

            m_outPutFileInfoList = new List<OutPutFileInfo>();
        }
        #endregion

        #region プロパティ
        /// <summary>结合方式设定信息</summary>
        public TemplateSettings MergingSetting { get; set; }
        /// <summary>工具AP路径</summary>
        /// <remarks>复数合并的CSV文件名默认为<see cref="ApplicationPath"/> + 结合定义文件.merging的UserList属性的Path属性</remarks>
        public string ApplicationPath { get; set; }
        /// <summary>方案名称</summary>
        public string ApplicationTitle { get; set; }
        /// <summary>设定档是否更新</summary>
        public bool IsEdited { get; set; }
        /// <summary>config管理器</summary>
        public IAboutConfigManager ConfigManager { get; set; }
        /// <summary>BlockItem项目在Item内保存</summary>
        public bool BlockItemHeaderOption { get; set; }
        /// <summary>
        /// The unique_key column holds a GUID made when a row is read or added, and it is never
        /// taken from the file. Edit and delete find rows by this value.
        /// </summary>
        private const string UNIQUE_KEY = "unique_key";
        /// <summary>
        /// key_column holds the first CSV field, which is the block name. Blocks that share one
        /// output file keep their rows apart by this value.
        /// </summary>
        private const string KEY_COLUMN = "key_column";
        /// <summary>
        /// Value columns are named column1, column2 and so on, in ItemList order. LoadSetting gives
        /// BlockItem.Field the same names, so the grid, the dialogs and the file columns line up by
        /// position.
        /// </summary>
        private const string COLUMN_BASE_NAME = "column";
        /// <summary>处理map型的OutPutFileInfo的属性</summary>
        private List<OutPutFileInfo> m_outPutFileInfoList { get; set; }
        #endregion

        #region IMergingValueEditor実装
        /// <summary>
        /// 編集済みの場合には編集内容を返します。
        /// </summary>
        /// <returns>編集の場合に編集済みのデータ</returns>
        public List<OutPutFileInfo> GetOutPutFileInfoIfEdited()
        {
            // The result stays null when m_editedFlag is false. IsEdited is neither read nor set
            // in this class.
            List<OutPutFileInfo> resultList = null;
            if (m_editedFlag)
            {
                // Display values were shifted by AdjustNumberForView on load, so they are shifted
                // back here before the tables leave this control. This shift happens on copies, so
                // the tables shown stay as they are and a later save does not shift them back twice.
                resultList = m_outPutFileInfoList.Select(CopyOutPutFileInfo).ToList();
                foreach (MergingBlock block in MergingSetting.Blocks)
                {
                    // Hidden blocks were not shifted on load, so they are not shifted back.
                    if (block.HideTab) continue;
                    // The path is built the same way as in LoadSetting, so the FilePath match
                    // finds the entry created or reused there.
                    string targetFilePath = Path.Combine(ApplicationPath, block.UserList.Path);
                    OutPutFileInfo targetItem = resultList.Find(s => s.FilePath == targetFilePath);
                    if (targetItem != null)
                    {
                        DataTable dt = targetItem.Table;
                        ApplyAdjustNumberIfNeed(ref dt, block, false);
                        targetItem.Table = dt;
                    }
                }

                // Clearing the flag means a second call returns null until there is a new edit.
                m_editedFlag = false;   //編集をリセット
            }
            return resultList;
        }
        /// <summary>
        /// 編集情報を展開する。
        /// </summary>
        /// <param name="infoList">編集情報</param>
        public void SetOutPutFileInfo(List<OutPutFileInfo> infoList)
        {
            // The tables are copied, so the shift LoadSetting applies leaves the handed-in tables
            // in file form. LoadSetting reuses any entry whose FilePath matches, instead of
            // reading the file again.
            m_outPutFileInfoList = infoList.Select(CopyOutPutFileInfo).ToList();
        }

        /// <summary>
        /// Copies the descriptive fields one by one and copies the table with DataTable.Copy, which
        /// takes its structure and its rows.
        /// </summary>
        private static OutPutFileInfo CopyOutPutFileInfo(OutPutFileInfo info)
        {
            return new OutPutFileInfo { FilePath = info.FilePath, Title = info.Title, Delimiter = info.Delimiter, Encoding = info.Encoding, Table = info.Table.Copy() };
        }
        /// <summary>
        /// 設定ファイル読込み(複数キー設定)
        /// </summary>
        public void LoadSetting()
        {
            // Without settings no tabs are built, and any list given through SetOutPutFileInfo
            // stays as it is.
            if (MergingSetting == null) return;

            foreach (MergingBlock block in MergingSetting.Blocks)
            {
                // Hidden blocks get no tab, and their rows are never adjusted for display, nor
                // shifted back on save.
                if (block.HideTab) continue;       //hide_tab=trueの場合、表示しない

                #region アイテムリストのフィールド
                // Numbering restarts at 1 for each block. Three items get the fields column1,
                // column2 and column3, the same names CreateDataTable and the add and edit
                // handlers use.
                int fieldNum = 1;
                foreach (BlockItem item in block.ItemList)
                {
                    item.Field = COLUMN_BASE_NAME + fieldNum.ToString();
                    fieldNum++;
                }
                #endregion

                #region 出力CSVの設定を参照
                // Blocks whose UserList.Path gives the same full path share one OutPutFileInfo and
                // one DataTable. The first block creates the entry and later blocks find it by
                // FilePath.
                string targetFilePath = Path.Combine(ApplicationPath, block.UserList.Path);
                OutPutFileInfo targetItem;
                if (m_outPutFileInfoList.Exists(s => s.FilePath == targetFilePath))
                {
                    targetItem = m_outPutFileInfoList.Find(s => s.FilePath == targetFilePath);
                }
                else
                {
                    // A new entry takes its delimiter, charset and title from this block. A block
                    // that reuses the entry keeps the values set by the first one.
                    targetItem = new OutPutFileInfo();
                    targetItem.FilePath = targetFilePath;
                    targetItem.Delimiter = GetCharFromDelimterString(block.UserList.Delimit);
                    targetItem.Encoding = block.UserList.Charset;
                    targetItem.Table = CreateDataTable(block, targetFilePath);
                    targetItem.Title = ApplicationTitle;
                    m_outPutFileInfoList.Add(targetItem);
                }
                // ApplyAdjustNumberIfNeed only touches rows whose key_column equals this block's
                // name, so blocks sharing a table each shift their own rows once.
                DataTable dt = targetItem.Table;
                // The positive shift is applied to data read from the file, or to data handed in
                // through SetOutPutFileInfo (kept in file form).
                ApplyAdjustNumberIfNeed(ref dt, block, true);
                targetItem.Table = dt;
                #endregion

                TabItem tab = new TabItem();

                #region アイコンの設定
                // Any failure while looking up or loading the icon is swallowed, including a
                // ConfigManager that is not set. The header then gets null and shows only the
                // title.
                System.Drawing.Image headerImage = null;
                try
                {
                    if (!String.IsNullOrEmpty(block.ImageName))
                    {
                        string fileFullName = block.ImageName;
                        if (ConfigManager.Exists(fileFullName))
                            //Dictionay にフルパス、無ければファイル名のみで探索してくれるので統一
                            headerImage = ConfigManager.GetImage(fileFullName);
                    }
                }
                catch { }
                TabItemHeaderControl headerControl = new TabItemHeaderControl();
                headerControl.HeaderImage = headerImage;
                headerControl.HeaderTitle = block.Name;
                tab.Header = headerControl;
                // The tab styles come from this control's resources and are applied only when
                // BlockItemHeaderOption is set.
                if (BlockItemHeaderOption) tab.Style = this.Resources["tabItemStyle"] as System.Windows.Style;
                #endregion

                MergingBlockItemControl control = new MergingBlockItemControl();
                #region ブロック設定情報の設定
                control.MergingBlock = block;
                #endregion

                #region 後々の区別のためのユニークなキーを設定
                // ValueKey is the block name, so two blocks with the same name also share a key.
                control.ValueKey = block.Name;
                #endregion

                #region 出力すべきデータ情報
                // This is the same DataTable object kept in m_outPutFileInfoList. Rows the
                // handlers add, edit or remove there appear in the grid after
                // control.LoadSettings.
                control.Table = targetItem.Table;
                #endregion

                #region データ取得
                control.LoadSettings();
                #endregion

                #region マウスダブルクリック時の動作を設定
                // Double-clicking a cell opens the edit dialog, as the Edit button does.
                control.dataGrid.MouseDoubleClick += dataGrid_MouseDoubleClick;
                #endregion

                #region ボタンイベントの設定
                control.ButtonClick_Add += addButton_Click;
                control.ButtonClick_Edit += editButton_Click;
                control.ButtonClick_Delete += deleteButton_Click;
                #endregion

                tab.Content = control;
                // Tabs are appended to keyTabControl, which this method does not clear.
                keyTabControl.Items.Add(tab);
            }
            if (BlockItemHeaderOption) keyTabControl.Style = this.Resources["tabControlStyle"] as System.Windows.Style;
        }

        /// <summary>设定数值调整</summary>
        /// <remarks>
        /// 仅处理有一个Item设定了<paramref name="block"/>内的<see cref="BlockItem"/>的AdjustNumberForView属性d时
        /// </remarks>
        /// <param name="table">输出CSV的数据结构</param>
        /// <param name="block">显示方式的设定</param>
        /// <param name="addition">调整按+操作（true）还是-操作（false）？</param>
        private void ApplyAdjustNumberIfNeed(ref DataTable table, MergingBlock block, bool addition)
        {
            // Does nothing unless at least one item has a non-zero AdjustNumberForView.
            if (block == null || block.ItemList == null) return;
            if (!block.ItemList.Any(s => s.AdjustNumberForView != 0)) return;

            // Example: with AdjustNumberForView 1 on the second item, a row with key_column equal
            // to the block name and column2 "0" shows "1" after loading and goes back to "0" when
            // saved.
            foreach (DataRow dr in table.Rows)
            {
                // Only rows belonging to this block are changed. Rows of other blocks in a shared
                // table are skipped.
                if (dr[KEY_COLUMN].ToString() != block.Name) continue;
                int little_index = 1;
                foreach (BlockItem item in block.ItemList)
                {
                    // Column names follow item position, so the table needs one column per item up
                    // to the last one.
                    string append_value = dr[COLUMN_BASE_NAME + little_index.ToString()].ToString();
                    if (item.AdjustNumberForView != 0 && !string.IsNullOrEmpty(append_value))
                    {
                        double append_value_temp;
                        // Values that are empty or do not parse as a double stay as they are.
                        // Parsed values are rewritten with double.ToString, so "2.50" with a shift
                        // of 1 shows as "3.5" and is saved back as "2.5".
                        if (double.TryParse(append_value, out append_value_temp))
                        {
                            int adjustNumber = item.AdjustNumberForView * (addition ? 1 : -1);
                            append_value = (append_value_temp + adjustNumber).ToString();
                        }
                    }
                    // Every item's column is written back, including those that were not shifted.
                    dr[COLUMN_BASE_NAME + little_index.ToString()] = append_value;
                    little_index++;
                }
            }
        }

        /// <summary>
        /// DataGridのダブルクリック処理
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">ダブルクリック時のイベント引数</param>
        private void dataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //テキストブロックとDataGridCell以外のイベントは対象外
            if (!(e.OriginalSource is TextBlock)) return;
            TextBlock textBlock = e.OriginalSource as TextBlock;
            // Only a TextBlock sitting directly in a DataGridCell opens the editor. Double-clicks
            // on headers or empty grid space are ignored.
            if (textBlock.Parent == null || !(textBlock.Parent is DataGridCell)) return;

            StartEditDialog();
        }
        #endregion

        #region メソッド

        #region 設定ファイル読込み CreateDataTable
        /// <summary>
        /// 出力用csvファイルを読み込んでDataTableを作成して返します。
        /// </summary>
        /// <param name="block">ブロック(複数キー設定時）</param>
        /// <param name="filePath">出力ファイルパス</param>
        /// <returns>出力csvのDataTable</returns>
        private DataTable CreateDataTable(MergingBlock block, string filePath)
        {
            // This is called from LoadSetting only when no OutPutFileInfo exists yet for the path.
            LogWriter.Write(LogLevel.Info, "結合CSVファイルの読込みを開始",
                            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                            System.Reflection.MethodBase.GetCurrentMethod().Name);

            if (block == null) throw new ArgumentNullException("block", ".mergingファイルの設定が見つかりません。");
            if (filePath == null) throw new ArgumentNullException("filePath", "保存先のファイルパスが設定されていません。");

            DataTable table = null;
            try
            {
                #region テーブルの作成
                table = new DataTable();
                int field_number = 1;

                //出力ファイル取得
                string targetFilePath = string.Empty;
                // A missing file is not an error. The empty-table branch below handles it.
                if (File.Exists(filePath))
                {
                    targetFilePath = filePath;
                }
                // A file that does not exist yet gives an empty table with the key columns and one
                // column per item, so the first add has its columns. This early return inside the
                // try block skips both the completion log and the disposal.
                if (targetFilePath == string.Empty)
                {
                    table.Columns.Add(UNIQUE_KEY, typeof(string));
                    table.Columns.Add(KEY_COLUMN, typeof(string));
                    foreach (BlockItem item in block.ItemList) table.Columns.Add(COLUMN_BASE_NAME + (field_number++).ToString(), typeof(string));
                    return table;
                }
                #endregion

                //文字コード
                string charset = block.UserList.Charset == null ? "UTF-8" : block.UserList.Charset;
                using (StreamReader sr = new StreamReader(targetFilePath, Encoding.GetEncoding(charset)))
                {
                    table.Columns.Add(UNIQUE_KEY, typeof(string));      //キーを追加
                    table.Columns.Add(KEY_COLUMN, typeof(string));      //キーを追加

                    string line = string.Empty;
                    bool is_first_line = true;
                    // Each line becomes one row. The first field is the key, the rest are values,
                    // and each row gets a fresh GUID as unique_key.
                    while ((line = sr.ReadLine()) != null)
                    {
                        //distimit属性の値で分割
                        string[] data = line.Split(GetCharFromDelimterString(block.UserList.Delimit));
                        if (data.Length > 0)
                        {
                            #region 読み込み列数の数だけの列を追加（一行目のみ）
                            if (is_first_line)
                            {
                                // The column count comes from the first line only, one fewer than
                                // its field count. Example: "A,1,2" gives column1 and column2.
                                // Later lines with more fields lose the extra values, and lines
                                // with fewer fields leave the trailing columns empty.
                                for (int ii = 0; ii < data.Length - 1; ii++)
                                {
                                    table.Columns.Add(COLUMN_BASE_NAME + field_number.ToString(), typeof(string));
                                    field_number++;
                                }
                                is_first_line = false;
                            }
                            #endregion
                            // A line with only a key adds no row, although on the first line it
                            // has already set the column count.
                            if (data.Length <= 1) continue;     //キーのみ存在する際は破棄

                            DataRow row = table.NewRow();
                            row[UNIQUE_KEY] = Guid.NewGuid().ToString();
                            // The counter is reset here because the column-building loop above
                            // left it past the last column.
                            field_number = 1;
                            bool columnKeyRead = true;
                            foreach (string readLineData1 in data)
                            {
                                // Quotes are stripped from the key field and the value fields.
                                string readLineData = CutOutDoubleQuotation(readLineData1);

                                if (columnKeyRead)
                                {
                                    row[KEY_COLUMN] = readLineData;
                                    columnKeyRead = false;
                                }
                                else
                                {
                                    if (table.Columns.Contains(COLUMN_BASE_NAME + field_number.ToString()))
                                    {
                                        row[COLUMN_BASE_NAME + field_number.ToString()] = readLineData;
                                    }
                                    field_number++;
                                }
                            }
                            table.Rows.Add(row);
                        }
                    }
                }

                LogWriter.Write(LogLevel.Info, "結合CSVファイルの読込み 正常終了",
                            System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                            System.Reflection.MethodBase.GetCurrentMethod().Name);
                return table;
            }
            catch
            {
                // On a read failure the partly built table is disposed and the exception goes on
                // to LoadSetting's caller.
                if (table != null) { table.Dispose(); }
                throw;
            }
        }
        #endregion

        #region デリミタ文字列から文字列を求める GetCharFromDelimterString
        /// <summary>
        /// デリミタから文字列を求める
        /// </summary>
        /// <param name="delimiter">デリミタを表す文字列</param>
        /// <returns>csv解析用文字</returns>
        private char GetCharFromDelimterString(string delimiter)
        {
            // A setting written as an escape sequence maps to its control character, so the two
            // characters \t give a tab. Any other text gives its first character, so "," gives a
            // comma and ";;" gives ';'.
            switch (delimiter)
            {
                case @"\b":
                    return '\b';
                case @"\t":
                    return '\t';
                case @"\n":
                    return '\n';
                case @"\f":
                    return '\f';
                case @"\r":
                    return '\r';
                case "\\\"":
                    return '\"';
                case @"\'":
                    return '\'';
                default:
                    return delimiter.ToCharArray()[0];
            }
        }
        #endregion

        #region ダブルクォーテーション CutOutDoubleQuotation
        /// <summary>
        /// ダブルクォーテーションから文字列を切り取る
        /// </summary>
        /// <remarks>
        /// csvファイルから読み込んだダブルクォーテーションから文字列を切り取り返却
        /// </remarks>
        /// <param name="value">切り取り対象</param>
        /// <returns>ダブルクォーテーションを除去した文字列</returns>
        private string CutOutDoubleQuotation(string value)
        {
            // At most one leading and one trailing quote are removed, so "\"abc\"" becomes abc and
            // inner quotes stay. A single quote character becomes an empty string.
            string strBuf = value;
            try
            {
                //先頭にダブルクォーテーション
                if (strBuf.StartsWith("\""))
                    strBuf = strBuf.Substring(1, strBuf.Length - 1);
                //末尾にダブルクォーテーション
                if (strBuf.EndsWith("\""))
                    strBuf = strBuf.Substring(0, strBuf.Length - 1);

                return strBuf;
            }
            catch (Exception ex)
            {
                LogWriter.Write(LogLevel.Log, "Ignored error. " + ex.ToString(),
                                System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                                System.Reflection.MethodBase.GetCurrentMethod().Name);
                return value;
            }
        }
        #endregion

        #region sv_list設定 ボタン操作関連

        /// <summary>
        /// 追加ボタンのイベント
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">Click時のイベント引数</param>
        private void addButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogWriter.Write(LogLevel.Log, "データの追加 Start",
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);

                // The limit is checked before the dialog opens and again when the input is
                // confirmed.
                if (!IsAddableData())
                {
                    MessageBox.Show("追加できる設定数を超えています。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                EditDialog dialog = new EditDialog();
                dialog.Owner = Window.GetWindow(this);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                dialog.DialogEditType = EditDialog.EditType.Add;
                // The dialog gets the active block's own ItemList. AddDialog_InputFixed reads the
                // entered FieldValue from the list the dialog hands back.
                dialog.ItemList = m_activeMergingBlock.ItemList;
                // A block comment that is empty falls back to the comment on the whole merging
                // setting. StartEditDialog uses the same rule.
                string comment = string.IsNullOrEmpty(m_activeMergingBlock.Comment) ? MergingSetting.Comment : m_activeMergingBlock.Comment;
                dialog.Comment = comment;
                dialog.InputFixed += AddDialog_InputFixed;

                dialog.ShowDialog();
                LogWriter.Write(LogLevel.Log, "データの追加 End",
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("データの追加に失敗しました。", ex,
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);
                ShowErrorMessage("データの追加に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 追加ダイアログのInput確定時のイベント
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">追加ダイアログのInput確定時のイベント引数</param>
        private void AddDialog_InputFixed(object sender, EventArgs e)
        {
            if (!IsAddableData())
            {
                MessageBox.Show("追加できる設定数を超えています。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The selected tab supplies the block name written to the row, while
            // m_activeMergingBlock supplies the file path. SelectionChanged keeps the two in step.
            TabItem tabItem = this.keyTabControl.SelectedItem as TabItem;
            MergingBlockItemControl listViewControl = tabItem.Content as MergingBlockItemControl;

            //入力された追加データを取得
            EditDialog dialog = sender as EditDialog;
            List<BlockItem> inputItemList = dialog.ItemList;

            string fileFullPath = Path.Combine(ApplicationPath, m_activeMergingBlock.UserList.Path);
            OutPutFileInfo targetFile =
                m_outPutFileInfoList.Find(s => s.FilePath == fileFullPath);
            if (targetFile != null)
            {
                //データテーブルに入力された追加データを追加
                DataRow row = targetFile.Table.NewRow();
                row[UNIQUE_KEY] = Guid.NewGuid().ToString();
                row[KEY_COLUMN] = listViewControl.MergingBlock.Name;

                int fieldNum = 1;
                foreach (BlockItem inputItem in inputItemList)
                {
                    // Values go to column1..n in ItemList order, matching the Field names that
                    // LoadSetting assigned.
                    row[COLUMN_BASE_NAME + fieldNum.ToString()] = inputItem.FieldValue;
                    fieldNum++;
                }
                targetFile.Table.Rows.Add(row);
                listViewControl.LoadSettings();
            }

            // The edited flag is set even when no table matched the path.
            m_editedFlag = true;
        }

        /// <summary>
        /// 編集ダイアログのInput確定時のイベント
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">編集ダイアログのInput確定時のイベント引数</param>
        private void EditDialog_InputFixed(object sender, EventArgs e)
        {
            TabItem tabItem = this.keyTabControl.SelectedItem as TabItem;
            MergingBlockItemControl listViewControl = tabItem.Content as MergingBlockItemControl;

            //入力された追加データを取得
            EditDialog dialog = sender as EditDialog;
            List<BlockItem> inputItemList = dialog.ItemList;
            string selectedKey = dialog.EditKey;
            string fileFullPath = Path.Combine(ApplicationPath, m_activeMergingBlock.UserList.Path);
            OutPutFileInfo targetFile =
                m_outPutFileInfoList.Find(s => s.FilePath == fileFullPath);
            if (targetFile != null)
            {
                // The GUID the dialog carries back picks the row, because unique_key is unique
                // within one load.
                DataRow[] updateDataRows = targetFile.Table.Select("unique_key = '" + selectedKey + "'");

                //データテーブルに入力された編集データを追加
                DataRow updateRow = updateDataRows[0];
                updateRow[KEY_COLUMN] = listViewControl.MergingBlock.Name;
                int fieldNum = 1;
                foreach (BlockItem inputItem in inputItemList)
                {
                    updateRow[COLUMN_BASE_NAME + fieldNum.ToString()] = inputItem.FieldValue;
                    fieldNum++;
                }
                listViewControl.LoadSettings();
            }

            m_editedFlag = true;
        }

        /// <summary>
        /// 編集ボタンのイベント
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">Click時のイベント引数</param>
        private void editButton_Click(object sender, RoutedEventArgs e)
        {
            StartEditDialog();
        }

        private void StartEditDialog()
        {
            try
            {
                LogWriter.Write(LogLevel.Log, "データの編集 Start",
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);

                TabItem tabItem = this.keyTabControl.SelectedItem as TabItem;
                MergingBlockItemControl listViewControl = tabItem.Content as MergingBlockItemControl;
                // Nothing opens unless the grid reports both a selected block and a selected key.
                MergingBlock currentMergingBuffers = listViewControl.GetSelectedMergingBlock();
                string selectedKey = listViewControl.GetSelectedEditKey();

                if (currentMergingBuffers == null || selectedKey == null) return;

                EditDialog dialog = new EditDialog();
                dialog.Owner = Window.GetWindow(this);
                dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

                dialog.DialogEditType = EditDialog.EditType.Edit;
                dialog.EditKey = selectedKey;
                dialog.ItemList = currentMergingBuffers.ItemList;
                string comment = string.IsNullOrEmpty(currentMergingBuffers.Comment) ? MergingSetting.Comment : currentMergingBuffers.Comment;
                dialog.Comment = comment;
                dialog.InputFixed += EditDialog_InputFixed;

                dialog.ShowDialog();

                LogWriter.Write(LogLevel.Log, "データの編集 End",
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("データの編集に失敗しました。", ex,
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);
                ShowErrorMessage("データの編集に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 削除ボタンのイベント
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">Click時のイベント引数</param>
        private void deleteButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LogWriter.Write(LogLevel.Log, "データの削除 Start",
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);

                TabItem tabItem = this.keyTabControl.SelectedItem as TabItem;
                MergingBlockItemControl listViewControl = tabItem.Content as MergingBlockItemControl;
                // Several selected rows can be deleted in one go. No selection returns before the
                // confirmation dialog.
                List<string> currentSelectKeyList = listViewControl.GetSelectedEditKeys();
                if (currentSelectKeyList == null || currentSelectKeyList.Count <= 0) return;

                if (MessageBox.Show("選択されたデータを削除します。よろしいですか？"
                                                        , CommonVariables.MessageTitle
                                                        , MessageBoxButton.YesNo
                                                        , MessageBoxImage.Question) == MessageBoxResult.No)
                    return;

                string fileFullPath = Path.Combine(ApplicationPath, m_activeMergingBlock.UserList.Path);
                OutPutFileInfo targetFile = m_outPutFileInfoList.Find(s => s.FilePath == fileFullPath);
                if (targetFile != null)
                {
                    foreach (string currentSelectKey in currentSelectKeyList)
                    {
                        // Rows are found by their GUID in unique_key, one lookup per selected key.
                        DataRow[] deleteItems = targetFile.Table.Select("unique_key = '" + currentSelectKey + "'");
                        DataRow deleteItem = deleteItems[0];
                        targetFile.Table.Rows.Remove(deleteItem);
                    }
                    // AcceptChanges marks every remaining row as Unchanged.
                    targetFile.Table.AcceptChanges();
                    listViewControl.LoadSettings();
                }

                m_editedFlag = true;

                LogWriter.Write(LogLevel.Log, "データの削除 End",
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("データの削除に失敗しました。", ex,
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);
                ShowErrorMessage("データの削除に失敗しました。", ex);
            }
        }

        #endregion 
        /// <summary>
        /// エラーメッセージ ShowErrorMessage
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="ex">例外</param>
        private void ShowErrorMessage(string message, Exception ex)
        {
            // If the message box itself fails, the original exception is logged together with the
            // message, so the error is still recorded.
            try
            {
                MessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message),
                                        CommonVariables.MessageTitle,
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Warning);
            }
            catch (Exception)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex,
                                         System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                                         System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }

        #region 追加できるかどうかの判定 IsAddableData
        /// <summary>
        /// 追加できるかどうかの判定
        /// </summary>
        /// <returns>追加可能かどうか</returns>
        private bool IsAddableData()
        {
            TabItem tabItem = this.keyTabControl.SelectedItem as TabItem;
            MergingBlockItemControl listViewControl = tabItem.Content as MergingBlockItemControl;

            // A Max of zero or less means no limit. With Max 3, two rows allow an add and three
            // rows refuse it.
            if (m_activeMergingBlock.Max <= 0) return true;  //最大数の設定が定義されていない場合は許可

            // The count comes from the tab's grid control, which LoadSettings refreshes after each
            // change.
            int currentItemNum = listViewControl.GetItemsCount();

            return m_activeMergingBlock.Max <= currentItemNum ? false : true;  //最大数以上の場合は許可しない
        }
        #endregion

        /// <summary>
        /// タブが切り替わった際のイベント
        /// </summary>
        /// <param name="sender">イベントのソース</param>
        /// <param name="e">切り替え時のイベント引数</param>
        private void keyTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                #region 選択されたブロック設定情報
                // Keeps m_activeMergingBlock set to the block of the selected tab, which the add,
                // edit, delete and limit code read. Failures here are logged and not shown.
                TabItem tabItem = this.keyTabControl.SelectedItem as TabItem;
                MergingBlockItemControl listViewControl = tabItem.Content as MergingBlockItemControl;
                m_activeMergingBlock = listViewControl.MergingBlock;
                #endregion
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("キーの切替処理に失敗しました。", ex,
                        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." +
                        System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
        }
        #endregion
    }
}
