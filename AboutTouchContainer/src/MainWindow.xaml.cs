/*
 * Hosts a borderless touch-style main window that, on load, reads its log settings, logs startup
 * details, reads a viewer definition file from the executable's folder, logs the user in and loads
 * the plugin package, then adds one menu tile for each configured menu whose application key and
 * viewer key both resolve. Viewer plugins and manager objects are built by loading assemblies from
 * the paths in the definitions and creating the named types by reflection. Clicking a tile, or a
 * startup option with optional command-line arguments, shows one shared search-results page in
 * place of the tile panel. The page's return button either goes back to the tiles or closes the
 * window. The optional settings button offers a menu that zips up to ten numbered log files and
 * copies the archive to a path the user picks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using About;
using AboutContainer.Dialog;
using AboutContainer.Styles;
using AboutPlugin;
using AboutTouchContainer.UserControls;
using AboutUtil;
using ICSharpCode.SharpZipLib.Zip;

namespace AboutTouchContainer
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        #region - Define -

        /// <summary>ルートとなる設定管理インスタンス</summary>
        private IAboutConfigManager m_rootConfigManger = null;

        /// <summary>順次作成される一覧ビューワーのリスト</summary>
        private Dictionary<string, IAboutSearchedDocumentsViewer> m_searchedDocumentsViewerDictionary;

        /// <summary>画面モジュールコンポーネント</summary>
        private List<IAboutView> m_windowViewers;

        /// <summary>定義で決められたパス以下の容器定義</summary>
        private IAboutPluginPackage m_rootPackage = null;

        /// <summary>タッチコンテナの設定情報</summary>
        private TouchContainerSettings m_containerSettings = null;

        /// <summary>検索結果画面コントロール</summary>
        private SearchedPageControl m_pageControl = null;

        /// <summary>コンテナへのコマンドライン引数</summary>
        private string[] m_windowArgs = null;

        /// <summary>設定ボタンコンテキストメニュー</summary>
        private ContextMenu m_settingButtonContextMenu = null;

        #endregion

        #region - Constructor -

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="args">コマンドライン引数パラメータ群</param>
        /// <param name="configManager">設定管理インスタンス</param>
        /// <param name="settings">メニューの情報</param>
        public MainWindow(string[] args, IAboutConfigManager configManager, TouchContainerSettings settings)
        {
            // InitializeComponent has to run first so the named controls exist before
            // SetSettingMenu touches buttonSetting and buttonMinimize.
            InitializeComponent();
            // The arguments are kept for SetContainerSettings, which passes them to
            // LoadApplicationWithCommandlineIfNeed only after the menu tiles have been added.
            m_windowArgs = args;
            m_rootConfigManger = configManager;
            // Settings must not be null: SetSettingMenu reads Option from them at once, and later
            // steps read Title, Image, Menus and ThemeColor without checking.
            m_containerSettings = settings;
            SetSettingMenu();
        }

        #endregion

        #region - Event handlers -

        /// <summary>
        /// ウィンドウロード完了時の処理を行います。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // カレントディレクトリを実行ファイルのフォルダに変更
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            // LoadContainer runs the whole startup chain in order: log configuration, definition
            // file, login, package load, viewer plugins and menu tiles.
            try
            {
                LoadContainer();
            }
            catch (LoginCancelException)
            {
                // GetPackageRoot throws LoginCancelException when the login dialog returns false.
                // That case is treated as a normal exit: it is logged at Info level and the window
                // closes without an error message.
                LogWriter.Write(LogLevel.Info, "ログインがキャンセルされました。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                Close();
            }
            catch (Exception ex)
            {
                // Any other failure leaves the window open with whatever was built so far, and the
                // user sees the exception text.
                LogWriter.WriteException("コンテナの起動に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("コンテナの起動に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 終了ボタン押下イベントを処理します。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // Each handler here logs its start and end at Debug level, using the declaring type
            // and method name as the location.
            LogWriter.Write(LogLevel.Debug, "buttonClose_Click Start", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                // Closing raises Closed, and MainWindow_OnClosed writes the exit log there.
                Close();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("画面終了処理でエラーが発生しました。", ex, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            LogWriter.Write(LogLevel.Debug, "buttonClose_Click End", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 最小化ボタン押下イベントを処理します。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void buttonMinimize_Click(object sender, RoutedEventArgs e)
        {
            LogWriter.Write(LogLevel.Debug, "buttonMinimize_Click Start", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                // Minimizing leaves the maximize button image alone, so after a restore it still
                // matches the size the window returns to.
                ChangeWindowState(WindowState.Minimized);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("画面最小化処理でエラーが発生しました。", ex, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("画面最小化処理に失敗しました。", ex);
            }
            LogWriter.Write(LogLevel.Debug, "buttonMinimize_Click End", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 最大化ボタン押下イベントを処理します。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void buttonMaximize_Click(object sender, RoutedEventArgs e)
        {
            LogWriter.Write(LogLevel.Debug, "buttonMaximize_Click Start", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                // MaximizeWindow toggles between maximized and normal, so this one button works in
                // both directions.
                MaximizeWindow();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("画面最大化処理でエラーが発生しました。", ex, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("画面最大化処理に失敗しました。", ex);
            }
            LogWriter.Write(LogLevel.Debug, "buttonMaximize_Click End", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// ウィンドウの状態に合わせ、ウィンドウの表示領域を変更します。
        /// </summary>
        /// <param name="state">ウィンドウの状態</param>
        private void ChangeWindowState(WindowState state)
        {
            LogWriter.Write(LogLevel.Debug, "ChangeWindowState Start", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                // Only the three WindowState values do anything. The maximize button shows the
                // restore image while maximized and the maximize image while normal.
                switch (state)
                {
                    case WindowState.Maximized:
                        WindowState = WindowState.Maximized;
                        // The image is a pack URI resource taken from the AboutContainer assembly,
                        // not a file on disk.
                        imageButtonMaximize.Source = new BitmapImage(new Uri("pack://application:,,,/AboutContainer;component/Images/縮小.png"));
                        break;
                    case WindowState.Minimized:
                        WindowState = WindowState.Minimized;
                        break;
                    case WindowState.Normal:
                        WindowState = WindowState.Normal;
                        imageButtonMaximize.Source = new BitmapImage(new Uri("pack://application:,,,/AboutContainer;component/Images/最大化.png"));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged, so the callers' own catch blocks and error
                // messages never see them.
                LogWriter.WriteException("ChangeWindowState", ex, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            LogWriter.Write(LogLevel.Debug, "ChangeWindowState End", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// ウィンドウの最大化・元に戻すの切り替えを行います。
        /// </summary>
        private void MaximizeWindow()
        {
            // Any state other than Normal, including Minimized, is handled by restoring to Normal.
            if (WindowState == WindowState.Normal)
            {
                // The style is SingleBorderWindow only while the state changes and is set back to
                // None afterwards, so the window is borderless again once maximized.
                WindowStyle = WindowStyle.SingleBorderWindow;
                ChangeWindowState(WindowState.Maximized);
                WindowStyle = WindowStyle.None;
            }
            else
            {
                // Restoring also puts the maximize image back on the button.
                ChangeWindowState(WindowState.Normal);
            }
        }

        /// <summary>
        /// ヘッダー部分がダブルクリックされた時の処理を行います。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void borderBackgroundHeader_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            LogWriter.Write(LogLevel.Debug, "borderBackgroundHeader_MouseLeftButtonDown Start", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                // A ClickCount above 1 is a double click on the header, which toggles maximize. A
                // single press starts a drag, so the window can be moved by its own header.
                if (e.ClickCount > 1)
                {
                    MaximizeWindow();
                }
                else
                {
                    // DragMove throws InvalidOperationException unless the left mouse button is
                    // down; that exception is caught and logged below.
                    DragMove();
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("borderBackgroundHeader_MouseLeftButtonDown", ex, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            LogWriter.Write(LogLevel.Debug, "borderBackgroundHeader_MouseLeftButtonDown End", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 設定ボタン押下時の処理を行います。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void buttonSetting_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The menu exists only when SetSettingMenu found VisibleSettingMenu set. Otherwise
                // the click does nothing.
                if (m_settingButtonContextMenu != null)
                {
                    // Opening the menu places it below buttonSetting, as set in
                    // CreateSettingButtonContextMenu.
                    m_settingButtonContextMenu.IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("ヘルプメニューの表示に失敗しました。", ex, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// ウィンドウクローズ時の処理を行います。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void MainWindow_OnClosed(object sender, EventArgs e)
        {
            // This handler runs for every way the window closes: the close button, a return action
            // set to Close, and a login cancel.
            LogWriter.Write(LogLevel.Info, "プログラムを終了しました。", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }
        #endregion

        #region - Private Methods -

        /// <summary>
        /// 設定ボタンメニューの表示設定を行います。
        /// </summary>
        private void SetSettingMenu()
        {
            // 設定がなければ表示しない
            if (m_containerSettings.Option == null)
            {
                // With no Option block, the settings button keeps its XAML visibility and no
                // context menu is built, so buttonSetting_OnClick does nothing.
                return;
            }

            // The menu is set up only when VisibleSettingMenu is explicitly true.
            if (!m_containerSettings.Option.VisibleSettingMenu)
            {
                return;
            }

            // Showing the settings button goes together with the corner change on the minimize
            // button below.
            buttonSetting.Visibility = Visibility.Visible;
            // The minimize button's corner radius gets a fixed value whenever the settings button
            // is shown.
            buttonMinimize.CornerRadius = "0, 1, 0, 0";

            // ポップアップメニューセット
            m_settingButtonContextMenu = CreateSettingButtonContextMenu();
        }

        /// <summary>
        /// 設定ボタンのコンテキストメニューを作成します。
        /// </summary>
        /// <returns>コンテキストメニュー</returns>
        private ContextMenu CreateSettingButtonContextMenu()
        {
            // The menu has a single entry, which saves the log files as a zip.
            MenuItem menuLogFileSave = new MenuItem();
            menuLogFileSave.Header = "ログファイルを保存する...";
            // The click handler is attached once, when the menu is created, and the menu is
            // created once per window.
            menuLogFileSave.Click += HelpMenuLogFileSave_OnClick;

            ContextMenu menu = new ContextMenu();
            menu.Items.Add(menuLogFileSave);
            // PlacementTarget and Placement make the popup open just below the settings button
            // instead of at the mouse position.
            menu.PlacementTarget = buttonSetting;
            menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            return menu;
        }

        /// <summary>
        /// ログファイル取得処理を行います
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="routedEventArgs">イベント データ</param>
        private void HelpMenuLogFileSave_OnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // destFolderPath starts empty so the error message can name the log folder if it was
            // reached. It stays empty when the failure happens before a file is chosen.
            string destFolderPath = string.Empty;
            try
            {
                List<string> logFilePathList = GetLogFilePathList();
                // GetLogFilePathList never returns null, so in practice this branch is taken when
                // no numbered log file exists.
                if (logFilePathList == null || logFilePathList.Count <= 0)
                {
                    ShowMessage("ログファイルがありません。");
                    return;
                }

                using (System.Windows.Forms.SaveFileDialog saveFileDlg = new System.Windows.Forms.SaveFileDialog())
                {
                    // The suggested name carries a 14-digit local timestamp in yyyyMMddHHmmss
                    // form, such as 動作ログ_ followed by the year, month, day, hour, minute and
                    // second, then .zip.
                    saveFileDlg.FileName = string.Format("動作ログ_{0}.zip", DateTime.Now.ToString("yyyyMMddHHmmss"));
                    saveFileDlg.Filter = "ログファイル(*.zip)|*.zip";
                    saveFileDlg.FilterIndex = 0;
                    saveFileDlg.Title = "保存先を選択してください";
                    saveFileDlg.RestoreDirectory = true;

                    // Only OK goes on. Cancelling leaves quietly without a message.
                    if (saveFileDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // マウスカーソルを砂時計カーソルにする
                        Mouse.OverrideCursor = Cursors.Wait;

                        // The temporary archive is built in the folder of the first log file
                        // found. All candidates share one base path, so they sit in that same
                        // folder.
                        destFolderPath = Path.GetDirectoryName(logFilePathList[0]);
                        // CreateZip always writes Logs.zip in that folder and replaces any file
                        // already there.
                        string logFileZipPath = this.CreateZip(destFolderPath, logFilePathList);

                        // Overwrite is true, so an existing file at the chosen path is replaced
                        // without a further prompt from this code.
                        File.Copy(logFileZipPath, saveFileDlg.FileName, true);

                        try
                        {
                            // A failed delete of the temporary archive is ignored so that a copy
                            // that worked is not reported as a failure.
                            File.Delete(logFileZipPath);
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The wait cursor is cleared before the error box appears, so the message is not
                // shown under an hourglass.
                Mouse.OverrideCursor = null;
                ShowErrorMessage("ログファイルが取得できませんでした。以下のフォルダを確認してください。\r\n\r\n" + destFolderPath, ex);
                LogWriter.WriteException("ログファイルが取得できませんでした。", ex, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            finally
            {
                // The finally block also clears the cursor after success and after the early
                // return for no logs.
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 取得したログファイルのパスを返します。
        /// </summary>
        /// <returns>取得したログファイルのパス</returns>
        private List<string> GetLogFilePathList()
        {
            // The log files are expected as the base path plus _NNN.log, with NNN running from 001
            // to 010.
            string baseLogFilenPath = LogWriter.GetLogBasePath();

            List<string> logFileList = new List<string>();
            // Only indices 1 to 10 are checked, and a missing index is skipped rather than ending
            // the search. With base path C:\log\app, files _001 and _003 give a list of those two
            // paths.
            for (int i = 1; i <= 10; i++)
            {
                // The format {1:000} pads the index to three digits, so 7 becomes 007.
                string logFilePath = string.Format("{0}_{1:000}.log", baseLogFilenPath, i);
                if (File.Exists(logFilePath))
                {
                    logFileList.Add(logFilePath);
                }
            }

            // The list is empty when nothing is found, never null.
            return logFileList;
        }

        /// <summary>
        /// ログファイルのZipファイルを作成して返します。
        /// </summary>
        /// <param name="zipFolderPath">Zipファイルのフォルダ</param>
        /// <param name="files">ログファイルのリスト</param>
        /// <returns>Zipファイルのパス</returns>
        private string CreateZip(string zipFolderPath, IEnumerable<string> files)
        {
            // The archive name is fixed, and FileMode.Create truncates an existing Logs.zip.
            string zipFilePath = Path.Combine(zipFolderPath, "Logs.zip");
            using (FileStream fileStream = new FileStream(zipFilePath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                // Disposing the zip stream and then the file stream makes sure the archive is
                // flushed before its path is returned.
                using (ZipOutputStream zipOutputStream = new ZipOutputStream(fileStream))
                {
                    // 圧縮率
                    zipOutputStream.SetLevel(9);

                    // フォルダ部分を切り取ったファイル名でZip化する
                    ZipNameTransform zipNameTransform = new ZipNameTransform(zipFolderPath);

                    foreach (var file in files)
                    {
                        // TransformFile removes the zipFolderPath prefix, so entries are stored as
                        // bare names like app_001.log rather than full paths.
                        string zipEntryName = zipNameTransform.TransformFile(file);

                        ZipEntry zipEntry = new ZipEntry(zipEntryName);
                        FileInfo fileInfo = new FileInfo(file);
                        // Each entry records the file's last write time and attributes, so
                        // extracted logs keep their timestamps.
                        zipEntry.DateTime = fileInfo.LastWriteTime;
                        zipEntry.ExternalFileAttributes = (int)fileInfo.Attributes;
                        // The entry size is declared before the data, taken from the file's length
                        // at this moment.
                        zipEntry.Size = fileInfo.Length;

                        // PutNextEntry has to come before writing that entry's bytes; otherwise
                        // the data would have no entry to belong to.
                        zipOutputStream.PutNextEntry(zipEntry);

                        using (FileStream sourceStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                        {
                            // The file is copied in 2048-byte chunks. A 5000-byte file is read as
                            // 2048, 2048 and 904 bytes, and the next read returns 0, which ends
                            // the loop.
                            byte[] buffer = new byte[2048];
                            int length;
                            while ((length = sourceStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                zipOutputStream.Write(buffer, 0, length);
                            }
                        }
                    }

                    // Finish writes the archive's central directory, without which the zip could
                    // not be opened.
                    zipOutputStream.Finish();
                    zipOutputStream.Close();
                }
            }

            // The caller copies this file to the user's chosen path and then deletes it.
            return zipFilePath;
        }

        /// <summary>
        /// 一覧ビューワーをキーやタイプで検索します。
        /// </summary>
        /// <param name="keyOrType">対象のキー情報</param>
        /// <returns>一覧ビューワーのインスタンス(見つからなかった場合はnull)</returns>
        private IAboutSearchedDocumentsViewer FindSearchedDocumentsViewer(string keyOrType)
        {
            // With no viewers loaded, every lookup fails, and SetContainerSettings then skips each
            // menu.
            if (m_searchedDocumentsViewerDictionary == null || m_searchedDocumentsViewerDictionary.Count <= 0)
            {
                return null;
            }

            // Key matches win over Type matches. All viewers are searched by PluginModule.Key
            // first, ignoring case under the current culture. For example, with viewer one keyed A
            // and viewer two typed A, searching a returns viewer one.
            IAboutSearchedDocumentsViewer viewers = m_searchedDocumentsViewerDictionary.Values
                .Where(viewer => viewer != null && viewer.PluginModule != null && !string.IsNullOrEmpty(viewer.PluginModule.Key))
                .FirstOrDefault(viewer => viewer.PluginModule.Key.Equals(keyOrType, StringComparison.CurrentCultureIgnoreCase));

            if (viewers != null)
            {
                return viewers;
            }

            // Type is compared only when no key matched, taking the first viewer in dictionary
            // order whose Type equals the value.
            viewers = m_searchedDocumentsViewerDictionary.Values
                .Where(viewer => viewer != null && viewer.PluginModule != null && !string.IsNullOrEmpty(viewer.PluginModule.Type))
                .FirstOrDefault(viewer => viewer.PluginModule.Type.Equals(keyOrType, StringComparison.CurrentCultureIgnoreCase));

            return viewers;
        }

        /// <summary>
        /// アプリケーションマネージャをキーで検索します。
        /// </summary>
        /// <param name="appKey">対象のキー情報</param>
        /// <returns>アプリケーションマネージャのインスタンス(見つからなかった場合はnull)</returns>
        private IAboutPlugin FindApplication(string appKey)
        {
            // Without a root package or its application list, no menu can find its application.
            if (m_rootPackage == null || m_rootPackage.Applications == null)
            {
                return null;
            }

            // The search starts at the root's own applications and goes down into nested packages.
            return GetApplicationRecursive(appKey, m_rootPackage.Applications);
        }

        /// <summary>
        /// アプリケーションマネージャを階層分探索します。
        /// </summary>
        /// <param name="appKey">対象のキー情報</param>
        /// <param name="apps">アプリケーションマネージャ群</param>
        /// <returns>アプリケーションマネージャのインスタンス</returns>
        private IAboutPlugin GetApplicationRecursive(string appKey, List<IAboutPlugin> apps)
        {
            // Each application in the list needs a non-null AppKey, because Equals is called on
            // it. The match ignores case under the current culture.
            IAboutPlugin app = apps.Find(s => s.AppKey.Equals(appKey, StringComparison.CurrentCultureIgnoreCase));

            if (app != null)
            {
                // 返却
                return app;
            }

            // 子アプリケーションを検索
            foreach (var a in apps.OfType<IAboutPluginPackage>())
            {
                // The current level is searched in full before any nested package. Nested packages
                // are searched depth first in list order, so a top-level key beats the same key
                // found deeper.
                app = GetApplicationRecursive(appKey, a.Applications);
                if (app != null)
                {
                    // 返却
                    return app;
                }
            }

            // Null tells SetContainerSettings to skip the menu and log the missing key.
            return null;
        }

        /// <summary>
        /// 開始ログを吐き出します。
        /// </summary>
        private void WriteStartLog()
        {
            // The version logged is the file version read from the executing assembly's file on
            // disk.
            Assembly asm = Assembly.GetExecutingAssembly();

            // The startup log records the file version and full assembly name, for tracing which
            // build produced a given log.
            LogWriter.Write(LogLevel.Info, string.Format("プログラムを起動しました。実行バージョン：{0} / アセンブリ名 : {1}", FileVersionInfo.GetVersionInfo(asm.Location).FileVersion, asm.FullName), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // The raw process command line is logged, which includes the executable path as the
            // first element.
            LogWriter.Write(LogLevel.Info, string.Format("コマンドライン引数 : {0}", string.Join(" ", Environment.GetCommandLineArgs())), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // The user name and the administrator check result help explain file access problems
            // in later log entries.
            LogWriter.Write(LogLevel.Info, string.Format("ユーザー:{0} / 管理者権限:{1}", Environment.UserName, new AuthorityChecker().IsAdministrator()), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        #endregion

        #region - Container load implementation methods -

        /// <summary>
        /// コンテナ ビューワの初期化処理を実行します。
        /// </summary>
        private void LoadContainer()
        {
            // Logの設定読込
            LogWriter.ReadConfig("AboutTouchContainer_log.txt", null);

            // 開始ログ出力
            WriteStartLog();

            // 指定された初期フォルダをパスとして扱います。
            string path = Path.GetFullPath(Path.Combine(Assembly.GetExecutingAssembly().Location, ".."));

            // 初期化ファイルを読込む
            About.AboutConsole info = LoadConsoleInfo(path);

            // These collections are created after LoadConsoleInfo, where login and package loading
            // happen. They must exist before LoadSearchedDocumentContainer adds to them.
            m_searchedDocumentsViewerDictionary = new Dictionary<string, IAboutSearchedDocumentsViewer>();
            m_windowViewers = new List<IAboutView>();

            try
            {
                // The wait cursor covers plugin loading and menu building, and finally clears it
                // even when a step throws.
                Mouse.OverrideCursor = Cursors.Wait;

                // 定義ファイルから一覧ビューワーを作成します。
                // この時点では、コンテナから呼び出すことが可能なようにする
                if (info != null)
                {
                    // Viewers are loaded only when the definition file was read. Otherwise the
                    // dictionary stays empty and every menu is skipped.
                    LoadSearchedDocumentContainer(info.ListViewers, path);
                }

                // コンテナの定義にしたがって各メニューを生成する
                SetContainerSettings();

                // 画面タイトル変更
                textTitle.Text = "操作メニュー";

                // This message is reached only when every step above finished without throwing.
                LogWriter.Write(LogLevel.Info, "プログラムの初期化を完了しました。", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 再表示処理を行います。
        /// </summary>
        /// <param name="args">コマンドライン引数</param>
        public void Reload(string[] args)
        {
            // Reload does nothing unless a startup option is configured, so calling it without one
            // does not even return to the tiles.
            if (m_containerSettings == null || m_containerSettings.Option == null || m_containerSettings.Option.StartupOption == null)
            {
                return;
            }

            // Returning to the tiles first removes any results page that is showing, before a new
            // target is opened.
            BackHomeScreen();

            if (m_pageControl != null)
            {
                // The page's loaded history is cleared so the next load starts fresh on the shared
                // page control.
                m_pageControl.ClearLoadedHistory();
            }

            // The new arguments pick the target menu and supplementary text, just as at startup.
            LoadApplicationWithCommandlineIfNeed(args);
        }

        /// <summary>
        /// コンテナーの定義によるメニュー生成を行います。
        /// </summary>
        private void SetContainerSettings()
        {
            // タイトル設定
            if (!string.IsNullOrEmpty(m_containerSettings.Title))
            {
                // An empty title keeps the text set in XAML.
                textWindowTitle.Text = m_containerSettings.Title;
            }

            // タイトル画像設定
            if (!string.IsNullOrEmpty(m_containerSettings.Image))
            {
                // A relative image path resolves against the current directory, which
                // MainWindow_OnLoaded set to the executable's folder.
                string imagePath = Path.GetFullPath(m_containerSettings.Image);
                if (File.Exists(imagePath))
                {
                    // A missing image file is ignored, and the XAML icon stays in place.
                    imageIcon.Source = new BitmapImage(new Uri(imagePath));
                }
            }

            // メニュー設定
            foreach (TouchApplicationMenu menu in m_containerSettings.Menus)
            {
                // 書庫を検索
                IAboutPlugin app = FindApplication(menu.AppKey);
                // A menu whose AppKey matches no application in the package tree gets no tile. The
                // reason is logged at Info level and the next menu is tried.
                if (app == null)
                {
                    // キーが見つからなければ作成しない
                    LogWriter.Write(LogLevel.Info, "メニュー[{0}]が作成できません。書庫[{1}]が見つかりませんでした。".F(menu.Title, menu.AppKey), "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    continue;
                }

                // ビューワーを検索
                IAboutSearchedDocumentsViewer viewer = FindSearchedDocumentsViewer(menu.SearchedDocKey);
                // A menu whose SearchedDocKey matches no loaded viewer, by key or by type, is also
                // skipped.
                if (viewer == null)
                {
                    // ビューワが見つからなければ作成しない
                    LogWriter.Write(LogLevel.Info, "メニュー[{0}]が作成できません。アプリケーション[{1}]が見つかりませんでした。".F(menu.Title, menu.SearchedDocKey), "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    continue;
                }

                // メニュー対応画像の読込
                string imagePath = Path.GetFullPath(menu.ImageFile);
                // A missing menu image leaves menu.Image unset, but the tile is still created.
                if (File.Exists(imagePath))
                {
                    menu.Image = new BitmapImage(new Uri(imagePath));
                }

                // メニュー表示
                MainMenuControl control = new MainMenuControl(menu, viewer, app) { Margin = new Thickness(20, 6, 20, 6) };
                // Each tile takes the theme color, and the results page takes the same color when
                // it is first created.
                control.SetColor(m_containerSettings.ThemeColor);
                // MenuClicked opens the tile's menu item without any supplementary command-line
                // text.
                control.ClickedEvent += MenuClicked;
                // Tiles are added in Menus order, and that order decides which tile a startup
                // title matches first.
                wrapPanel.Children.Add(control);
            }

            // コマンドラインで指定されているときは起動する
            LoadApplicationWithCommandlineIfNeed(m_windowArgs);
        }

        /// <summary>
        /// 必要に応じて、メニュー起動を行います。
        /// </summary>
        /// <param name="args">コマンドライン引数</param>
        private void LoadApplicationWithCommandlineIfNeed(string[] args)
        {
            // Without settings there is no startup option to follow.
            if (m_containerSettings == null)
            {
                return;
            }

            // Startup opening works only when a StartupOption is configured.
            if (m_containerSettings.Option == null || m_containerSettings.Option.StartupOption == null)
            {
                return;
            }

            // コマンドラインで指定された補足情報
            string commandline = string.Empty;
            // The configured startup menu title is the default target, and a /target= argument can
            // replace it.
            string menuTitle = m_containerSettings.Option.StartupOption.StartupMenuTitle;
            if (args != null && args.Length > 0)
            {
                // Each /target= argument overrides the title, and any other argument becomes the
                // supplementary text, with the last one winning. Arguments /target=Search, abc,
                // def give the title Search and the text def.
                foreach (string arg in args)
                {
                    if (arg.StartsWith("/target="))
                    {
                        // Substring(8) removes the eight-character /target= prefix, so
                        // /target=Search yields Search.
                        menuTitle = arg.Substring(8);
                    }
                    else
                    {
                        // Only one plain argument is kept, the last one seen.
                        commandline = arg;
                    }
                }
            }

            // 起動オプションがtrueで、コマンドラインがあったときのみ
            if (m_containerSettings.Option.StartupOption.OnlyWithCommandLine && (args == null || args.Length <= 0))
            {
                // With OnlyWithCommandLine set and no arguments, nothing opens. Without that flag,
                // the configured startup menu opens even with no arguments.
                return;
            }

            // Only MainMenuControl children count, scanned in panel order.
            foreach (UIElement element in wrapPanel.Children)
            {
                // タグが見つからなければ次へ
                if (!(element is MainMenuControl))
                {
                    continue;
                }

                MainMenuControl control = element as MainMenuControl;
                // Titles are compared ignoring case under the current culture. A null target title
                // matches nothing, because Equals(null) returns false.
                if (!control.MenuItem.MenuSetting.Title.Equals(menuTitle, StringComparison.CurrentCultureIgnoreCase))
                {
                    continue;
                }

                // The first matching tile is opened with the supplementary text.
                LoadTouchMenuItem(control.MenuItem, commandline);

                // Only one menu opens. If no tile matches, the method ends without opening
                // anything.
                return;
            }
        }

        /// <summary>
        /// メニュー実行時の処理を行います。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void MenuClicked(object sender, EventArgs e)
        {
            // Exceptions from opening a menu are logged and shown here, so a failed tile does not
            // reach the dispatcher.
            try
            {
                // 対象メニューを検索
                MainMenuControl control = sender as MainMenuControl;
                // Only a MainMenuControl sender carries a menu item to open.
                if (control == null)
                {
                    return;
                }

                // The tile's MenuItem already holds the setting, viewer and application passed in
                // SetContainerSettings.
                TouchMenuItem menu = control.MenuItem;

                // 対象メニュー実行
                LoadTouchMenuItem(menu, null);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("メニューの実行に失敗しました。", ex, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("メニューの実行に失敗しました。", ex);
            }
        }

        /// <summary>
        /// メニューの実行処理
        /// </summary>
        /// <param name="menuItem">対象メニュー</param>
        /// <param name="commandline">コマンドライン補足文字</param>
        private void LoadTouchMenuItem(TouchMenuItem menuItem, string commandline)
        {
            // The results page is created once and reused for every menu, so its event handlers
            // and theme color are attached only once.
            if (m_pageControl == null)
            {
                m_pageControl = new SearchedPageControl();
                m_pageControl.ReturnClicked += pageControl_ReturnClicked;
                m_pageControl.ViewerLoaded += pageControl_ViewerLoaded;
                // The page uses the same theme color as the tiles.
                m_pageControl.SetThemeColor(m_containerSettings.ThemeColor);
            }

            // The tile panel is hidden and the page spans two grid rows, taking over the area the
            // tiles used.
            wrapPanel.Visibility = Visibility.Collapsed;
            // The row span has to be set before the page is added, so it lays out over both rows
            // right away.
            Grid.SetRowSpan(m_pageControl, 2);
            // BackHomeScreen removes this child from gridMain to return to the menu.
            gridMain.Children.Add(m_pageControl);
            // A click passes null as the supplementary text, while a startup launch passes the
            // last plain argument.
            m_pageControl.LoadContents(menuItem, commandline);

            // タイトル名を書き換えへ
            Title = menuItem.MenuSetting.Title;
        }

        /// <summary>
        /// ビューワのロード完了イベントを処理します。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void pageControl_ViewerLoaded(object sender, EventArgs e)
        {
            // The status line is updated only when the page has an active viewer with a result.
            SearchedPageControl control = sender as SearchedPageControl;
            if (control == null || control.ActiveViewer == null)
            {
                return;
            }

            string message;
            // With no rows shown, the status gives only the time, the document total and the hit
            // count.
            if (control.ActiveViewer.Result.RowCount == 0)
            {
                message = "検索時間 {0}   文書数 {1} 件   検索結果 {2} 件".F(control.ActiveViewer.Result.Times, control.ActiveViewer.Result.Total.ToString("N0"), control.ActiveViewer.Result.Hits.ToString("N0"));
            }
            else
            {
                // Start is zero-based, so 1 is added to it. Start 20 with RowCount 10 reads as
                // rows from the 21st, 10 of them. N0 adds group separators, so 12345 shows as
                // 12,345 under a culture that uses commas.
                message = "検索時間 {0}   文書数 {1} 件   検索結果 {2} 件  (表示内容は{3}件目から{4}件)".F(control.ActiveViewer.Result.Times, control.ActiveViewer.Result.Total.ToString("N0"), control.ActiveViewer.Result.Hits.ToString("N0"), (control.ActiveViewer.Result.Start + 1).ToString("N0"), control.ActiveViewer.Result.RowCount.ToString("N0"));
            }
            // BackHomeScreen clears this text when the page is left.
            textStatus.Text = message;
        }

        /// <summary>
        /// 検索結果から戻る場合の挙動を設定します。
        /// </summary>
        /// <param name="sender">オブジェクトが送信元</param>
        /// <param name="e">イベント データ</param>
        private void pageControl_ReturnClicked(object sender, EventArgs e)
        {
            SearchedPageControl control = sender as SearchedPageControl;
            if (control == null)
            {
                return;
            }

            // LastLoadedMenuItem is the menu most recently loaded into the page. Action values
            // other than Back and Close do nothing.
            switch (control.LastLoadedMenuItem.MenuSetting.MenuOption.ReturnButtonAction)
            {
                case ReturnButtonActionType.Back:
                    BackHomeScreen();
                    break;
                case ReturnButtonActionType.Close:
                    Close();
                    break;
            }
        }

        /// <summary>
        /// メニュー選択画面に戻します。
        /// </summary>
        private void BackHomeScreen()
        {
            // The status line belongs to the results page, so it is cleared along with it.
            textStatus.Text = string.Empty;
            wrapPanel.Visibility = Visibility.Visible;
            // The Contains check lets this run when the page was never shown, as Reload may do.
            if (m_pageControl != null && gridMain.Children.Contains(m_pageControl))
            {
                gridMain.Children.Remove(m_pageControl);
            }
        }

        /// <summary>
        /// 定義で指定されたビューワを動的に読み込み、コンテナからコールできるようにします。
        /// </summary>
        /// <param name="moduleList">定義情報リストオブジェクト</param>
        /// <param name="dir">定義ファイルのあるところ(ベースフォルダ)</param>
        private void LoadSearchedDocumentContainer(IEnumerable<PluginModule> moduleList, string dir)
        {
            LogWriter.Write(LogLevel.Debug, "LoadSearchedDocumentContainer Start", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // Modules are loaded in definition order, and one that cannot be created does not stop
            // the others.
            foreach (var module in moduleList)
            {
                // The instance comes from loading the module's assembly and creating its named
                // type.
                var aboutView = this.LoadIAboutViewInstance(module);

                if (aboutView == null)
                {
                    // The user sees which type could not be created, and the module is skipped.
                    System.Windows.MessageBox.Show("オブジェクトが作成できません。\r\n種別:" + module.Type, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    continue;
                }

                // The plugin receives its module definition and the base folder before it is
                // registered anywhere.
                aboutView.LoadPlugin(module, dir);

                var aboutWindow = aboutView as IAboutWindow;
                if (aboutWindow != null)
                {
                    // Viewers that also implement IAboutWindow are kept in the window list as
                    // IAboutView objects.
                    m_windowViewers.Add(aboutView);
                }

                // One object may land in both collections when it implements both interfaces.
                var searchedDocumentsViewer = aboutView as IAboutSearchedDocumentsViewer;
                if (searchedDocumentsViewer != null)
                {
                    // メニューに一覧ビューワーとして登録を行います。
                    m_searchedDocumentsViewerDictionary.Add(Guid.NewGuid().ToString(), searchedDocumentsViewer);
                }
            }
            LogWriter.Write(LogLevel.Debug, "LoadSearchedDocumentContainer End", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// IAboutViewのインスタンスを指定されたモジュールリストで読み込み、返します。
        /// </summary>
        /// <param name="module">モジュールの情報</param>
        /// <returns>IAboutViewのインスタンス</returns>
        private IAboutView LoadIAboutViewInstance(PluginModule module)
        {
            // A relative module path resolves against the current directory, which is the
            // executable's folder.
            string path = Path.GetFullPath(module.Path);

            // Assembly.LoadFile loads the exact file at that path.
            Assembly asm = Assembly.LoadFile(path);
            // GetType returns null when the named type is not in the assembly, and that yields a
            // null view.
            Type type = asm.GetType(module.Type);

            IAboutView view = null;
            if (type != null)
            {
                // The type needs a public parameterless constructor, and the as cast gives null
                // when the type does not implement IAboutView.
                view = Activator.CreateInstance(type) as IAboutView;
            }

            return view;
        }

        /// <summary>
        /// 主にデータとビューワの読み込み設定を行います。
        /// </summary>
        /// <returns>ビューワーを作成する際の情報を返します</returns>
        private About.AboutConsole LoadConsoleInfo(string path)
        {
            LogWriter.Write(LogLevel.Debug, "LoadConsoleInfo Start", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // Without a config manager, neither viewers nor the package are loaded, and every menu
            // is later skipped.
            if (m_rootConfigManger == null)
            {
                return null;
            }

            About.AboutConsole infos = null;
            // The definition file viewers2.txt is looked up in the executable's folder.
            string configPath = Path.Combine(path, "viewers2.txt");

            // Existence is checked through the config manager, not File.Exists.
            if (!m_rootConfigManger.Exists(configPath))
            {
                return null;
            }

            try
            {
                // The config manager turns the file into an AboutConsole, holding the viewer,
                // login, package and install manager modules.
                infos = (About.AboutConsole)m_rootConfigManger.Deserialize(typeof(About.AboutConsole), configPath);
            }
            catch (Exception e)
            {
                // A broken definition file is logged and shown with its path and reason, and
                // startup goes on without viewers or package.
                LogWriter.WriteException("定義ファイルの読み込みに失敗しました", e, "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                System.Windows.MessageBox.Show("定義ファイルの読み込みに失敗しました。\n" +
                                               "パス : " + configPath + "\n\n" +
                                               "理由\n" + e.Message);
                return null;
            }

            // Login and package loading run only when the definition file was read.
            LoadUserPackage(infos, path);

            LogWriter.Write(LogLevel.Debug, "LoadConsoleInfo End", "{0}.{1}".F(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // The caller uses ListViewers from this result to create the viewer plugins.
            return infos;
        }

        /// <summary>
        /// ユーザのログインを行い、パッケージを読み込みます。
        /// </summary>
        /// <param name="infos">定義情報オブジェクト</param>
        /// <param name="path">コンテナ初期ディレクトリ</param>
        private void LoadUserPackage(About.AboutConsole infos, string path)
        {
            IAboutPluginPackage package;

            // A login manager named in the definition is used with the full login dialog.
            // Otherwise an anonymous login is attempted.
            if (infos.LoginManager != null)
            {
                IAboutLoginManager mgr = GetManager(infos.LoginManager) as IAboutLoginManager;
                // The manager gets the root config manager before the dialog is shown.
                mgr.LoadLoginManager(m_rootConfigManger);
                // The path returned is the base folder combined with the logged-in user's path, or
                // that user's own path when it contains http: or https:.
                path = GetPackageRoot(mgr, path);
            }
            else
            {
                // The anonymous manager logs in with null user and password, and it is disposed
                // once its path has been read.
                using (var mgr = new SimpleLoginManager())
                    path = GetPackageRoot(mgr, path, null, null);
            }

            package = GetManager(infos.Package) as IAboutPluginPackage;

            // When a root package already exists, the new package is added under it as a child
            // with itself as Root. Otherwise it becomes the root that FindApplication searches.
            if (m_rootPackage != null)
            {
                if (package != null)
                {
                    package.Root = package;
                    // The child is added to the root's Applications list, so
                    // GetApplicationRecursive can find it as a nested package.
                    m_rootPackage.Applications.Add(package as IAboutPlugin);
                }
                else
                {
                    // Adding requires an instance, so a package module that cannot be created
                    // stops startup here.
                    throw new InvalidOperationException("パッケージがインスタンス化出来ませんでした。");
                }
            }
            else
            {
                // As root, this package is what SetContainerSettings searches for menu
                // applications.
                m_rootPackage = package;
            }

            // This loop ends only after a successful package load, or through Environment.Exit. A
            // licence install just leads to another load attempt.
            while (true)
            {
                // The install manager starts as null on each pass, so it is created again from the
                // definition after each failed load.
                IAboutInstallManager installManager = null;

                // A null path means no user path was found. A package-settings file in the root,
                // plain or .enc, turns it into the home path.
                if (path == null)
                {
                    // ユーザ一覧を取得出来ず、かつルートフォルダ直下にpackage-settings.txtが
                    // 存在したらパスの指定なしとして扱う。それ以外はホームフォルダを指定する。
                    if (m_rootConfigManger.Exists("package-settings.txt") ||
                        m_rootConfigManger.Exists("package-settings.txt.enc"))
                    {
                        // Later passes reuse this path, so the home path is kept from here on.
                        path = m_rootConfigManger.HomePath;
                    }
                }

                // コンテナのルート情報を読み込みを行います。
                try
                {
                    // Without a path, loading falls back to the home path.
                    if (path != null)
                        package.Load(path);
                    else
                        package.Load(m_rootConfigManger.HomePath);
                    // A load that does not throw ends the retries.
                    break; // ユーザホームにpackage-settingsが見つかったら、正常終了。
                }
                catch (FileNotFoundException)
                {
                    // ユーザID無し、かつパッケージ設定が無い場合は、FileNotFoundExceptionが
                    // スローされて（ホームフォルダに設定が無い。）、それを受けて処理を終了する。
                    if (path == null)
                    {
                        // With no path and no package settings, there is nothing to install into,
                        // so the process ends.
                        System.Windows.MessageBox.Show("ログインが中止されました。\nコンテナを終了します。",
                            "ユーザログインの中止",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        // Environment.Exit ends the whole process at once with code 0, skipping
                        // the normal window close.
                        System.Environment.Exit(0);
                    }

                    // ビューワ定義の記載から、ライセンスマネージャを読み込みます。
                    if (installManager == null)
                    {
                        // Without an install manager in the definition the container ends here, as
                        // the message says.
                        if (infos.InstallManager == null)
                        {
                            // Without an install manager in the definition, a missing licence ends
                            // the process.
                            System.Windows.MessageBox.Show("ライセンスがルートフォルダに存在しません。\nコンテナを終了します。",
                                "ライセンス認証エラー",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            System.Environment.Exit(0);
                        }

                        // The install manager is created from the definition like the other
                        // managers.
                        installManager = GetManager(infos.InstallManager) as IAboutInstallManager;
                    }

                    // 導入URIは、導入成功するまで無限に問い続けるループ。
                    while (true)
                    {
                        // ライセンスキーを入力するダイアログの準備をします
                        var dialog = new WpfLicenceDialog();
                        // The licence dialog is owned by this window and shown without a logo.
                        dialog.LogoImage = null;
                        dialog.Owner = this;

                        // ダイアログでキャンセルしたらabort
                        if (dialog.ShowDialog() == false)
                        {
                            // Only an explicit false result counts as a cancel, and it ends the
                            // process.
                            System.Windows.MessageBox.Show("ライセンスは導入されませんでした。\nコンテナを終了します。",
                                "ライセンス認証の中止",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                            System.Environment.Exit(0);
                        }

                        try
                        {
                            // 導入URIで処理したら、無事にライセンス導入して、成功するはず
                            installManager.UpdateLicence(dialog.LicenceKey, path);
                            // After a successful install, the inner loop ends and the outer loop
                            // tries to load the package again with the same path.
                            break;
                        }
                        catch (Exception)
                        {
                            // Any install failure shows this message and then asks for the key
                            // again.
                            System.Windows.MessageBox.Show("ライセンスは導入されませんでした。\n無効なURIです。",
                                "ライセンスの導入エラー",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
                        }
                    }
                    // 導入が成功したら、次のループでパッケージ読み込みを試みます。
                }
            }
        }

        /// <summary>
        /// 指定されたモジュールのオブジェクトを読み込み返します。
        /// </summary>
        /// <param name="module">モジュールの情報</param>
        /// <returns>オブジェクト</returns>
        /// <exception cref="Exception">指定されたモジュールのオブジェクトが生成できなかった</exception>
        private object GetManager(AboutPlugin.PluginModule module)
        {
            // The module path resolves against the current directory, and the file at that path is
            // loaded.
            string path = Path.GetFullPath(module.Path);
            Assembly asm = Assembly.LoadFile(path);
            Type type = asm.GetType(module.Type);
            // A non-empty Config is passed as the only constructor argument. Otherwise the
            // parameterless constructor is used.
            var parameters = new object[] { module.Config };
            var instance = string.IsNullOrEmpty(module.Config) ? Activator.CreateInstance(type) : Activator.CreateInstance(type, parameters);
            if (instance == null)
            {
                // The error message starts with the module's Name when one is given.
                throw new Exception(string.Format("{0}マネージャをロードすることができません。", string.IsNullOrEmpty(module.Name) ? string.Empty : module.Name));
            }

            // Callers cast the result to the manager interface they expect.
            return instance;
        }

        /// <summary>
        /// ユーザログインマネージャからユーザログインを促し、
        /// ログイン出来た場合に、ルートパスを返します。ユーザリストの情報が無い場合は空文字。
        /// </summary>
        /// <param name="lm">ユーザ管理マネージャ</param>
        /// <param name="path">取得に失敗した場合のパス</param>
        /// <returns>ルートパス</returns>
        /// <exception cref="LoginCancelException">ユーザログインがキャンセルされました</exception>
        private string GetPackageRoot(AboutPlugin.IAboutLoginManager lm, string path)
        {
            // メインウィンドウの表示前に認証ウィンドウを表示して、認証OKなら次のフローに移る。
            // 認証NGならアプリケーション終了とする。

            bool result = true;
            // A login manager that supplies its own dialog is preferred over the built-in
            // WpfLoginDialog.
            if (lm is IAboutLoginDialog)
            {
                IAboutLoginDialog dlg = lm as IAboutLoginDialog;

                // 背景画像取得
                BitmapImage image = null;
                try
                {
                    // The container's title image serves as the dialog background when the file
                    // exists.
                    string loginBackgroundImagePath = Path.GetFullPath(m_containerSettings.Image);
                    if (File.Exists(loginBackgroundImagePath))
                    {
                        image = new BitmapImage(new Uri(loginBackgroundImagePath));
                    }
                }
                catch (Exception)
                {
                }

                // Any failure to resolve or load the image is ignored above, so the dialog opens
                // without a background.
                result = dlg.ShowLoginDialog(this, image);
            }
            else
            {
                // メインウィンドウの前に表示するように変更。
                var dlg = new WpfLoginDialog();
                // The built-in dialog is owned by this window and given the manager, so the login
                // is carried out through it.
                dlg.LogoImage = null;
                dlg.Owner = this;
                dlg.LoginManager = lm;
                result = dlg.ShowDialog().Value;
            }

            // A false result throws LoginCancelException, which MainWindow_OnLoaded catches to
            // close the window.
            if (result == false)
                throw new LoginCancelException() { Canceled = true };

            // After a successful login, the manager's Path is the user's folder part of the
            // package root.
            return GetPackageRoot(lm.Path, path);
        }

        /// <summary>
        /// 指定されたユーザ情報でログインを試み、ルートパスを返します。
        /// </summary>
        /// <param name="lm">ユーザ管理マネージャ</param>
        /// <param name="path">取得に失敗した場合のパス</param>
        /// <param name="user">ユーザ名</param>
        /// <param name="psw">パスワード</param>
        /// <returns>ルートパス</returns>
        private string GetPackageRoot(AboutPlugin.IAboutLoginManager lm, string path, string user, string psw)
        {
            // Login errors are ignored, and the root comes from whatever Path the manager holds
            // afterwards.
            try
            {
                // 匿名でログインしてみます。
                lm.LoginUser(user, psw);
            }
            catch (Exception)
            {
            }

            // 匿名ログインのカレントディレクトリを取得して返します。
            return GetPackageRoot(lm.Path, path);
        }

        /// <summary>
        /// ユーザのパスと基準のパスからルートパスを決定します。
        /// </summary>
        /// <param name="userPath">ユーザのパス</param>
        /// <param name="path">基準のパス</param>
        /// <returns>ルートパス</returns>
        private string GetPackageRoot(string userPath, string path)
        {
            // A null or empty user path leaves the base path unchanged.
            if (!string.IsNullOrEmpty(userPath))
            {
                // userPath に http: 又は https: を含んでいたら、それは外部のURIだから
                // 前回のパス path と結合しない。（外部URIがフォルダ名として潜在しているかもしれないから）
                if ((userPath.IndexOf("http:") == -1) && (userPath.IndexOf("https:") == -1))
                {
                    // The combined path becomes the package root that LoadUserPackage loads from.
                    path = Path.Combine(path, userPath);
                }
                else
                {
                    // A user path containing http: or https: is used as is, without the base
                    // folder.
                    path = userPath;
                }
            }

            // The result is null only when the base path was null and no user path replaced it.
            return path;
        }

        #endregion

        #region - Message Utility -

        /// <summary>
        /// 指定されたメッセージを表示します。
        /// </summary>
        /// <param name="message">動作メッセージ</param>
        private void ShowMessage(string message)
        {
            // Informational messages use the shared title and the Asterisk icon.
            System.Windows.MessageBox.Show(message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// 指定されたエラーメッセージを表示します。
        /// </summary>
        /// <param name="message">エラーメッセージ</param>
        /// <param name="ex">例外</param>
        private void ShowErrorMessage(string message, Exception ex)
        {
            // The exception message is added on a new line below the caption and shown with the
            // Warning icon.
            System.Windows.MessageBox.Show(message + "\r\n" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        #endregion
    }
}
