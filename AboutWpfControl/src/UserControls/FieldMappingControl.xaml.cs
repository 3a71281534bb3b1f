/*
 * Builds a data grid that previews rows from an imported flat file and lets the user map each file
 * column to a library column. A combo box in each column header carries the mapping choice.
 * Initialize stores the plugin, the settings and the header dictionary, then builds the
 * saved-mapping combo, then builds the grid columns, then binds the rows, in that order. The user
 * can name the current header selections and save them as a set in the import dialog settings,
 * restore a saved set, or delete one through a context menu. Each save or delete serializes the
 * whole FileImportDialogSetting to a config file. GetMappingDictionary returns the final
 * library-to-file column mapping for the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Reflection;
using AboutPlugin;
using AboutUtil;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// FieldMappingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FieldMappingControl : UserControl
    {
        /// <summary>
        /// Exposes the same FileImportDialogSetting instance that Initialize received. Saving or
        /// deleting mapping sets changes its ColumnMappingSettings list in place, so the caller
        /// sees those changes.
        /// </summary>
        public FileImportDialogSetting DialogSetting
        {
            get { return m_fileImportDialogSetting; }
        }

        /// <summary>
        /// ビュー名と論理名の変換用辞書
        /// </summary>
        Dictionary<string, string> m_headerDictionary;
        /// <summary>
        /// アプリケーション
        /// </summary>
        IAboutPlugin m_application;
        /// <summary>
        /// アプリケーション設定
        /// </summary>
        ApplicationSettings m_applicationSettings;
        /// <summary>
        /// 取込みダイアログ設定
        /// </summary>
        FileImportDialogSetting m_fileImportDialogSetting;
        /// <summary>
        /// 列選択の有効化
        /// </summary>
        bool m_enabledColumnSelection;

        /// <summary>
        /// 取込みダイアログ設定ファイル名
        /// </summary>
        const string CONFIG_FILE_NAME = "fieldmappingdialog-settings.txt";

        /// <summary>
        /// コンボボックスの先頭アイテムタイトル
        /// </summary>
        const string COMBO_IGNORE_ITEM_TITLE = "<無視>";

        /// <summary>
        /// Tells InitializeMappingHistoryControl which item to select after it rebuilds the list,
        /// and whether the column headers should be refreshed as a result.
        /// </summary>
        enum MappingHistoryInitializeType
        {
            Initialize,
            Add,
            Remove,
            RemoveSelectedItem
        }

        public FieldMappingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        /// <param name="app"></param>
        /// <param name="headerDictionary"></param>
        /// <param name="dataList"></param>
        public void Initialize(IAboutPlugin app, bool enabledColumnSelection, FileImportDialogSetting setting, Dictionary<string, string> headerDictionary
            , List<AboutWpfControl.Workers.FlatFileData> dataList)
        {
            // The source string is built from reflection as "Namespace.Class.Method", the same
            // pattern every log call in this class uses.
            LogWriter.Write(LogLevel.info, "ファイルインポートコントロールの初期化を開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            m_application = app;
            m_headerDictionary = headerDictionary;

            // Stays null when the plugin does not implement IAboutProfile; in that case
            // CreateColumnSelectionItems returns null and the header combo boxes get no items.
            ApplicationSettings applicationSettings = null;

            // アプリケーション設定
            IAboutProfile businessProfile = app as IAboutProfile;
            if (businessProfile != null)
            {
                // A missing profile and a profile of the wrong type are reported as two different
                // exceptions, so the message shows which step failed.
                object profileObject = businessProfile.GetProfile("ApplicationSettings", this);
                if (profileObject == null)
                {
                    throw new Exception("アプリケーション設定プロファイルが取得出来ません。");
                }
                applicationSettings = profileObject as ApplicationSettings;
                if (applicationSettings == null)
                {
                    throw new Exception("アプリケーション設定が取得出来ません。");
                }
            }

            m_applicationSettings = applicationSettings;

            m_enabledColumnSelection = enabledColumnSelection;

            // Must be assigned before InitializeMappingHistoryControl runs, because that method
            // reads this field to decide whether the history combo is shown at all.
            m_fileImportDialogSetting = setting;

            // マッピング履歴のコンボボックス
            InitializeMappingHistoryControl(MappingHistoryInitializeType.Initialize);

            // Dictionaryを読んでDataGridの列を生成する
            InitializeControls(headerDictionary);

            // Rows are bound after the columns exist; each column reads its cell through the
            // indexer binding set up in CreateDataGridColumn.
            dataGridDetail.ItemsSource = dataList;

            LogWriter.Write(LogLevel.info, "ファイルインポートコントロールの初期化を完了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 選択状態のコンボボックスを再初期化する。
        /// </summary>
        void InitializeMappingHistoryControl(MappingHistoryInitializeType type, FileImportColumnMappingSetting selectSetting = null)
        {
            // When saving mappings is turned off, the whole history panel is collapsed and the
            // combo never gets a handler or items.
            if (m_fileImportDialogSetting == null || !m_fileImportDialogSetting.IsSavingColumnMapping)
            {
                dockMappingHistory.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }

            List<FileImportColumnMappingSetting> list = new List<FileImportColumnMappingSetting>();

            // The first entry, titled "do not restore", has null Mappings. Index 0 therefore
            // always means "no saved set", and menuDelete_IsVisibleChanged uses the null Mappings
            // to keep this entry from being deleted.
            FileImportColumnMappingSetting setting = new FileImportColumnMappingSetting();
            setting.Title = "復元しない";
            setting.Mappings = null;

            list.Add(setting);

            if (m_fileImportDialogSetting.ColumnMappingSettings != null)
            {
                list.AddRange(m_fileImportDialogSetting.ColumnMappingSettings);
            }
            // The SelectionChanged handler is detached while ItemsSource is replaced and the
            // selection is set, so these changes do not reapply mappings to the headers.
            // RemoveSelectedItem is the exception: the handler stays attached, so selecting index
            // 0 resets the headers once the active set has been deleted.
            bool isRemoveSelectedItem = type == MappingHistoryInitializeType.RemoveSelectedItem;
            if (!isRemoveSelectedItem)
            {
                comboMappingHistory.SelectionChanged -= new SelectionChangedEventHandler(comboMappingHistory_SelectionChanged);
            }
            // Assigning a new list instance can clear the current selection, which is why the
            // Remove case below checks for a negative index.
            comboMappingHistory.ItemsSource = list;

            switch (type)
            {
                case MappingHistoryInitializeType.Initialize:
                    // 1つ目の「復元しない」を初期選択にする。
                    comboMappingHistory.SelectedIndex = 0;
                    break;
                // selectSetting is the object that was just added to ColumnMappingSettings, so it
                // is one of the items in the new list and can be selected by reference.
                case MappingHistoryInitializeType.Add:
                    // 選択アイテムを指定する
                    comboMappingHistory.SelectedItem = selectSetting;
                    break;
                case MappingHistoryInitializeType.Remove:
                    // 未選択の場合は1つ目を選択する。
                    if (comboMappingHistory.SelectedIndex < 0)
                    {
                        comboMappingHistory.SelectedIndex = 0;
                    }
                    break;
                case MappingHistoryInitializeType.RemoveSelectedItem:
                    // 1つ目を選択する。
                    comboMappingHistory.SelectedIndex = 0;
                    break;
            }

            if (!isRemoveSelectedItem)
            {
                comboMappingHistory.SelectionChanged += new SelectionChangedEventHandler(comboMappingHistory_SelectionChanged);
            }
        }

        /// <summary>
        /// コントロールを初期化する
        /// </summary>
        void InitializeControls(Dictionary<string, string> headerDictionary)
        {
            // Both checks run before the grid is cleared, so a failed call leaves the existing
            // columns in place.
            if (m_application == null)
            {
                throw new Exception("書庫が読み込まれていません。");
            }
            if (m_application.Columns == null)
            {
                throw new Exception("書庫に列情報が見つかりません。");
            }

            dataGridDetail.Columns.Clear();

            int count = 1;
            // A single item list is built once and shared by every header combo; index 0 is the
            // ignore placeholder.
            List<ColumnItemData> columnList = CreateColumnSelectionItems();

            foreach (KeyValuePair<string, string> pair in headerDictionary)
            {
                DataGridTextColumn column = CreateDataGridColumn(pair.Key, pair.Value);
                if (column != null)
                {
                    dataGridDetail.Columns.Add(column);
                }
                // When column selection is on, the plain text header set by CreateDataGridColumn
                // is replaced by a combo box. Every later method finds mappings only through
                // combo-box headers.
                if (m_enabledColumnSelection)
                {
                    ComboBox combo = CreateColumnSelectionCombobox(pair.Key, pair.Value, columnList);
                    combo.VerticalAlignment = VerticalAlignment.Stretch;
                    combo.HorizontalAlignment = HorizontalAlignment.Stretch;
                    column.Header = combo;
                }

                count++;
            }
        }

        private ComboBox CreateColumnSelectionCombobox(string field, string header, List<ColumnItemData> list)
        {
            ComboBox combo = new ComboBox();
            // The early returns leave a combo box without Tag or items. UpdateColumnMapping and
            // GetMappingSettingFromView skip combos whose Tag is null.
            if (m_application.Columns == null)
            {
                return combo;
            }
            // Items show their Text property, and SelectedValue matches their Name property.
            // UpdateColumnMapping relies on this when it sets SelectedValue to a saved
            // LibraryColumn.
            combo.DisplayMemberPath = "Text";
            combo.SelectedValuePath = "Name";

            if (list == null)
            {
                return combo;
            }

            // The Tag keeps the file header text so UpdateColumnMapping can match it again later
            // by name.
            combo.Tag = header;
            // 設定をコンボボックスのアイテムを生成する
            combo.ItemsSource = list;

            // 列のヘッダ名で存在する場合は、選択する
            if (list.Any(s => s.Text == header))
            {
                combo.Text = header;
            }
            else
            {
                // 存在しない場合は、最初を選択しておく
                combo.SelectedIndex = 0;
            }

            return combo;
        }

        private List<ColumnItemData> CreateColumnSelectionItems()
        {
            // Both the field list from settings and the plugin's columns are needed; without
            // either one, null is returned and the combos stay empty.
            if (m_applicationSettings == null || m_applicationSettings.Sources == null)
            {
                return null;
            }

            if (m_application == null || m_application.Columns == null)
            {
                return null;
            }

            List<ColumnItemData> list = new List<ColumnItemData>();
            // The placeholder is always first, so SelectedIndex 0 means "ignore" in
            // GetMappingDictionary and UpdateColumnMapping.
            list.Add(new ColumnItemData(COMBO_IGNORE_ITEM_TITLE));

            // コントロールの選択肢が保存されていない場合は、既存のドキュメントからリストを生成する。
            if (m_fileImportDialogSetting == null
                || m_fileImportDialogSetting.Columns == null
                || m_fileImportDialogSetting.Columns.Count <= 0)
            {
                // アプリケーション設定に登録されたフィールド
                foreach (DocumentField field in m_applicationSettings.Sources[0].DefaultSetting.Fields)
                {
                    // ライブラリ管理者用フィールドを書庫の列属性から検索
                    ColumnItem col = m_application.Columns.Find(s => s.Name.Equals(field.Name, StringComparison.CurrentCultureIgnoreCase));

                    // 選択肢アイテムを生成してリストに追加
                    list.Add(new ColumnItemData(col, field));
                }
            }
            else
            {
                // 取込み設定に保存された列群
                foreach (ColumnItem column in m_fileImportDialogSetting.Columns)
                {
                    // ライブラリ管理者用フィールドをアプリケーション設定から検索
                    DocumentField field = m_applicationSettings.Sources[0].DefaultSetting.Fields.Find(s => s.Name.Equals(column.Name, StringComparison.CurrentCultureIgnoreCase));
                    if (field == null)
                    {
                        // A saved column with no matching field is logged as a warning and left
                        // out of the choices, instead of raising an error.
                        LogWriter.Write(LogLevel.warn, string.Format("列名が設定に見つかりません。列{0} は選択肢から除外されます。", column.Name), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    }
                    else
                    {
                        // 選択肢アイテムを生成してリストに追加
                        list.Add(new ColumnItemData(column, field));
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// DataGridColumnを生成する
        /// </summary>
        /// <param name="columnName"></param>
        /// <param name="viewName"></param>
        /// <returns></returns>
        private DataGridTextColumn CreateDataGridColumn(string columnName, string viewName)
        {
            // MinWidth and MaxWidth keep long file values from making a column wider than 400 or
            // narrower than 80.
            DataGridTextColumn dgTextColumn = new DataGridTextColumn();
            dgTextColumn.Header = viewName;
            dgTextColumn.MinWidth = 80;
            dgTextColumn.MaxWidth = 400;
            // The column name is "Column" plus the file key; GetFieldNameFromColumn removes this
            // prefix to recover the key. Example: key "Title" gives "ColumnTitle".
            dgTextColumn.SetValue(FrameworkElement.NameProperty, string.Format("Column{0}", columnName));

            if (!string.IsNullOrEmpty(columnName))
            {
                // Uses indexer binding syntax: key "Title" becomes path "[Title]". The binding is
                // OneWay, so edits in the grid never write back to the row data.
                dgTextColumn.Binding = new Binding(string.Format("[{0}]", columnName))
                {
                    Mode = BindingMode.OneWay
                };
                dgTextColumn.SortMemberPath = columnName;
            }

            return dgTextColumn;
        }

        /// <summary>
        /// エラーメッセージを表示する。
        /// </summary>
        /// <param name="message"></param>
        private void ShowErrorMessage(string message, Exception ex)
        {
            // A failure while showing the message is only logged, so error reporting never throws
            // back into the event handler that called it.
            try
            {
                AboutWpfControl.Dialogs.WPFCustomMessageBox.CustomMessageBox.Show(
                    string.Format("{0}\r\n\r\n{1}", message, ex.Message),
                    AboutUtil.CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception subEx)
            {
                LogWriter.WriteException("メッセージ表示エラー", subEx, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 列マッピングを取得する
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetMappingDictionary()
        {
            // Keys are library column names and values are file field names. Example: the file
            // column "ColumnA" mapped to library "Title" gives the entry "Title" → "A".
            Dictionary<string, string> mappingDictionary = new Dictionary<string, string>();

            foreach (DataGridColumn column in dataGridDetail.Columns)
            {
                object header = column.Header;

                if (!(header is ComboBox)) continue;

                ComboBox combo = header as ComboBox;
                // Index 0 is the ignore placeholder, and -1 means nothing is selected; columns in
                // either state are left out of the mapping.
                if (combo.SelectedIndex <= 0) continue;

                ColumnItemData columnItem = combo.SelectedItem as ColumnItemData;
                if (columnItem == null) continue;

                // 列の名前を取得
                string left = columnItem.Item == null ? columnItem.Text : columnItem.Item.Name;

                // 名称を取得
                string right = GetFieldNameFromColumn(column);

                // 追加
                if (!mappingDictionary.ContainsKey(left))
                    mappingDictionary.Add(left, right);
            }

            // Columns with plain text headers (column selection off) are all skipped, so the
            // result is empty in that case.
            return mappingDictionary;
        }

        /// <summary>
        /// 列情報から 「Column」部分を削除したのフィールド名を取得する。
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        string GetFieldNameFromColumn(DataGridColumn column)
        {
            // カラムの名前(定義された論理名)を取得
            string name = column.GetValue(FrameworkElement.NameProperty).ToString();
            // 「Column」の文字数以下の場合はそのまま返す
            if (name.Length <= 5)
            {
                // Shorter names are returned unchanged. Names of exactly six characters ("Column"
                // for an empty key) reach Substring(6) and give an empty string.
                return name;
            }

            // カラム名の先頭で「Column」までを取得し除去して値を返す
            return name.Substring(6);
        }

        /// <summary>
        /// 各列のコンボボックスの選択を、指定した保存済みのマッピングに更新する。
        /// nullの場合は列名と同名の項目を選択する。
        /// </summary>
        /// <param name="mappings"></param>
        private void UpdateColumnMapping(List<FileImportColumnMapping> mappings)
        {
            // 履歴を更新
            foreach (DataGridColumn column in dataGridDetail.Columns)
            {
                // Each column is handled in its own try block, so a failure on one header is
                // logged and the remaining headers are still updated.
                object header = column.Header;

                try
                {
                    ComboBox combo = header as ComboBox;
                    if (combo == null) continue;

                    if (combo.Tag == null) continue;

                    // headerName is the file's display header saved in Tag; fieldName is the file
                    // key without its prefix. The two paths below use different ones.
                    string headerName = combo.Tag.ToString();
                    string fieldName = GetFieldNameFromColumn(column);

                    // 指定したマッピングセットがない場合（復元しないなど）
                    if (mappings == null)
                    {
                        // With no saved set, this repeats the header-name matching that
                        // CreateColumnSelectionCombobox does on creation, so the headers return to
                        // their initial state.
                        if (combo.ItemsSource == null)
                        {
                            continue;
                        }
                        List<ColumnItemData> list = combo.ItemsSource as List<ColumnItemData>;
                        if (list == null)
                        {
                            continue;
                        }
                        if (list.Any(s => s.Text == headerName))
                        {
                            combo.Text = headerName;
                        }
                        else
                        {
                            combo.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // A saved set is matched by file key. An entry with an empty LibraryColumn
                        // (saved from an ignored column) or a missing entry falls back to the
                        // placeholder.
                        FileImportColumnMapping mapping = mappings.Find(s => s.FileColumn == fieldName);
                        if (mapping != null && !string.IsNullOrEmpty(mapping.LibraryColumn))
                        {
                            // The value is compared with each item's Name through
                            // SelectedValuePath. If no item has that Name, the combo is left with
                            // no selection.
                            combo.SelectedValue = mapping.LibraryColumn;
                        }
                        else
                        {
                            combo.SelectedIndex = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException("保存した選択状態の復元に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
            }
        }

        #region イベントハンドラ

        /// <summary>
        /// 選択状態コンボボックスの選択アイテムが変更された。
        /// </summary>
        void comboMappingHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // If the selected value is not a mapping list, mappings stays null and the headers
                // are reset to header-name matching.
                List<FileImportColumnMapping> mappings = null;

                if (comboMappingHistory.SelectedValue != null)
                {
                    mappings = comboMappingHistory.SelectedValue as List<FileImportColumnMapping>;
                }

                UpdateColumnMapping(mappings);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("保存した選択状態の復元に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("保存した選択状態の復元に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 選択状態保存を押下
        /// </summary>
        private void linkSaveMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 入力ダイアログの初期化
                Dialogs.SimpleTextDialog dialog = new Dialogs.SimpleTextDialog();

                // Setting the owner keeps the input dialog centered over, and modal to, the window
                // that hosts this control.
                dialog.Owner = Window.GetWindow(this);
                dialog.WindowTitle = "選択状態の保存";
                dialog.InputTitle = "保存名";
                dialog.Description = "選択状態を保存する名前を入力してください。";
                // IsCheckEmptyInput is turned on so the dialog does not accept an empty title.
                dialog.IsCheckEmptyInput = true;

                bool? rc = dialog.ShowDialog();
                // ShowDialog returns a nullable bool; only an explicit true saves, so cancel and
                // close both do nothing.
                if (rc == true)
                {
                    string title = dialog.InputString;
                    AddAndSaveMappingSetting(title);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("選択状態の保存に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("選択状態の保存に失敗しました。", ex);
            }
        }

        private void AddAndSaveMappingSetting(string title)
        {
            // Returns quietly when saving is disabled; the history panel is collapsed in that
            // case, so this path is not normally reached.
            if (m_fileImportDialogSetting == null
                || !m_fileImportDialogSetting.IsSavingColumnMapping)
            {
                return;
            }

            // 選択状態の履歴リストを初期化
            if (m_fileImportDialogSetting.ColumnMappingSettings == null)
            {
                m_fileImportDialogSetting.ColumnMappingSettings = new List<FileImportColumnMappingSetting>();
            }
            else
            {
                // 他に同名がないか検索
                FileImportColumnMappingSetting findSetting = m_fileImportDialogSetting.ColumnMappingSettings.Find(s => s.Title.Equals(title, StringComparison.CurrentCultureIgnoreCase));
                if (findSetting != null)
                {
                    if (Dialogs.WPFCustomMessageBox.CustomMessageBox.Show(
                        string.Format("{0} は既に登録されています。上書きしますか？", findSetting.Title),
                        AboutUtil.CommonVariables.MessageTitle,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    // 既存ならば削除しておく
                    m_fileImportDialogSetting.ColumnMappingSettings.Remove(findSetting);
                }
            }

            // 新規にマッピング設定を生成して取込みセット一覧に追加
            FileImportColumnMappingSetting newSetting = GetMappingSettingFromView();
            newSetting.Title = title;
            m_fileImportDialogSetting.ColumnMappingSettings.Add(newSetting);

            // 取込み設定を保存
            SaveDialogSetting(m_fileImportDialogSetting);

            // The new set becomes the selected history item. The handler is detached during this
            // step, so the headers, which already match it, are not reapplied.
            InitializeMappingHistoryControl(MappingHistoryInitializeType.Add, newSetting);
        }

        // 取込み設定の保存
        private void SaveDialogSetting(FileImportDialogSetting setting)
        {
            // 設定ファイルにシリアル化して保存
            m_application.ConfigManager.Serialize(typeof(FileImportDialogSetting), CONFIG_FILE_NAME, setting);

            LogWriter.Write(LogLevel.warn, "取込み設定を保存しました。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        // 画面表示中のマッピング設定を取得する。
        private FileImportColumnMappingSetting GetMappingSettingFromView()
        {
            FileImportColumnMappingSetting mappingSetting = new FileImportColumnMappingSetting();

            List<FileImportColumnMapping> mappings = new List<FileImportColumnMapping>();

            foreach (DataGridColumn column in dataGridDetail.Columns)
            {
                object header = column.Header;

                ComboBox combo = header as ComboBox;
                if (combo == null) continue;

                // Only combos that were given choices carry a Tag, so combos without items are not
                // saved.
                if (combo.Tag == null) continue;

                ColumnItemData columnItem = combo.SelectedItem as ColumnItemData;
                if (columnItem == null) continue;

                FileImportColumnMapping mapping = new FileImportColumnMapping();
                mapping.FileColumn = GetFieldNameFromColumn(column);
                // Items without an Item, such as the ignore placeholder, store an empty
                // LibraryColumn; UpdateColumnMapping reads that as "select index 0".
                mapping.LibraryColumn = columnItem.Item == null ? string.Empty : columnItem.Item.Name;

                mappings.Add(mapping);
            }

            mappingSetting.Mappings = mappings;
            return mappingSetting;
        }

        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_fileImportDialogSetting.ColumnMappingSettings == null)
                {
                    // 削除する対象がない場合は何もせず処理を終了する。
                    return;
                }

                if (e.Source == null)
                {
                    return;
                }

                // The routed event source is the clicked MenuItem, and its parent ContextMenu
                // leads back to the history entry the menu was opened on.
                MenuItem menuItem = e.Source as MenuItem;
                if (menuItem == null || menuItem.Parent == null)
                {
                    return;
                }

                // The entry is found through the menu's placement target and its DataContext, not
                // through the combo's selection, so it can differ from the selected item.
                FileImportColumnMappingSetting setting = GetColumnMappingSettingByContextMenu(menuItem.Parent as ContextMenu);
                if (setting == null)
                {
                    LogWriter.Write(LogLevel.warn, "選択状態の削除対象が取得できません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }

                if (Dialogs.WPFCustomMessageBox.CustomMessageBox.Show(
                    string.Format("{0} を削除します。よろしいですか？", setting.Title),
                    AboutUtil.CommonVariables.MessageTitle,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                // 現在の選択状態のコンボボックスの項目が選択されているかチェック
                bool isEqual = false;
                // Whether the deleted entry is the selected one is decided before removal, because
                // the list is rebuilt right after.
                if (comboMappingHistory.SelectedItem != null)
                {
                    isEqual = setting.Equals(comboMappingHistory.SelectedItem as FileImportColumnMappingSetting);
                }

                // リストから削除する。
                m_fileImportDialogSetting.ColumnMappingSettings.Remove(setting);

                // 取込み設定を保存
                SaveDialogSetting(m_fileImportDialogSetting);

                // Deleting the active set leaves the handler attached, so selecting index 0 resets
                // the headers. Deleting any other set keeps the current selection without touching
                // the headers.
                InitializeMappingHistoryControl(isEqual ? MappingHistoryInitializeType.RemoveSelectedItem : MappingHistoryInitializeType.Remove);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("保存した選択状態の削除に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("保存した選択状態の削除に失敗しました。", ex);
            }
        }
        #endregion
        
        private FileImportColumnMappingSetting GetColumnMappingSettingByContextMenu(ContextMenu menu)
        {
            // Returns null at each step where the chain from menu to target element to DataContext
            // breaks, so callers only need a single null check.
            if (menu == null || menu.PlacementTarget == null)
            {
                return null;
            }

            UIElement element = menu.PlacementTarget;
            if (element == null)
            {
                // 何もしない
                return null;
            }

            FrameworkElement fElement = element as FrameworkElement;
            if (fElement == null)
            {
                // 何もしない
                return null;
            }

            FileImportColumnMappingSetting setting = fElement.DataContext as FileImportColumnMappingSetting;
            if (setting == null)
            {
                return null;
            }

            return setting;
        }

        private void menuDelete_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Runs only when the menu is becoming visible; the hide event is ignored.
                if ((bool)e.NewValue == false)
                {
                    return;
                }

                ContextMenu menu = sender as ContextMenu;

                FileImportColumnMappingSetting setting = GetColumnMappingSettingByContextMenu(menu);

                // 選択肢が存在しない場合は折りたたみます。
                if (setting == null || setting.Mappings == null)
                {
                    // A null menu throws here, and the empty catch below swallows it, so
                    // visibility handling never raises an error in the UI.
                    menu.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    menu.Visibility = System.Windows.Visibility.Visible;
                }
            }
            catch
            { }
        }
    }
}
