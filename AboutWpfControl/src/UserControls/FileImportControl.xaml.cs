/*
 * Hosts a file-import panel: the user picks or drops a CSV, TXT, XLS or XLSX file, sets reader
 * options in a dialog, and sees a preview grid whose column headers can become combo boxes that
 * map file columns to library fields. Initialize must run first, since it stores the plugin, its
 * ApplicationSettings profile and the dialog setting that later steps read. StartPreview keeps the
 * FlatFileReader it created, and GetImportResult reads the same file through it again to turn
 * every row into a FileSystemDocument. Named column mappings can be saved, restored and deleted
 * through a history combo, and each save or delete is written back to a config file through the
 * plugin's ConfigManager.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using AboutUtil;
using AboutPlugin;
using AboutWpfControl.Workers;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// FileImportControl.xaml の相互作用ロジック
    /// </summary>
    public partial class FileImportControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Tells InitializeMappingHistoryControl why the history list is being rebuilt, so it can
        /// pick the selection afterwards and decide whether the SelectionChanged handler may fire
        /// during the rebuild.
        /// </summary>
        private enum MappingHistoryInitializeType
        {
            Initialize,
            Add,
            Remove,
            RemoveSelectedItem
        }
        /// <summary>
        /// ユーザーが定義した取込み設定
        /// </summary>
        public FileImportDialogSetting DialogSetting
        {
            get { return m_fileImportDialogSetting; }
        }
        /// <summary>
        /// プレビュー中のファイルの取込みレコード数
        /// </summary>
        public int LastPreviewdFileCount
        {
            // Falls back to 0 both before any preview and when the reader gave no record count, so
            // callers never have to deal with a null.
            get 
            {
                if (m_lastPreviewedFileResult == null)
                {
                    return 0;
                }
                else
                {
                    if (m_lastPreviewedFileResult.RecordCount.HasValue)
                    {
                        return m_lastPreviewedFileResult.RecordCount.Value;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
        }
        /// <summary>
        /// 最後にプレビューしたファイルの読込み結果
        /// </summary>
        public FlatFileReadResult LastPreviewedFileResult
        {
            get
            {
                return m_lastPreviewedFileResult;
            }
        }
        /// <summary>
        /// Set by StartPreview and reused by GetImportResult, so the import reads the file that was
        /// last previewed, with the reader options chosen at that time.
        /// </summary>
        private FlatFileReader m_previewedFlatFileReader = null;
        /// <summary>
        /// Kept so that LastPreviewdFileCount and LastPreviewedFileResult can report on the current
        /// preview; LoadData replaces it on every preview.
        /// </summary>
        private FlatFileReadResult m_lastPreviewedFileResult = null;
        private IAboutPlugin m_application;
        /// <summary>
        /// Stays null when the plugin does not implement IAboutProfile; CreateColumnSelectionItems
        /// then returns null and the header combos get no items.
        /// </summary>
        private ApplicationSettings m_applicationSettings = null;

        //ユーザーが前回取込みに使用した設定
        private FileImportDialogSetting m_fileImportDialogSetting = null;
        /// <summary>
        /// When true, the grid headers become field-selection combos and GetImportResult maps
        /// fields from them; when false, the file's own header names become the field names.
        /// </summary>
        private bool m_enabledColumnSelection = false;

        /// <summary>
        /// Name of the file that SaveDialogSetting serializes the whole FileImportDialogSetting to,
        /// saved mappings included.
        /// </summary>
        private const string CONFIG_FILE_NAME = "fileimportdialog-settings.txt";

        /// <summary>
        /// Title of the item at index 0 of every header combo; GetImportResult treats index 0 as
        /// "do not import this column".
        /// </summary>
        private const string COMBO_IGNORE_ITEM_TITLE = "<無視>";

        #region 初期化メソッド
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileImportControl()
        {
            // The mapping area, import-method selector and both count panels stay hidden until
            // Initialize or a preview finds that they apply.
            InitializeComponent();

            //初期状態では非表示にする
            this.gridMapping.Visibility = Visibility.Collapsed;
            this.stackImportMethod.Visibility = Visibility.Collapsed;
            this.dockRecordCount.Visibility = Visibility.Collapsed;
            this.stackFileRecordCount.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="app"></param>
        /// <param name="enabledColumnSelection"></param>
        /// <param name="setting"></param>
        public void Initialize(
            IAboutPlugin app,
            bool enabledColumnSelection,
            FileImportDialogSetting setting)
        {

            // Must be called before any preview or import, because the other methods read
            // m_application, m_applicationSettings and m_fileImportDialogSetting, which are set
            // here.
            LogWriter.Write(LogLevel.Info, "ファイルインポートコントロールの初期化を開始",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));

            m_application = app;

            //アプリケーションの設定を取得
            ApplicationSettings appSettings = null;
            // The settings profile is looked up only when the plugin also implements
            // IAboutProfile; a profile that is missing or of the wrong type throws and stops
            // initialization.
            IAboutProfile m_profile = m_application as IAboutProfile;
            if (m_profile != null)
            {
                object profile = m_profile.GetProfile("ApplicationSettings", this);
                if (profile == null)
                {
                    throw new Exception("アプリケーション設定プロファイルが取得出来ません。");
                }
                appSettings = profile as ApplicationSettings;
                if (appSettings == null)
                {
                    throw new Exception("アプリケーション設定が取得出来ません。");
                }
            }
            m_applicationSettings = appSettings;

            m_enabledColumnSelection = enabledColumnSelection;

            m_fileImportDialogSetting = setting;

            // The order matters: InitializeImportMethodSelector can throw when no unique fields
            // are set, and in that case the record-count panel below is never set up.
            InitializeMappingHistoryControl(MappingHistoryInitializeType.Initialize);

            //取込み方法の設定
            InitializeImportMethodSelector();

            //取込み件数情報の設定
            InitializeRecordCountControl();

            LogWriter.Write(LogLevel.Info, "ファイルインポートコントロールの初期化を完了",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 更新取込みか新規作成取込みかを返す
        /// </summary>
        /// <returns></returns>
        public bool GetCreateMode()
        {
            // True means the overwrite radio is checked, so a new import is created; any other
            // state, the update radio included, gives false.
            if (radioImportMethodOverwrite.IsChecked == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 読み込んだファイルから取込み結果を作成する
        /// </summary>
        /// <returns></returns>
        public FileImportResult GetImportResult()
        {
            // The import-method values are copied only when the dialog setting has an
            // ImportMethodSetting; without one the result is always in create mode and has no
            // unique fields or limit.
            FileImportResult importResult = new FileImportResult();

            //取込み方法の設定がある場合は、更新に使用する情報をセットする
            bool hasImportMethodSetting = m_fileImportDialogSetting != null
                && m_fileImportDialogSetting.ImportMethodSetting != null;
            if (hasImportMethodSetting)
            {
                importResult.UniqueLibraryFields = m_fileImportDialogSetting.ImportMethodSetting.UniqueLibraryFields;
                importResult.ImportLimitCount = m_fileImportDialogSetting.ImportLimitCount;
                importResult.CreateMode = GetCreateMode();
            }
            else
            {
                importResult.CreateMode = true;
            }

            //フィールド名とファイルの列名の対応
            Dictionary<string, string> fieldMap = new Dictionary<string, string>();
            List<IAboutDocument> docs = new List<IAboutDocument>();

            // A preview must have run first, since the documents come from the reader that
            // StartPreview created.
            if (m_previewedFlatFileReader == null)
            {
                throw new Exception("ファイルが読み込まれていません。");
            }

            // The start row is read from the text box when the import runs, so a bad value throws
            // here instead of at preview time.
            int startRow = GetStartRow();
            FlatFileReadResult readResult = m_previewedFlatFileReader.ReadFile(0, startRow);
            if (readResult == null)
            {
                throw new Exception("ファイルが読み込めません。");
            }

            // The keys of fieldMap are field names and its values are row keys of the form
            // ColumnN. These keys match the "[ColumnN]" bindings that CreateDataGridColumn gives
            // the grid.
            if (m_enabledColumnSelection)
            {
                //列ごとに選択されたフィールドを対応付ける
                int columnIndex = 0;
                // columnIndex grows for every grid column, combo or not, so it stays in step with
                // the 1-based ColumnN names. For example, if column 1 is set to the ignore item
                // and column 2 selects a field named Title, the map gets Title → Column2.
                foreach (System.Windows.Controls.DataGridColumn col in dataGridDetail.Columns)
                {
                    ComboBox cb = col.Header as ComboBox;
                    // SelectedIndex 0 is the ignore item added by CreateColumnSelectionItems, so
                    // only real field choices are mapped.
                    if (cb != null && cb.SelectedIndex > 0)
                    {
                        ColumnItemData item = cb.SelectedItem as ColumnItemData;
                        if (item != null)
                        {
                            // The field name comes from the item's Item when one is present and
                            // from its Text otherwise. When two columns pick the same field, only
                            // the first of them is kept.
                            string fieldName = item.Item == null ? item.Text : item.Item.Name;
                            if (fieldMap.ContainsKey(fieldName) == false)
                            {
                                fieldMap.Add(fieldName, string.Format("Column{0}", columnIndex + 1));
                            }
                        }
                    }
                    columnIndex++;
                }
            }
            else
            {
                //ファイルのヘッダ名をそのままフィールド名にする
                int headerIndex = 0;
                // A header that repeats is renamed "dummy" plus its 0-based position, so every
                // column still gets a key. For example, headers A, B, A give A → Column1, B →
                // Column2 and dummy2 → Column3.
                foreach (string header in readResult.Headers)
                {
                    string fieldName = header;
                    if (fieldMap.ContainsKey(header))
                    {
                        LogWriter.Write(LogLevel.Debug, "重複するヘッダ行はスキップします。",
                            string.Format("{0}.{1}",
                                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                                System.Reflection.MethodInfo.GetCurrentMethod().Name));
                        fieldName = "dummy" + headerIndex.ToString();
                    }
                    fieldMap.Add(fieldName, string.Format("Column{0}", headerIndex + 1));
                    headerIndex++;
                }
            }

            //読み込んだ行からドキュメントを作成する
            foreach (FlatFileData data in readResult.DataList)
            {
                // One document is built per data row. A map entry whose row value is null adds no
                // field, so documents can differ in which fields they hold.
                FileSystemDocument doc = new FileSystemDocument();
                foreach (KeyValuePair<string, string> pair in fieldMap)
                {
                    string value = data[pair.Value];
                    if (value != null)
                    {
                        doc.Add(new FileSystemField(pair.Key, value,
                            DocumentField.FieldStore.Yes, DocumentField.FieldIndex.Tokenized));
                    }
                }
                docs.Add(doc);
            }

            importResult.ImportDocs = docs;
            return importResult;
        }

        /// <summary>
        /// 取込みの記録件数と書庫の制限件数を表示する
        /// </summary>
        private void InitializeRecordCountControl()
        {
            // The limit and recorded counts are shown only when there is a dialog setting, its
            // ImportLimitCount is positive and the plugin has an IndexManager; otherwise the panel
            // stays collapsed.
            if (m_fileImportDialogSetting == null)
            {
                return;
            }

            if (m_fileImportDialogSetting.ImportLimitCount <= 0)
            {
                return;
            }

            if (m_application == null || m_application.IndexManager == null)
            {
                return;
            }

            //取込み制限件数を表示
            this.dockRecordCount.Visibility = Visibility.Visible;
            // "N0" puts in group separators and drops decimals, so a limit of 12345 shows as
            // "12,345件" under a culture that uses commas.
            this.textLimitCount.Text = string.Format("{0}件", m_fileImportDialogSetting.ImportLimitCount.ToString("N0"));
            //記録件数を表示
            this.textRecordedCount.Text = string.Format("{0}件", m_application.IndexManager.NumDocs.ToString("N0"));
        }
        /// <summary>
        /// 更新取込みか新規作成取込みかを選択する入力欄の初期化
        /// </summary>
        private void InitializeImportMethodSelector()
        {
            // Without an ImportMethodSetting the selector stays hidden, and GetImportResult then
            // always uses create mode.
            if (m_fileImportDialogSetting == null || m_fileImportDialogSetting.ImportMethodSetting == null)
            {
                return;
            }

            //取込み方法の入力欄を有効化
            this.stackImportMethod.Visibility = Visibility.Visible;


            //ユニークフィールドの設定を確認して、未設定の場合はexception
            if (m_fileImportDialogSetting.ImportMethodSetting.UniqueLibraryFields == null
                || m_fileImportDialogSetting.ImportMethodSetting.UniqueLibraryFields.Count <= 0)
            {
                // Update imports need at least one unique field to match records on, so an empty
                // or null list stops Initialize with an exception.
                throw new Exception("更新に使用するユニークフィールドが指定されていません。");
            }

            if (m_fileImportDialogSetting.ImportMethodSetting.IsDefaultImportMethodUpdating)
            {
                this.radioImportMethodUpdate.IsChecked = true;
            }
            else
            {
                this.radioImportMethodOverwrite.IsChecked = true;
            }
        }
        #endregion

        #region 列マッピング保存履歴の初期化
        /// <summary>
        /// 列設定を呼び出す
        /// </summary>
        /// <param name="type"></param>
        /// <param name="selectSetting"></param>
        private void InitializeMappingHistoryControl(
            MappingHistoryInitializeType type, FileImportColumnMappingSetting selectSetting = null)
        {
            //選択状態保存が無効な場合は非表示にする
            if (m_fileImportDialogSetting == null || m_fileImportDialogSetting.IsSavingColumnMapping == false)
            {
                // When saving mappings is off, the whole history row is hidden and the combo is
                // never filled, so its SelectionChanged handler never runs.
                this.dockMappingHistory.Visibility = System.Windows.Visibility.Collapsed;
                return;
            }


            //選択状態保存が有効な場合

            //記録一覧をコンボにセット
            List<FileImportColumnMappingSetting> settingList =
                new List<FileImportColumnMappingSetting>();
            //デフォルトを追加
            FileImportColumnMappingSetting dItem = new FileImportColumnMappingSetting();
            // The "do not restore" entry is always first. Its null Mappings tells
            // UpdateColumnMapping to reset the combos, and it tells menuDelete_IsVisibleChanged to
            // hide the delete menu for it.
            dItem.Title = "復元しない";
            dItem.Mappings = null;
            settingList.Add(dItem);

            if (m_fileImportDialogSetting.ColumnMappingSettings != null)
            {
                // Saved entries follow the default in stored order, so index 0 is always the
                // default entry.
                settingList.AddRange(m_fileImportDialogSetting.ColumnMappingSettings);
            }

            //選択変更イベントを一時的に解除
            bool isRemoveSelectedItem = (type == MappingHistoryInitializeType.RemoveSelectedItem);
            // Detaching the handler stops the rebind and selection below from re-applying a
            // mapping to the grid. RemoveSelectedItem leaves it attached on purpose, so that the
            // jump to index 0 resets the grid combos to their defaults.
            if (isRemoveSelectedItem == false)
            {
                // Removing the handler before adding it back at the end means it ends up
                // subscribed once, whether or not it was attached before.
                this.comboMappingHistory.SelectionChanged -= new SelectionChangedEventHandler(comboMappingHistory_SelectionChanged);
            }

            //バインドする値を更新する
            this.comboMappingHistory.ItemsSource = settingList;

            //デフォルト値を選択する。
            switch (type)
            {
                case MappingHistoryInitializeType.Initialize:
                    //最初の１個めを選択する
                    this.comboMappingHistory.SelectedIndex = 0;
                    break;
                // selectSetting is the entry just added. Because the handler is detached,
                // selecting it does not re-apply mappings that already match the grid.
                case MappingHistoryInitializeType.Add:
                    //対象を選択する
                    this.comboMappingHistory.SelectedItem = selectSetting;
                    break;
                // Deleting an entry that was not selected can leave the combo with no selection
                // after the rebind, so the default entry is chosen in that case.
                case MappingHistoryInitializeType.Remove:
                    //該当がなければ、最初の1個めを選択する
                    if (this.comboMappingHistory.SelectedIndex < 0)
                    {
                        this.comboMappingHistory.SelectedIndex = 0;
                    }
                    break;
                case MappingHistoryInitializeType.RemoveSelectedItem:
                    //最初の1個めを選択する
                    this.comboMappingHistory.SelectedIndex = 0;
                    break;
            }

            //選択変更イベントを再登録
            if (isRemoveSelectedItem == false)
            {
                // Adds the handler back only on the paths that removed it, so the handler is not
                // subscribed twice.
                this.comboMappingHistory.SelectionChanged += new SelectionChangedEventHandler(comboMappingHistory_SelectionChanged);
            }
        }
        /// <summary>
        /// 設定から履歴の該当項目を読み込んで、選択状態にする
        /// </summary>
        /// <param name="mappings"></param>
        private void UpdateColumnMapping(List<FileImportColumnMapping> mappings)
        {
            //DataGridの列にある選択コンボを順に選択していく
            foreach (System.Windows.Controls.DataGridColumn col in dataGridDetail.Columns)
            {
                // Each column is handled on its own inside try, so a failure on one column is
                // logged and the rest are still restored.
                object columnObj = col.Header;

                try
                {

                    if (!(columnObj is ComboBox))
                    {
                        continue;
                    }

                    ComboBox cb = columnObj as ComboBox;
                    if (cb == null)
                    {
                        continue;
                    }

                    //cb.Tagに付与されている文字列がファイルの列名
                    if (cb.Tag == null)
                    {
                        continue;
                    }

                    // The Tag holds the file's header text set by CreateColumnSelectionCombobox.
                    // Combos built without an item list have no Tag and are skipped.
                    string cbHeader = cb.Tag.ToString();

                    // A null list comes from the "do not restore" entry. Each combo then goes back
                    // to the choice CreateColumnSelectionCombobox would make: the field whose Text
                    // equals the header, or else the ignore item.
                    if (mappings == null)
                    {
                        //復元しない(nullがくる)場合は、初期状態の項目を選択する
                        if (cb.ItemsSource == null)
                        {
                            continue;
                        }
                        List<ColumnItemData> binds = cb.ItemsSource as List<ColumnItemData>;
                        if (binds == null)
                        {
                            continue;
                        }

                        //表示しているビューの列名がリストに該当する場合は選択する
                        if (binds.Any(s => s.Text == cbHeader))
                        {
                            cb.SelectedValue = cbHeader;
                        }
                        else
                        {
                            //表示しているビューの列名に該当しない場合は0番目を選択する
                            cb.SelectedIndex = 0;
                        }
                    }
                    else
                    {
                        // Saved mappings are matched to combos by file header text. Combos with no
                        // saved entry keep their current choice, and saved entries with no
                        // matching header are ignored.
                        FileImportColumnMapping map = mappings.Find(s => s.FileColumn == cbHeader);
                        if (map != null)
                        {
                            // SelectedValuePath is "Text", so this selects the item whose Text
                            // equals the saved LibraryColumn. If no item has that Text, the choice
                            // does not follow the saved value.
                            cb.SelectedValue = map.LibraryColumn;
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException(
                        "保存した選択状態の復元に失敗しました。", ex,
                        string.Format("{0}.{1}",
                            System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                            System.Reflection.MethodInfo.GetCurrentMethod().Name));
                }
            }
        }

        /// <summary>
        /// 表示中のコンボボックスの選択状態を名前を付けて保存する
        /// </summary>
        /// <param name="title"></param>
        private void AddAndSaveMappingSetting(string title)
        {
            // Does nothing when saving mappings is off; the history UI is hidden in that case as
            // well.
            if (m_fileImportDialogSetting == null || m_fileImportDialogSetting.IsSavingColumnMapping == false)
            {
                return;
            }

            if (m_fileImportDialogSetting.ColumnMappingSettings == null)
            {
                m_fileImportDialogSetting.ColumnMappingSettings = new List<FileImportColumnMappingSetting>();
            }
            else
            {
                // Titles are compared with current-culture rules, ignoring case, so "Default" and
                // "default" count as the same entry. Agreeing to overwrite removes the old entry,
                // and the new one is then appended at the end of the list.
                FileImportColumnMappingSetting existingSetting =
                   m_fileImportDialogSetting.ColumnMappingSettings.Find(s =>
                       s.Title.Equals(title, StringComparison.CurrentCultureIgnoreCase));

                if (existingSetting != null)
                {
                    if (Dialogs.WPFCustomMessageBox.CustomMessageBox.Show(string.Format("{0} は既に登録されています。上書きしますか？",
                        existingSetting.Title), CommonVariables.MessageTitle,
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {

                        // Answering No leaves both the stored list and the config file as they
                        // were.
                        return;
                    }

                    m_fileImportDialogSetting.ColumnMappingSettings.Remove(existingSetting);
                }
            }

            //画面表示中のUIから現在の列設定を取得する
            FileImportColumnMappingSetting setting = GetMappingSettingFromView();
            // The title is set here because GetMappingSettingFromView leaves it blank.
            setting.Title = title;

            // The stored list is changed before it is serialized, so the file written next already
            // holds the new entry.
            m_fileImportDialogSetting.ColumnMappingSettings.Add(setting);

            //設定を保存する
            SaveDialogSetting(m_fileImportDialogSetting);

            //設定状態一覧の初期化
            InitializeMappingHistoryControl(MappingHistoryInitializeType.Add, setting);
        }
        /// <summary>
        /// 設定を保存する
        /// </summary>
        /// <param name="setting"></param>
        private void SaveDialogSetting(FileImportDialogSetting setting)
        {
            // Writes the whole dialog setting, not only the mappings, to CONFIG_FILE_NAME, using
            // the plugin's ConfigManager.
            m_application.ConfigManager.Serialize(typeof(FileImportDialogSetting), CONFIG_FILE_NAME, setting);
            LogWriter.Write(LogLevel.Debug, "取込み設定を保存しました。",
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 表示中の項目から選択状態を取得する
        /// </summary>
        /// <returns></returns>
        private FileImportColumnMappingSetting GetMappingSettingFromView()
        {
            // Saves one mapping for each header combo that has a Tag and a selected item, the
            // ignore item included, so restoring a saved set also restores "ignore" choices.
            FileImportColumnMappingSetting setting = new FileImportColumnMappingSetting();
            //タイトルは別の値使用する

            List<FileImportColumnMapping> mapppings = new List<FileImportColumnMapping>();
            //DataGridの列にある選択コンボを順に選択していく
            foreach (System.Windows.Controls.DataGridColumn col in dataGridDetail.Columns)
            {
                object columnObj = col.Header;

                if (columnObj is ComboBox)
                {
                    ComboBox cb = columnObj as ComboBox;
                    if (cb != null)
                    {
                        //Tagに付与されている文字列がファイルの列名
                        if (cb.Tag != null)
                        {
                            ColumnItemData item = cb.SelectedItem as ColumnItemData;
                            if (item != null)
                            {
                                FileImportColumnMapping map = new FileImportColumnMapping();
                                map.FileColumn = cb.Tag.ToString();
                                // Stores the item's Text, which is the value that
                                // UpdateColumnMapping later selects through SelectedValuePath.
                                map.LibraryColumn = item.Text;
                                mapppings.Add(map);
                            }
                        }
                    }
                }
            }
            setting.Mappings = mapppings;

            return setting;
        }
        #endregion

        #region 列選択
        /// <summary>
        /// コンボボックス(列選択)
        /// </summary>
        /// <param name="header"></param>
        /// <param name="list"></param>
        /// <returns></returns>
        private ComboBox CreateColumnSelectionCombobox(
            string header, List<ColumnItemData> list)
        {
            // If the plugin has no columns, or there is no item list, an empty untagged combo is
            // returned. Such a combo is skipped by save, restore and import.
            ComboBox cb = new ComboBox();
            if (m_application.Columns == null)
            {
                return cb;
            }

            cb.DisplayMemberPath = "Text";
            cb.SelectedValuePath = "Text";
            if (list == null)
            {
                return cb;
            }

            // The Tag keeps the original header text, because the combo replaces the header text
            // once it is set as the column Header.
            cb.Tag = header;
            cb.ItemsSource = list;


            // Automatic matching: if a field item's Text equals the file header exactly, that
            // field is selected. Otherwise the ignore item at index 0 is selected. For example,
            // header "Title" with an item Text "Title" is mapped without any user action.
            if (list.Any(s => s.Text == header))
            {
                cb.SelectedValue = header;
            }
            else
            {
                cb.SelectedIndex = 0;
            }

            return cb;
        }

        /// <summary>
        /// コンボデータの作成
        /// </summary>
        /// <returns></returns>
        private List<ColumnItemData> CreateColumnSelectionItems()
        {
            // Returns null, not an empty list, when the settings or the plugin columns are
            // missing, and the combos are then built without items.
            if (m_applicationSettings == null || m_applicationSettings.Sources == null)
            {
                return null;
            }
            if (m_application == null || m_application.Columns == null)
            {
                return null;
            }

            List<ColumnItemData> colItems = new List<ColumnItemData>();

            //コンボボックスの先頭に表示する、無視するフィールドを追加
            colItems.Add(new ColumnItemData(COMBO_IGNORE_ITEM_TITLE));

            //インポート用のコントロールから、取込み対象にする列が渡されてこない場合、取込み先のマッピング設定の順番
            if (m_fileImportDialogSetting == null || m_fileImportDialogSetting.Columns == null
                || m_fileImportDialogSetting.Columns.Count <= 0)
            {

                //プロフィールに設定された引数の順番でコンボボックスを作成
                foreach (DocumentField field in m_applicationSettings.Sources[0].DefaultSetting.Fields)
                {
                    ColumnItem column =
                        m_application.Columns.Find(s => s.Name.Equals(field.Name, StringComparison.CurrentCultureIgnoreCase));

                    colItems.Add(new ColumnItemData(column, field));
                }
            }
            else
            {
                //取込み設定で指定された順番でコンボボックスを作成
                //変換対象の列のリスト
                foreach (ColumnItem column in m_fileImportDialogSetting.Columns)
                {
                    //該当する列名をドキュメントフィールドから探す
                    DocumentField field =
                        m_applicationSettings.Sources[0].DefaultSetting.Fields.Find(
                        s => s.Name.Equals(column.Name, StringComparison.CurrentCultureIgnoreCase));

                    //ドキュメントフィールドになければ、項目に追加しない
                    if (field == null)
                    {
                        LogWriter.Write(LogLevel.Debug,
                            string.Format("列名が設定に見つかりません。列{0} は選択肢から除外されます。", column.Name),
                            string.Format("{0}.{1}",
                                System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                                System.Reflection.MethodInfo.GetCurrentMethod().Name));
                        continue;
                    }

                    colItems.Add(new ColumnItemData(column, field));
                }
            }

            return colItems;
        }
        #endregion

        #region データグリッド初期化
        /// <summary>
        /// ヘッダーからデータグリッドの列と列選択のコンボボックスを作成する
        /// </summary>
        /// <param name="headers"></param>
        private void InitializeControls(List<string> headers)
        {
            if (m_application == null)
            {
                // Both checks run before the grid is cleared, so a failed preview leaves the
                // previous columns in place.
                throw new Exception("書庫が読み込まれていません。");
            }
            if (m_application.Columns == null)
            {
                throw new Exception("書庫に列情報が見つかりません。");
            }

            dataGridDetail.Columns.Clear();

            // Column numbers start at 1 so that "ColumnN" matches both the row keys the grid binds
            // to and the names GetImportResult builds with index + 1.
            int columnIndex = 1;
            // The item list is built once and shared by every header combo of this preview, so all
            // combos offer the same items.
            List<ColumnItemData> items = CreateColumnSelectionItems();
            foreach (string header in headers)
            {
                DataGridTextColumn column = CreateDataGridColumn(header, columnIndex);
                if (column != null)
                {
                    dataGridDetail.Columns.Add(column);
                }

                //列選択が有効な場合は、ヘッダーをコンボボックスにする
                if (m_enabledColumnSelection)
                {
                    ComboBox cb = CreateColumnSelectionCombobox(header, items);
                    cb.VerticalAlignment = VerticalAlignment.Stretch;
                    cb.HorizontalAlignment = HorizontalAlignment.Stretch;
                    // The file header text shown by CreateDataGridColumn is replaced by the combo;
                    // the header text itself survives in the combo's Tag.
                    column.Header = cb;
                }

                columnIndex++;
            }
        }

        /// <summary>
        /// データグリッドの列を作成する
        /// </summary>
        /// <param name="text"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        private DataGridTextColumn CreateDataGridColumn(string text, int index)
        {
            DataGridTextColumn column = new DataGridTextColumn();

            //ヘッダーに列名をセットする
            column.Header = text;

            // Each column is bound to the row indexer "[ColumnN]", so column N shows the value
            // stored under key ColumnN in each FlatFileData row.
            string setName = string.Format("Column{0}", index);

            column.MinWidth = 80d;
            column.MaxWidth = 400d;
            column.SetValue(FrameworkElement.NameProperty, setName);
            // A column whose header is empty gets no binding and no sort path, so it stays blank
            // in the preview.
            if (string.IsNullOrEmpty(text) == false)
            {
                column.Binding = new System.Windows.Data.Binding(string.Format("[{0}]", setName))
                {
                    Mode = System.Windows.Data.BindingMode.OneWay
                };
                column.SortMemberPath = setName;
            }

            return column;
        }
        #endregion

        #region イベント処理
        private void linkFileOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openDialog = new OpenFileDialog();
                openDialog.FileName = "";
                // The filter lists only the four extensions that StartPreview knows how to
                // configure.
                openDialog.Filter = "フラットファイル (*.csv, *.txt, *.xls, *.xlsx)|*.CSV;*.TXT;*.XLS;*.XLSX";

                if (openDialog.ShowDialog() == true)
                {
                    textFile.Text = openDialog.FileName;
                    // Any exception from the reader dialogs or the file read is caught below,
                    // logged and shown to the user, so a failed open never leaves this handler.
                    StartPreview(openDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("ファイルの読込みを中断しました。", ex,
                    string.Format("{0}.{1}",
                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name));

                ShowErrorMessage("ファイルの読込みを中断しました。", ex);
            }
        }
        private int GetStartRow()
        {
            // An empty field and a non-numeric field give different messages. TryParse accepts
            // signs and surrounding spaces, so "3" and " 3 " both give 3, "-1" gives -1, and "abc"
            // throws.
            if (textStartRow.Text.Length <= 0)
            {
                throw new Exception("取り込み開始行を設定してください。");
            }

            string str = textStartRow.Text;
            int startRow = 0;
            if (Int32.TryParse(str, out startRow))
            {
                return startRow;
            }
            else
            {
                throw new Exception("取り込み開始行には数字を設定してください。");
            }
        }
        /// <summary>
        /// ファイルの読込みを呼び出す
        /// </summary>
        /// <param name="filePath"></param>
        private void StartPreview(string filePath)
        {
            LogWriter.Write(LogLevel.Debug,
                string.Format("ファイルの読み込み開始:{0}", filePath),
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));

            FlatFileReaderConfig fileReaderconfig = null;
            // Extensions are matched ignoring case. .txt and .csv open the CSV options dialog,
            // while .xls and .xlsx open the Excel one.
            if (filePath.EndsWith(".txt", StringComparison.CurrentCultureIgnoreCase)
                || filePath.EndsWith(".csv", StringComparison.CurrentCultureIgnoreCase))
            {
                //テキスト、CSVの場合は項目設定画面を呼び出す
                Dialogs.CSVImportSettingDialog csvsettindDialog =
                    new Dialogs.CSVImportSettingDialog();

                csvsettindDialog.Owner = Window.GetWindow(this);

                if (csvsettindDialog.ShowDialog() == true)
                {
                    fileReaderconfig = csvsettindDialog.ReaderConfig;
                }
                else
                {
                    // Cancelling a dialog returns before the reader is replaced, so the previous
                    // preview and reader stay in use.
                    return;
                }
            }
            else if (filePath.EndsWith(".xls", StringComparison.CurrentCultureIgnoreCase)
                || filePath.EndsWith(".xlsx", StringComparison.CurrentCultureIgnoreCase))
            {
                Dialogs.ExcelImportSettingDialog excelDialog =
                    new Dialogs.ExcelImportSettingDialog();

                excelDialog.Owner = Window.GetWindow(this);

                if (excelDialog.ShowDialog() == true)
                {
                    fileReaderconfig = excelDialog.ReaderConfig;
                }
                else
                {
                    return;
                }

            }

            // For an extension matched by neither branch, for example a dropped file of another
            // type, fileReaderconfig stays null and is passed to the reader as it is.
            if (m_enabledColumnSelection)
            {
                this.gridMapping.Visibility = Visibility.Visible;
            }

            // The reader is kept in a field so that GetImportResult can read the same file again
            // with the start row that is in force at import time.
            m_previewedFlatFileReader = new FlatFileReader(fileReaderconfig, filePath);
            // The preview call passes only 50, while GetImportResult calls ReadFile with 0 and the
            // start row.
            FlatFileReadResult result = m_previewedFlatFileReader.ReadFile(50);

            LoadData(result);
        }

        /// <summary>
        /// データを読込む
        /// </summary>
        /// <param name="result"></param>
        private void LoadData(FlatFileReadResult result)
        {
            // Stored before the grid is rebuilt, so LastPreviewdFileCount reflects the new file
            // even if InitializeControls then throws.
            m_lastPreviewedFileResult = result;

            string headerStr = result.Headers == null ? string.Empty : string.Join(",", result.Headers);
            LogWriter.Write(LogLevel.Debug, string.Format("読み込みデータの表示開始 ヘッダ：{0}", headerStr),
                string.Format("{0}.{1}",
                    System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                    System.Reflection.MethodInfo.GetCurrentMethod().Name));

            InitializeControls(result.Headers);

            //ファイル読込み件数を表示
            stackFileRecordCount.Visibility = Visibility.Visible;
            // A missing RecordCount shows as 0件, in the same way that LastPreviewdFileCount
            // reports it.
            textFileRecordCount.Text = string.Format("{0}件",
                (result.RecordCount.HasValue == true ? result.RecordCount.Value : 0).ToString("N0"));

            //プレビューデータをバインド
            dataGridDetail.ItemsSource = result.DataList;

        }


        /// <summary>
        /// エラーメッセージを表示する
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                // The message and the exception text are separated by a blank line. A failure
                // while showing the box is only logged, so this can be called safely from inside
                // catch blocks.
                Dialogs.WPFCustomMessageBox.CustomMessageBox.Show(
                    string.Format("{0}\r\n\r\n{1}", message, ex.Message),
                    CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex2)
            {
                LogWriter.WriteException("メッセージ表示エラー", ex2,
                    string.Format("{0}.{1}",
                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name));
            }
        }
        #endregion

        private void dataGridDetail_Drop(object sender, DragEventArgs e)
        {
            try
            {
                // Only the first dropped file is previewed; any others are ignored.
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
                if (files != null)
                {
                    textFile.Text = files[0];
                    StartPreview(files[0]);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("ファイルの読込みを中断しました。", ex,
                    string.Format("{0}.{1}",
                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name));

                ShowErrorMessage("ファイルの読込みを中断しました。", ex);
            }
        }

        private void dataGridDetail_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Marking the event handled lets the grid show the copy cursor for file drops and
            // refuse every other kind of data.
            if (e.Data.GetData(DataFormats.FileDrop) != null)
            {
                e.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        private void comboMappingHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The value is cast to a mapping list. For the default entry, or for any value
                // that is not a List<FileImportColumnMapping>, mappings stays null and the combos
                // are reset.
                List<FileImportColumnMapping> mappings = null;
                if (comboMappingHistory.SelectedValue != null)
                {
                    //復元しない場合は、nullがくる
                    mappings = comboMappingHistory.SelectedValue as List<FileImportColumnMapping>;
                }

                UpdateColumnMapping(mappings);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("保存した選択状態の復元に失敗しました。", ex,
                    string.Format("{0}.{1}",
                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name));

                ShowErrorMessage("保存した選択状態の復元に失敗しました。", ex);
            }
        }

        private void linkSaveMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //テキスト入力ダイアログ
                Dialogs.SimpleTextDialog textDialog = new Dialogs.SimpleTextDialog();
                textDialog.Owner = Window.GetWindow(this);
                textDialog.WindowTitle = "選択状態の保存";
                textDialog.InputTitle = "保存名";
                textDialog.Description = "選択状態を保存する名前を入力してください。";
                // IsCheckEmptyInput is set on the dialog before it is shown, and the name is used
                // only when the dialog returns true.
                textDialog.IsCheckEmptyInput = true;

                if (textDialog.ShowDialog() == true)
                {
                    //入力された保存名
                    string title = textDialog.InputString;

                    //選択状態を記録する
                    AddAndSaveMappingSetting(title);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("選択状態の保存に失敗しました。", ex,
                    string.Format("{0}.{1}",
                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name));

                ShowErrorMessage("選択状態の保存に失敗しました。", ex);
            }
        }

        /// <summary>
        /// Finds the saved entry a context menu was opened on by reading the DataContext of the
        /// element the menu is placed on, which is expected to be a history combo item.
        /// </summary>
        private FileImportColumnMappingSetting GetColumnMappingSettingByContextMenu(ContextMenu menu)
        {
            if (menu == null)
            {
                return null;
            }

            if (menu.PlacementTarget == null)
            {
                return null;
            }
            UIElement placeTarget = menu.PlacementTarget;
            if (placeTarget == null)
            {
                return null;
            }

            FrameworkElement placeTargetFe = placeTarget as FrameworkElement;
            if (placeTargetFe == null)
            {
                return null;
            }

            FileImportColumnMappingSetting setting =
                placeTargetFe.DataContext as FileImportColumnMappingSetting;

            if (setting == null)
            {
                return null;
            }

            return setting;

        }

        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_fileImportDialogSetting.ColumnMappingSettings == null)
                {
                    return;
                }

                if (e.Source == null)
                {
                    return;
                }

                MenuItem target = e.Source as MenuItem;
                if (target == null)
                {
                    return;
                }
                if (target.Parent == null)
                {
                    return;
                }

                FileImportColumnMappingSetting setting =
                    GetColumnMappingSettingByContextMenu(target.Parent as ContextMenu);

                if (setting == null)
                {
                    LogWriter.Write(LogLevel.Debug, "選択状態の削除対象が取得できません。",
                        string.Format("{0}.{1}",
                            System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                            System.Reflection.MethodInfo.GetCurrentMethod().Name));
                }

                if (Dialogs.WPFCustomMessageBox.CustomMessageBox.Show(
                        string.Format("{0} を削除します。よろしいですか？", setting.Title),
                        CommonVariables.MessageTitle,
                            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                // The check is made before the entry is removed. If the entry being deleted is the
                // one selected, the rebuild uses RemoveSelectedItem, which leaves the handler
                // attached so that the grid combos go back to their defaults.
                bool isRemoveSelectedItem = false;
                if (comboMappingHistory.SelectedItem != null)
                {
                    isRemoveSelectedItem = setting.Equals(comboMappingHistory.SelectedItem as FileImportColumnMappingSetting);
                }

                // The entry is removed, the setting is saved to file, and the combo is then
                // rebuilt from the updated list.
                m_fileImportDialogSetting.ColumnMappingSettings.Remove(setting);
                //設定を保存する
                SaveDialogSetting(m_fileImportDialogSetting);
                InitializeMappingHistoryControl(isRemoveSelectedItem == true
                    ? MappingHistoryInitializeType.RemoveSelectedItem : MappingHistoryInitializeType.Remove);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("保存した選択状態の削除に失敗しました。", ex,
                    string.Format("{0}.{1}",
                        System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName,
                        System.Reflection.MethodInfo.GetCurrentMethod().Name));

                ShowErrorMessage("保存した選択状態の削除に失敗しました。", ex);
            }
        }

        private void menuDelete_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // Only the showing of the menu matters; when the menu is hidden, nothing is done.
                bool isVisbility = (bool)e.NewValue;
                if (isVisbility == false)
                {
                    return;
                }

                ContextMenu item = sender as ContextMenu;
                FileImportColumnMappingSetting setting =
                        GetColumnMappingSettingByContextMenu(item);

                // The delete menu is collapsed for the "do not restore" entry, which has null
                // Mappings, and for anything that does not resolve to a saved entry, so the
                // default cannot be deleted.
                if (setting == null || setting.Mappings == null)
                {
                    item.Visibility = Visibility.Collapsed;
                    return;
                }
                else
                {
                    item.Visibility = Visibility.Visible;
                }
            }
            catch { };

        }
    }
}
