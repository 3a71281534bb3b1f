/*
 * Settings panel for one library at a time. Each .merging file is shown as an editor tab, and
 * unsaved edits are kept across library switches until they are written out as CSV files.
 * LoadApplication first stocks the edits from the current tabs into m_libraryOutputInfo, keyed by
 * application path. It then rebuilds the tabs for the new library and feeds any cached edits back
 * into the new editors, so returning to a library shows its unsaved changes. Save writes every
 * cached file, clears the cache and raises WindowReloadRequest. Close asks for confirmation while
 * edits remain, then raises WindowCloseRequest.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AboutWpf;
using System.Reflection;
using AboutUtil;
using GlueSetting.Dialogs;
using Microsoft.Win32;
using System.Windows.Input;
using AboutPlugin;
using System.Text;
using Microsoft.VisualBasic.FileIO;
using System.Windows.Media.Imaging;

namespace GlueSetting.UserControls
{
    public partial class LibrarySettingControl : UserControl
    {
        #region 変数
        /// <summary>
        /// The library whose tabs are on screen; null before the first load and while the root is
        /// shown.
        /// </summary>
        private AboutPlugin.IAboutPlugin m_activeApplication;
        /// <summary>
        /// Pending edits per library, at most one entry per ApplicationPath, because
        /// StockShowingInfo updates an existing entry rather than adding a second one. The list is
        /// replaced by a new empty one after a save.
        /// </summary>
        private List<LibraryOutputInfo> m_libraryOutputInfo;
        private const string USER_CREATION_FILE_NAME = "usercreation.txt";
        private const string MENU_NAME_CREATE_LIBRARY = "newlib";
        private const string MENU_NAME_COPY_LIBRARY = "copylib";
        private const string MENU_NAME_DELETE_LIBRARY = "dellib";
        #endregion

        #region プロパティ

        /// <summary>
        /// Raised by the close button after any confirmation; the host is expected to close its
        /// window.
        /// </summary>
        public event EventHandler WindowCloseRequest;
        private void OnWindowCloseRequest()
        {
            if (WindowCloseRequest != null)
                WindowCloseRequest(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raised after a successful save so the host can reload what it shows.
        /// </summary>
        public event EventHandler WindowReloadRequest;

        private void OnWindowReloadRequest()
        {
            if (WindowReloadRequest != null)
                WindowReloadRequest(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passed on only to tab-type editors when they are created, so changing it affects only
        /// tabs built later.
        /// </summary>
        public bool BlockItemHeaderOption { get; set; }

        #endregion

        #region セットアップ
        public LibrarySettingControl()
        {
            InitializeComponent();
            this.m_activeApplication = null;
            this.m_libraryOutputInfo = new List<LibraryOutputInfo>();
        }

        /// <summary>
        /// ウィンドウの閉じるボタンの表示を切り替える。
        /// </summary>
        /// <param name="show"></param>
        public void SetCloseButtonVisibility(bool show)
        {
            // Collapsed, rather than Hidden, frees the button's layout space.
            this.closeButton.Visibility = (show) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Discards cached unsaved edits for the given path, so a later save will not write them;
        /// an unknown path does nothing.
        /// </summary>
        public void RemoveLibrary(string appPath)
        {
            if (this.m_libraryOutputInfo == null) return;
            LibraryOutputInfo info = this.m_libraryOutputInfo.Find(s => s.ApplicationPath == appPath);
            if (info != null)
            {
                this.m_libraryOutputInfo.Remove(info);
            }
        }

        /// <summary>
        /// アプリケーション情報を読み込み表示する
        /// </summary>
        /// <param name="app"></param>
        /// <param name="title"></param>
        /// <param name="appImage"></param>
        public void LoadApplication(AboutPlugin.IAboutPlugin app, string title, BitmapImage appImage)
        {
            LogWriter.Write(LogLevel.DETAIL, "Start", string.Format("{0}.{1}"
                , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            try
            {
                // Edits must be stocked before m_activeApplication is replaced, because
                // StockShowingInfo files them under the active library's path.
                if (this.m_activeApplication != null) this.StockShowingInfo();
                this.m_activeApplication = app;
                this.appNameTextBlock.Text = title;
                this.appImage.Source = appImage;

                // For the root, the title and image are still updated, but the tabs are left as
                // they were. Because m_activeApplication is now null, the next switch will not
                // stock anything from them.
                if (app == null)
                {
                    // ルートは処理を行わない。
                    LogWriter.Write(LogLevel.INFORMATION, "ルートディレクトリの選択", string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                }
                else
                {
                    LogWriter.Write(LogLevel.NORMAL, string.Format("書庫[{0}]の表示を開始", title), string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                    this.LoadMerging(app);
                }
                LogWriter.Write(LogLevel.NORMAL, "End", string.Format("{0}.{1}"
                , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("書庫の選択処理に失敗しました。", ex, string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫の選択処理に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 変更箇所を保存する。
        /// </summary>
        private void StockShowingInfo()
        {
            // Collects edits only from tabs whose content is an IMergingValueEditor, which skips
            // the placeholder tab from LoadUnfoundState.
            if (this.m_activeApplication == null) return;
            List<OutPutFileInfo> infoList = new List<OutPutFileInfo>();

            foreach (UIElement elem in this.mergingTabControl.Items)
            {
                if (!(elem is TabItem)) continue;
                TabItem tab = elem as TabItem;
                IMergingValueEditor merging = tab.Content as IMergingValueEditor;
                if (merging != null)
                {
                    List<OutPutFileInfo> list = merging.GetOutPutFileInfoIfEdited();
                    if (list != null && list.Count > 0) infoList.AddRange(list);
                }
            }

            // When no tab reports edits, nothing changes, so an entry stocked earlier for this
            // library is kept as it was.
            if (infoList.Count > 0)
            {
                if (this.m_libraryOutputInfo.Exists(s => s.ApplicationPath == this.m_activeApplication.AppPath))
                {
                    LibraryOutputInfo info = this.m_libraryOutputInfo.Find(s => s.ApplicationPath == this.m_activeApplication.AppPath);
                    // The whole list is replaced, so the entry holds only the edits reported by
                    // the latest stock.
                    info.OutPutFileInfoList = infoList;
                }
                else
                {
                    LibraryOutputInfo info = new LibraryOutputInfo();
                    info.OutPutFileInfoList = infoList;
                    info.ApplicationPath = this.m_activeApplication.AppPath;
                    this.m_libraryOutputInfo.Add(info);
                }
            }
        }


        /// <summary>
        /// マージング情報を読み込み表示を更新します。
        /// </summary>
        /// <param name="app"></param>
        private void LoadMerging(AboutPlugin.IAboutPlugin app)
        {
            LogWriter.Write(LogLevel.NORMAL, string.Format(".mergingファイルの読込み開始"), string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            // A null result means the library folder is missing (the user has already been told);
            // an empty list means no settings could be loaded. Both lead to the placeholder tab.
            List<TemplateSettings> list = this.GetMergingInstanceList(app);
            if (list == null || !(list.Count > 0))
            {
                // 書庫フォルダは存在するが、エディタファイルが残っていない場合。
                LogWriter.Write(LogLevel.NORMAL, string.Format(".mergingファイルが見つかりません。"), string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

                // タブを空にする。
                this.LoadUnfoundState();
            }
            else
            {
                LogWriter.Write(LogLevel.NORMAL, string.Format("設定のロードを開始:{0}件", list.Count), string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                // Cached edits from an earlier visit are passed in so the editors show them
                // instead of the saved state.
                if (this.m_libraryOutputInfo.Exists(s => s.ApplicationPath == app.AppPath))
                {
                    LibraryOutputInfo info = this.m_libraryOutputInfo.Find(s => s.ApplicationPath == app.AppPath);
                    this.LoadMergingTabControl(list, info.OutPutFileInfoList, app.ConfigManager);
                }
                else
                {
                    this.LoadMergingTabControl(list, app.ConfigManager);
                }
            }
            LogWriter.Write(LogLevel.NORMAL, string.Format(".mergingファイルの読込み正常終了"), string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// UI に未検出を表示します。
        /// </summary>
        private void LoadUnfoundState()
        {
            LogWriter.Write(LogLevel.NORMAL, "設定なしの画面ロード Start", string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            // Old tabs are removed first, so the panel shows only the single "no settings" tab.
            this.mergingTabControl.Items.Clear();

            TextBlock textBlock = new TextBlock();
            textBlock.Text = "設定がありません。";
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;

            TabItem item = new TabItem();
            item.Content = textBlock;
            this.mergingTabControl.Items.Add(item);
            this.mergingTabControl.SelectedIndex = 0;

            LogWriter.Write(LogLevel.NORMAL, "設定なしの画面ロード End", string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 現在のプラグインから.mergingファイルを探しインスタンス化を行います。
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        private List<TemplateSettings> GetMergingInstanceList(AboutPlugin.IAboutPlugin app)
        {
            LogWriter.Write(LogLevel.DETAIL, string.Format("ディレクトリの検索 Start ({0})", app.AppPath), string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            List<TemplateSettings> setlist = new List<TemplateSettings>();

            // For a missing folder, the user is told and null is returned, so the caller can tell
            // this case from an empty folder.
            if (!System.IO.Directory.Exists(app.AppPath))
            {
                // ディレクトリは存在しない。
                LogWriter.Write(LogLevel.NORMAL, string.Format("書庫フォルダが見つかりません。 ({0})", app.AppPath), string.Format("{0}.{1}"
                        , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                ShowNormalMessage("書庫フォルダが見つかりません。" + "\r\n" + app.AppPath);
                return null;
            }
            else
            {
                // Files are searched only through a SimpleConfigManager; with any other manager
                // the list comes back empty.
                if (app.ConfigManager is SimpleConfigManager)
                {
                    List<string> fileList = (app.ConfigManager as SimpleConfigManager).GetFiles(null, "*.merging");
                    foreach (string f in fileList)
                    {
                        LogWriter.Write(LogLevel.INFORMATION, string.Format("TemplateSettingsインスタンス化:{0}", app.AppPath), string.Format("{0}.{1}"
                        , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

                        // Only the file name is passed, so the config manager resolves it against
                        // its own location; files that give null are skipped.
                        TemplateSettings ret = (TemplateSettings)app.ConfigManager.Deserialize(typeof(TemplateSettings), System.IO.Path.GetFileName(f));
                        if (ret != null)
                        {
                            LogWriter.Write(LogLevel.INFORMATION, "インスタンス化成功", string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

                            setlist.Add(ret);
                        }
                    }
                }
                LogWriter.Write(LogLevel.DETAIL, "ディレクトリの検索 End ", string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                return setlist;
            }
        }

        /// <summary>
        /// タイプに応じてマージングエディタを作成して返す
        /// </summary>
        /// <param name="setting"></param>
        /// <param name="app"></param>
        /// <param name="configManager"></param>
        /// <returns></returns>
        private IMergingValueEditor CreateMergingEditor(TemplateSettings setting, IAboutPlugin app, AboutPlugin.IAboutConfigManager configManager,
            List<OutPutFileInfo> infoList)
        {
            IMergingValueEditor editor = null;
            // Only the two known editor types are built. Any other type returns null before any
            // setting is applied.
            switch (setting.Type)
            {
                case MergingEditorType.TabItem:
                    MergingTabItemControl tab = new MergingTabItemControl();
                    tab.BlockItemHeaderOption = this.BlockItemHeaderOption;
                    editor = tab;
                    break;
                case MergingEditorType.Mapping:
                    editor = new MergingMappingControl();
                    break;
                default:
                    return null;
            }

            // These values are assigned, and cached edits are applied, before LoadSetting runs, so
            // they are in place when the editor loads.
            editor.MergingSetting = setting;
            editor.ApplicationPath = app.AppPath;
            editor.ApplicationTitle = app.AppTitle;
            editor.ConfigManager = configManager;
            if (infoList != null) editor.SetOutPutFileInfo(infoList);
            editor.LoadSetting();

            return editor;
        }

        /// <summary>
        /// TabConrolの内容をマージング情報から作成する。
        /// </summary>
        /// <param name="settings"></param>
        private void LoadMergingTabControl(List<TemplateSettings> settings, AboutPlugin.IAboutConfigManager configManager)
        {
            // Variant for a library with no cached edits; the editors load their saved state only.
            this.LoadMergingTabControl(settings, null, configManager);
        }


        /// <summary>
        /// 最後に編集した情報を取得してUIを更新する。
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="infoList"></param>
        /// <param name="configManager"></param>
        private void LoadMergingTabControl(List<TemplateSettings> settings, List<OutPutFileInfo> infoList, AboutPlugin.IAboutConfigManager configManager)
        {
            LogWriter.Write(LogLevel.NORMAL, "設定項目の画面ロード Start", string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            this.mergingTabControl.Items.Clear();

            foreach (TemplateSettings sl in settings)
            {
                // Hidden settings get no tab, and are not loaded into an editor either.
                if (sl.HideTab) continue;
                // Tabs are built for m_activeApplication, which LoadApplication set before calling
                // this.
                IMergingValueEditor editor = this.CreateMergingEditor(sl, this.m_activeApplication, configManager, infoList);
                // Building stops at the first setting that gives no editor or a non-UserControl
                // editor. Tabs added so far remain, later settings get none, and SelectedIndex is
                // not reset.
                if (editor == null) return;
                UserControl u = editor as UserControl;
                if (u == null) return;
                u.Margin = new Thickness(4);
                TabItem item = new TabItem();
                item.Content = u;
                item.Header = sl.Title;
                this.mergingTabControl.Items.Add(item);
            }
            // Selects the first tab; if every setting was hidden, there are no tabs to select.
            this.mergingTabControl.SelectedIndex = 0;

            LogWriter.Write(LogLevel.NORMAL, "設定項目の画面ロード End", string.Format("{0}.{1}"
                    , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 標準の警告メッセージを表示する
        /// </summary>
        /// <param name="message">表示メッセージ</param>
        private void ShowNormalMessage(string message)
        {
            // A failed message box is logged rather than thrown, so callers inside catch blocks
            // are not interrupted again.
            try
            {
                MessageBox.Show(message, CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                 LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex, string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                // The exception text is shown under a blank line after the message, so the user
                // sees both.
                MessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception )
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex, string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }
        #endregion

        #region ボタンイベント
        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The tabs on screen must be stocked first, or edits made since the last library
                // switch would be missed.
                this.StockShowingInfo();
                // Saves only if at least one cached library has edits; otherwise the user is told
                // there is nothing to save.
                if (this.m_libraryOutputInfo.Find(s => s.OutPutFileInfoList.Count > 0) != null)
                {
                    this.SaveMergingSettings();
                    ShowNormalMessage("設定を保存しました。");
                    // The reload request is raised only after all files were written and the cache
                    // was cleared.
                    OnWindowReloadRequest();
                }
                else
                {
                    ShowNormalMessage("変更された設定はありません。");
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("設定の保存に失敗しました。", ex, string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("設定の保存に失敗しました。", ex);
            }
            finally
            {
                // Clears any cursor override whether the save succeeded or failed.
                Mouse.OverrideCursor = null;
            }
        }


        /// <summary>
        /// マージングファイルを保存する。csvの場合はここで対応
        /// </summary>
        private void SaveMergingSettings()
        {
            // Each cached edit is written to its own file path. If one write throws, the loop
            // stops and the cache is not cleared, so a later save tries again.
            foreach (LibraryOutputInfo info in this.m_libraryOutputInfo)
            {
                foreach (OutPutFileInfo oinfo in info.OutPutFileInfoList)
                {
                    this.ExportCsv(oinfo.FilePath, oinfo.Table, oinfo.Delimiter, oinfo.Encoding);
                }
            }
            // The cache is emptied only after every file was written.
            this.m_libraryOutputInfo = new List<LibraryOutputInfo>();
        }

        /// <summary>
        /// DataTableをCSVファイルに出力する
        /// </summary>
        /// <param name="path">出力先のファイルパス</param>
        /// <param name="table">出力するDataTable</param>
        /// <param name="delimiter">区切り文字</param>
        /// <param name="fileEncode">文字コード</param>
        public bool ExportCsv(string path, DataTable table, char delimiter, string fileEncode)
        {
            StringBuilder sb = new StringBuilder();
            bool isFirst = true;

            // A null encoding name falls back to UTF-8; an unknown name makes Encoding.GetEncoding
            // throw before the file is opened.
            string fe = (fileEncode == null) ? "UTF-8" : fileEncode;

            // CSVファイルに書き込む
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.GetEncoding(fe)))
            {
                // データ行の書き込み

                foreach (DataRow dr in table.Rows)
                {
                    isFirst = true;
                    // Column 0 is left out of the output, so a row with n columns gives n-1
                    // fields.
                    for (int i = 1; i < dr.ItemArray.Count(); i++)
                    {
                        if (!isFirst) sb.Append(delimiter);

                        isFirst = false;

                        string s = dr.ItemArray[i].ToString();

                        // A field is quoted only when it contains the delimiter or a line break,
                        // and its quotes are then doubled. With ',' as delimiter, the row ["x",
                        // "a,b", "c"] is written as "a,b",c with the first column dropped.
                        if (s.IndexOf(delimiter) >= 0 || s.IndexOf(Environment.NewLine) >= 0)
                            sb.AppendFormat("\"{0}\"",
                                            s.Replace("\"", "\"\""));
                        else
                            sb.Append(s);
                    }

                    sw.WriteLine(sb.ToString());
                    // Resetting the length reuses one builder for every row.
                    sb.Length = 0;
                }
            }
            // Returns true whenever no exception was thrown; failures surface only as exceptions.
            return true;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Edits on the visible tabs are stocked first, so the check below also counts
                // edits not yet moved into the cache.
                this.StockShowingInfo();
                if (this.m_libraryOutputInfo.Find(s => s.OutPutFileInfoList.Count > 0) != null)
                {
                    // Answering No keeps the panel open with its edits; Yes closes it without
                    // saving.
                    if (MessageBox.Show("変更された設定があります。終了してよろしいですか？", CommonVariables.MessageTitle
                        , MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;
                }
                OnWindowCloseRequest();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("終了に失敗しました。", ex, string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("終了に失敗しました。", ex);
            }
        }
        #endregion
    }

    /// <summary>
    /// Cached edits for one library: the ApplicationPath key and the output files to write for it
    /// on save.
    /// </summary>
    public class LibraryOutputInfo
    {
        public string ApplicationPath { get; set; }
        public List<OutPutFileInfo> OutPutFileInfoList { get; set; }



    }
}
