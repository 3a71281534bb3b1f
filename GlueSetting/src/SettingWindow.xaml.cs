/*
 * Runs a WPF settings window for a tree of libraries. On load, the window reads optional window
 * settings from about-settingtool.txt. It builds the tree from a plugin assembly named in
 * viewers.txt and creates a context menu with actions to open, create, copy and delete libraries.
 * Selecting a tree node records the active library and its parent in m_activeApplication and
 * m_activeParentApplication; the menu handlers read these two fields. Creating or copying a
 * library writes a usercreation.txt marker into the new folder, and delete is offered and allowed
 * only where that marker exists. The package-settings.txt of the parent folder is kept in step
 * with each create and delete.
 */
using About;
using AboutPlugin;
using AboutUtil;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using System.Diagnostics;

using AboutOperationalUtil.Resources;

namespace GlueSetting
{
    /// <summary>
    /// SettingWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingWindow : Window
    {
        /// <summary>
        /// ロードフラグ
        /// </summary>
        private bool m_loaded;
        /// <summary>
        /// アクティブアプリケーション
        /// </summary>
        private IAboutPlugin m_activeApplication;
        /// <summary>
        /// アクティブ親アプリケーション
        /// </summary>
        private IAboutPlugin m_activeParentApplication;
        /// <summary>
        /// ツリー用コンテキストメニュー
        /// </summary>
        private ContextMenu m_contextMenu;
        /// <summary>
        /// ルート設定マネージャー
        /// </summary>
        private SimpleConfigManager m_rootConfigManger;
        /// <summary>
        /// ツール設定
        /// </summary>
        private SettingToolConfiguration m_toolConfig;
        /// <summary>
        /// コピー、新規書庫展開時に作成するユーザ作成書庫記述用のファイル名
        /// </summary>
        private const string USER_CREATION_FILE_NAME = "usercreation.txt";

        /// <summary>
        /// 
        /// </summary>
        public SettingWindow()
        {
            // Builds the XAML elements. Keeping m_loaded false makes
            // appContainer_SelectedNodeChanged ignore any selection events raised before
            // Window_Loaded has finished its whole sequence.
            InitializeComponent();
            m_loaded = false;
            m_activeApplication = null;
        }

        /// <summary>
        /// Window_Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Making the tool's own folder the current directory lets relative paths resolve
                // against it, such as module.Path in LoadPackages, which goes through
                // Path.GetFullPath.
                string toolExePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                System.IO.Directory.SetCurrentDirectory(toolExePath);

                // The default title is set before LoadAndApplyToolInformation, so a WindowTitle in
                // the tool configuration can replace it. Any message box shown during loading
                // already uses this title.
                AboutUtil.CommonVariables.MessageTitle = "汎用設定ツール";
                this.librarySettingControl.SetCloseButtonVisibility(true);

                //LogWriterのInitialize
                AboutUtil.LogWriter.ReadConfig("AboutSettingTool_log.txt");
                // The logger is configured before its first write. Every later log call in this
                // class depends on it.
                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.INFO, "汎用設定ツール 開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                // The root configuration manager must exist before LoadAndApplyToolInformation and
                // LoadTree run, because both read their files through it.
                m_rootConfigManger = new SimpleConfigManager(toolExePath);
                //About設定ツール情報定義をロードして、適用する。
                LoadAndApplyToolInformation();

                //適用後にツールのタイトルに設定
                this.Title = AboutUtil.CommonVariables.MessageTitle;

                //操作ログの初期化
                InitializeOperationalLog();
                // The login entry can only be written after InitializeOperationalLog has loaded
                // the operational log configuration.
                AboutOperationalUtil.OperationalLogWriter.WriteLogin(AboutOperationalUtil.Resources.ResourcesOperationalContent.StartedLogin, null, string.Empty); //操作ログ書き出し

                // Shows the wait cursor during the tree load. The finally block resets it even
                // when a step throws.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                // Plugins are loaded and the tree is built first, then the menu is created. The
                // menu is attached to the tree only later, when SetTreeMenuVisibility runs on a
                // selection.
                LoadTree();
                CreateTreeContextMenu();

                AboutOperationalUtil.OperationalLogWriter.WriteLogin(AboutOperationalUtil.Resources.ResourcesOperationalContent.FinishedLogin, null, string.Empty); //操作ログ書き出し
                // m_toolConfig stays null when about-settingtool.txt is missing or fails to
                // deserialize. In that case the control keeps its own header option.
                if (m_toolConfig != null)
                    this.librarySettingControl.BlockItemHeaderOption = m_toolConfig.BlockItemHeaderOption;
                    
                //イベント登録
                this.librarySettingControl.WindowCloseRequest += librarySettingControl_WindowCloseRequest;
                // The settings control raises these two events to ask the window to reload the
                // tree or to close.
                this.librarySettingControl.WindowReloadRequest += librarySettingControl_WindowReloadRequest;

                // Set only after every step above has succeeded. If any step throws, m_loaded
                // stays false and every later selection change is ignored.
                m_loaded = true;

            }
            catch (Exception ex)
            {
                // A startup failure is written to both the technical log and the operational log,
                // then shown to the user. The window stays open.
                AboutUtil.LogWriter.WriteException("初期化に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                AboutOperationalUtil.OperationalLogWriter.WriteFailedOpe(AboutOperationalUtil.Resources.ResourcesOperationalType.LoginAndShutdown, AboutOperationalUtil.Resources.ResourcesOperationalType2.Login, AboutOperationalUtil.Resources.ResourcesOperationalContent.FailedLogin, null, ex); //操作ログ書き出し

                ShowErrorMessage("初期化に失敗しました。", ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

        }

        /// <summary>
        /// リロード依頼
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void librarySettingControl_WindowReloadRequest(object sender, EventArgs e)
        {
            try
            {
                // The parent library's path is passed as both the base and the target of the
                // reload. Any exception here is swallowed, including the one raised when no parent
                // is active.
                ReloadTreeContainer(this.m_activeParentApplication.AppPath, this.m_activeParentApplication.AppPath);
            }
            catch { }
        }
        /// <summary>
        /// 終了依頼
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void librarySettingControl_WindowCloseRequest(object sender, EventArgs e)
        {
            try
            {
                // Closing raises Window_Closed, which writes the shutdown entry to the operational
                // log.
                this.Close();
            }
            catch { }
        }
        /// <summary>
        /// About設定ツール情報定義をロードして、適用する。
        /// </summary>
        private void LoadAndApplyToolInformation()
        {
            try
            {
                // Each guard returns quietly, so a missing manager, a missing file or a null
                // result leaves the XAML defaults in place.
                if (m_rootConfigManger == null)
                    return;
                if (!m_rootConfigManger.Exists("about-settingtool.txt"))
                    return;
                // Deserialization errors land in the catch below. In that case m_toolConfig keeps
                // its previous value.
                this.m_toolConfig = (SettingToolConfiguration)(m_rootConfigManger.Deserialize(typeof(SettingToolConfiguration), "about-settingtool.txt"));
                if (m_toolConfig == null)
                    return;
                
                //幅の調整
                if (m_toolConfig.InitialTreeWidth > 100)
                    this.columnDefinition_Tree.Width = new GridLength(m_toolConfig.InitialTreeWidth);

                // Sizes of 100 or less are ignored, which includes 0 for an unset value. For
                // example, InitialWidth 1024 sets Width to 1024, while 80 keeps the XAML width.
                // The tree column width above follows the same threshold.
                if (m_toolConfig.InitialWidth > 100)
                    this.Width = m_toolConfig.InitialWidth;
                

                if (m_toolConfig.InitialHeight > 100)
                    this.Height = m_toolConfig.InitialHeight;
                
                // A null or empty WindowTitle keeps the default. Window_Loaded copies MessageTitle
                // into Title only after this method returns.
                if (!string.IsNullOrEmpty(m_toolConfig.WindowTitle))
                {
                    AboutUtil.CommonVariables.MessageTitle = m_toolConfig.WindowTitle;
                }
            }
            catch (Exception e)
            {
                // Errors here are not fatal. Startup continues with whatever values were applied
                // before the exception.
                AboutUtil.LogWriter.WriteException("設定がロードできませんでした。処理は継続します。", e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("設定がロードできませんでした。処理は継続します。", e);
            }

        }

        /// <summary>
        /// 操作ログの初期化
        /// </summary>
        private void InitializeOperationalLog()
        {
            string toolExePath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // Uses a separate configuration manager rooted at the same tool folder as
            // m_rootConfigManger.
            AboutOperationalUtil.OperationalLogWriter.Load(new AboutPlugin.SimpleConfigManager(toolExePath));
        }

        /// <summary>
        /// 書庫の削除処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteLibraryMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Deletion checks, in order: a selected library, its usercreation.txt marker, a
                // parent library, and a package-settings.txt in the parent. Only then does it ask
                // for confirmation.
                LogWriter.Write(LogLevel.DEBUG, "書庫の削除開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                // m_activeApplication is null when the root, or a node carrying no plugin, is
                // selected.
                if (m_activeApplication == null)
                {
                    ShowNormalMessage("削除する書庫を選択してください。");
                    return;
                }

                //使用ユーザ記述テキストのチェック
                if (!IsExistUserCreationText(m_activeApplication.AppPath))
                {
                    // Only folders that hold the usercreation.txt marker written by
                    // CreateGuidepostFile can be deleted. Any other library is refused here.
                    ShowNormalMessage(string.Format("書庫[{0}]は削除できません。", m_activeApplication.AppTitle));
                    return;
                }

                // A parent is required because the parent's package-settings.txt lists this
                // library and must be updated.
                if (m_activeParentApplication == null)
                {
                    ShowNormalMessage(string.Format("書庫[{0}]は削除できません。", m_activeApplication.AppTitle));
                    return;
                }

                //パッケージ設定を取得(親フォルダにパッケージ設定が存在しなければ、処理終了)
                var packageSetting = GetPackageSettings(m_activeParentApplication.AppPath);
                // Returns before anything on disk is touched when the parent has no
                // package-settings.txt.
                if (packageSetting == null)
                {
                    ShowNormalMessage(string.Format("書庫[{0}]は削除できません。\r\n親のパッケージ設定が見つかりません。", m_activeApplication.AppTitle));
                    return;
                }

                // Only a No answer cancels. Yes carries on to the irreversible folder removal.
                if (MessageBox.Show(string.Format("書庫[{0}]を削除します。\r\nよろしいですか？", m_activeApplication.AppTitle), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    LogWriter.Write(LogLevel.DEBUG, "書庫の削除キャンセル", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    return;
                }

                LogWriter.Write(LogLevel.INFO, string.Format("書庫[{0}]の削除開始", m_activeApplication.AppTitle), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                // The finally block resets this cursor.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                #region パッケージ設定を取得 削除処理

                //ディレクトリ削除
                RemoveFolder(m_activeApplication.AppPath);
                //パッケージ設定情報から、削除

                if (packageSetting.Folders != null && packageSetting.Folders.Count > 0)
                {
                    // Matches an entry whose Path is either the full folder path or only the
                    // folder name; Find returns the first match. CreateLibrary stores only the
                    // name, so for AppPath C:\lib\Sales an entry with Path "Sales" matches.
                    var targetItem = packageSetting.Folders.Find(s => s.Path == m_activeApplication.AppPath || s.Path == Path.GetFileName(m_activeApplication.AppPath));
                    // The folder is already gone at this point. A missing list entry is only
                    // logged, and deletion continues.
                    if (targetItem == null)
                    {
                        LogWriter.Write(LogLevel.INFO, "パッケージ設定に削除対象のApplicationFolderItemが見つかりません。処理を続行します。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    }
                    else
                    {
                        packageSetting.Folders.Remove(targetItem);
                        // Writes the reduced list back by overwriting the parent's
                        // package-settings.txt.
                        SerializePackageSettings(packageSetting, m_activeParentApplication.AppPath);
                    }
                }
                // Tells the settings control to drop the library it may still be showing.
                this.librarySettingControl.RemoveLibrary(m_activeApplication.AppPath);

                #endregion

                // The success message is shown before the tree is rebuilt around the parent.
                ShowNormalMessage(string.Format("書庫[{0}]を削除しました。", m_activeApplication.AppTitle));

                //ツリー再作成
                ReloadTreeContainer(this.m_activeParentApplication.AppPath, this.m_activeParentApplication.AppPath);

                LogWriter.Write(LogLevel.INFO, string.Format("書庫[{0}]の削除正常終了", m_activeApplication.AppTitle), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            }
            catch (Exception ex)
            {
                // Any exception, including one from RemoveFolder partway through deleting files,
                // ends here. Nothing already removed is restored.
                LogWriter.WriteException("書庫の削除に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫の削除に失敗しました。", ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

        }
        /// <summary>
        /// ツリーをリロードする
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="appPath"></param>
        private void ReloadTreeContainer(string basePath, string appPath)
        {
            try
            {
                // Unlike most methods in this class, this one catches nothing. Exceptions go to
                // the caller, and only the cursor is reset.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                //ツリー再作成
                this.appContainer.SetExpandNode(basePath, appPath);
                // SetExpandNode is called before LoadTree, so the container already holds the
                // paths to expand when the packages are added again.
                this.LoadTree();
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// 指定されたフォルダ以下の再帰的にすべてのファイルの
        /// 読み取り専用属性を削除する。
        /// RemoveReadOnlyAttribute
        /// </summary>
        /// <param name="dirInfo">DirectoryInfo</param>
        private void RemoveReadOnlyAttribute(DirectoryInfo dirInfo)
        {
            //ディレクトリ以下のすべてのファイル、ディレクトリの属性を削除
            foreach (FileInfo fi in dirInfo.GetFiles())
            {
                // Tests the ReadOnly flag alone. Assigning Normal then clears every other
                // attribute of that file as well, such as Hidden.
                if ((fi.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    fi.Attributes = FileAttributes.Normal;
                }
            }


            //再帰を使って、サブディレクトリ以下のすべてのディレクトリも同様に処理する
            foreach (DirectoryInfo di in dirInfo.GetDirectories())
            {
                // Recursion depth equals the depth of the folder tree, so each nested file is
                // reached.
                RemoveReadOnlyAttribute(di);
            }
        }

        /// <summary>
        /// RemoveFolder
        /// </summary>
        /// <param name="dirPath"></param>
        private void RemoveFolder(string dirPath)
        {
            // Read-only flags are cleared first because DirectoryInfo.Delete(true) fails on
            // read-only files.
            DirectoryInfo di = new DirectoryInfo(dirPath);

            //属性を削除
            RemoveReadOnlyAttribute(di);

            //フォルダが読み取り専用なら、読み取り専用を解除する
            if ((di.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                // Assigning Directory alone removes ReadOnly and any other attributes from the top
                // folder itself.
                di.Attributes = FileAttributes.Directory;
            }

            //フォルダを根こそぎ削除
            di.Delete(true);
        }

        /// <summary>
        /// 使用ユーザ記述テキストのチェック
        /// </summary>
        /// <param name="dirPath"></param>
        /// <returns></returns>
        private bool IsExistUserCreationText(string dirPath)
        {
            // Only the file's presence counts. Its contents are never read, so an empty file is
            // enough.
            string path = Path.Combine(dirPath, USER_CREATION_FILE_NAME);
            return File.Exists(path);
        }

        #region PanckageSettings ファイル関連メソッド
        
        /// <summary>
        /// 指定したパスのパッケージ設定を取得する。
        /// 存在しない場合は、Nullを返す。
        /// GetPackageSettings
        /// </summary>
        /// <returns></returns>
        private AboutPlugin.PackageSettings GetPackageSettings(string dirPath)
        {
            // Creates a fresh manager for each call, rooted at the given folder.
            var settingManager = new AboutPlugin.SimpleConfigManager(dirPath);
            if (settingManager == null)
            {
                LogWriter.Write(LogLevel.INFO, "設定マネージャーが取得できませんでした。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return null;
            }

            AboutPlugin.PackageSettings setting = null;
            // A missing file yields null. Deserialization errors are not caught here and go to the
            // caller.
            if (settingManager.Exists("package-settings.txt"))
            {
                setting = (AboutPlugin.PackageSettings)settingManager.Deserialize(typeof(AboutPlugin.PackageSettings), "package-settings.txt");
            }

            return setting;

        }
        /// <summary>
        /// 指定したパスにパッケージ設定をシリアライズを行う
        /// SerializePackageSettings
        /// </summary>
        /// <param name="setting"></param>
        private void SerializePackageSettings(AboutPlugin.PackageSettings setting, string dirPath)
        {
            // Same per-folder manager as GetPackageSettings, so the write goes to
            // dirPath\package-settings.txt.
            var settingManager = new AboutPlugin.SimpleConfigManager(dirPath);
            if (settingManager == null)
            {
                LogWriter.Write(LogLevel.INFO, "設定マネージャーが取得できませんでした。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return;
            }

            // Replaces the whole file with the serialized object.
            settingManager.Serialize(typeof(PackageSettings), "package-settings.txt", setting);
        }

        #endregion

        #region ApplicationSettings ファイル関連メソッド
        
        /// <summary>
        /// 指定したパスのアプリケーション設定を取得する。
        /// 存在しない場合は、Nullを返す。
        /// GetApplicationSettings
        /// </summary>
        /// <returns></returns>
        private ApplicationSettings GetApplicationSettings(string dirPath)
        {
            // Same pattern as GetPackageSettings, for application-settings.txt.
            var settingManager = new AboutPlugin.SimpleConfigManager(dirPath);
            if (settingManager == null)
            {
                LogWriter.Write(LogLevel.INFO, "設定マネージャーが取得できませんでした。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return null;
            }

            ApplicationSettings setting = null;
            // A missing file yields null. Errors go to the caller.
            if (settingManager.Exists("application-settings.txt"))
            {
                setting = (ApplicationSettings)settingManager.Deserialize(typeof(ApplicationSettings), "application-settings.txt");
            }

            return setting;

        }
        /// <summary>
        /// 指定したパスにアプリケーション設定をシリアライズを行う
        /// SerializeApplicationSettings
        /// </summary>
        /// <param name="setting"></param>
        private void SerializeApplicationSettings(ApplicationSettings setting, string dirPath)
        {
            // Per-folder manager, as in the other helpers.
            var settingManager = new AboutPlugin.SimpleConfigManager(dirPath);
            if (settingManager == null)
            {
                LogWriter.Write(LogLevel.INFO, "設定マネージャーが取得できませんでした。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return;
            }

            // Overwrites dirPath\application-settings.txt.
            settingManager.Serialize(typeof(ApplicationSettings), "application-settings.txt", setting);
        }

        #endregion

        /// <summary>
        /// 書庫のコピーまたは新規作成
        /// </summary>
        /// <param name="baseLibraryPath">基礎となるライブラリのパス</param>
        /// <param name="targetLibraryDirectory">ライブラリを設置するディレクトリ</param>
        /// <param name="newLibraryName">ライブラリの設置先ディレクトリの名称</param>
        private void CreateLibrary(string baseLibraryPath, string targetLibraryDirectory, string newLibraryName)
        {
            try
            {
                // Copies baseLibraryPath into targetLibraryDirectory\newLibraryName, then
                // registers the new folder, renames it and marks it.
                LogWriter.Write(LogLevel.INFO, string.Format("書庫[{0}]作成処理開始\r\nFrom:{1}\r\nTo:{2}", newLibraryName, baseLibraryPath, targetLibraryDirectory), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                //ライブラリディレクトリパス
                string libraryDirectory = System.IO.Path.Combine(targetLibraryDirectory, newLibraryName);
                // Reset in the finally block, including on the early return after a cancel.
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;

                // Returns false only when the user cancels the copy. Other copy errors throw and
                // are reported by the catch below.
                if (!CreateLibraryFolder(baseLibraryPath, libraryDirectory, newLibraryName))//実際にフォルダを作成する。
                    return;

                //パッケージ設定の作成
                var basePackageSetting = GetPackageSettings(targetLibraryDirectory);
                // The new library is registered only when the target folder's package-settings.txt
                // exists and already has at least one folder entry. A null or empty list leaves it
                // unregistered.
                if (basePackageSetting != null)
                {
                    if (basePackageSetting.Folders != null && basePackageSetting.Folders.Count > 0)
                    {
                        var folderItem = new AboutPlugin.ApplicationFolderItem();
                        // Stores the name alone as a relative Path. This is why deletion also
                        // matches on Path.GetFileName. For example, a list of two entries gains a
                        // third with Path "NewLib".
                        folderItem.Path = newLibraryName;
                        folderItem.Title = new AboutPlugin.TitleItem();
                        folderItem.Title.Name = newLibraryName;
                        basePackageSetting.Folders.Add(folderItem);
                        SerializePackageSettings(basePackageSetting, targetLibraryDirectory);
                    }
                }

                // The copied folder carries the base library's own settings files, so their titles
                // are replaced with the new name.
                var packageSetting = GetPackageSettings(libraryDirectory);
                if (packageSetting != null)
                {
                    if (packageSetting.Title != null)
                    {
                        // Changed only when a Title object exists. A null Title leaves the file
                        // unwritten.
                        packageSetting.Title.Name = newLibraryName;

                        SerializePackageSettings(packageSetting, libraryDirectory);
                    }
                }

                var applicationSetting = GetApplicationSettings(libraryDirectory);
                if (applicationSetting != null)
                {
                    if (applicationSetting.Title != null)
                    {
                        // Same rule for application-settings.txt: a null Title leaves it
                        // untouched.
                        applicationSetting.Title.Name = newLibraryName;
                        SerializeApplicationSettings(applicationSetting, libraryDirectory);
                    }
                }

                // The marker makes the new library deletable later. Its own failures are logged
                // and do not stop this method.
                CreateGuidepostFile(libraryDirectory);
                // After this message, the tree is rebuilt with the active library as base and the
                // new folder as target.
                MessageBox.Show(string.Format("[{0}]を作成しました。", newLibraryName), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);

                //ツリー再作成
                ReloadTreeContainer(this.m_activeApplication.AppPath, libraryDirectory);

                LogWriter.Write(LogLevel.INFO, "書庫の新規作成 正常終了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception e)
            {
                // Any failure in the copy or in the settings updates ends here. Files already
                // copied stay on disk.
                LogWriter.WriteException("書庫の新規作成に失敗しました。", e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫の新規作成に失敗しました。", e);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// GetuidepostFileを作成する。
        /// </summary>
        /// <param name="dirPath"></param>
        private void CreateGuidepostFile(string dirPath)
        {
            try
            {
                LogWriter.Write(LogLevel.DEBUG, "書庫の編集許可ファイルの作成 Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                // The same file name that IsExistUserCreationText checks.
                string path = Path.Combine(dirPath, USER_CREATION_FILE_NAME);
                // With append false, the file is created or truncated. Nothing is written, so an
                // empty file results.
                using (System.IO.StreamWriter fw = new StreamWriter(path, false, System.Text.Encoding.GetEncoding("Shift_JIS")))
                {
                        fw.Close();
                }
                LogWriter.Write(LogLevel.DEBUG, "書庫の編集許可ファイルの作成 End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception e)
            {
                // Swallowed so that creation still completes. A library left without the marker
                // cannot be deleted through the menu.
                LogWriter.WriteException("書庫の編集許可ファイルの作成に失敗しました。", e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 書庫のコピーで新規書庫を作る。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CopyLibraryMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Copying needs a selected library that has its own package-settings.txt, because
                // the copy is placed inside it.
                LogWriter.Write(LogLevel.INFO, "書庫のコピー処理開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                if (m_activeApplication == null)
                {
                    MessageBox.Show("書庫を選択してください。", AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                //パッケージ設定を取得(存在しなければ、処理終了)
                var packageSetting = GetPackageSettings(m_activeApplication.AppPath);
                // Without package-settings.txt in the selected library, nothing is copied.
                if (packageSetting == null)
                {
                    LogWriter.Write(LogLevel.INFO, "パッケージ設定が見つかりません。" + "\r\n" + m_activeApplication.AppPath, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    MessageBox.Show("パッケージ設定が見つかりません。" + "\r\n" + m_activeApplication.AppPath, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                //エクスプローラ上画面に表示されているツリービューのノードリストを取得する。
                GlueSetting.Dialogs.CopyLibraryDialog win = new GlueSetting.Dialogs.CopyLibraryDialog();
                // Owner makes the dialog modal over this window.
                win.Owner = this;
                // Gives the dialog the current tree nodes, from which it offers the library to
                // copy.
                win.NodeCollection = this.appContainer.GetNodeCollection(); //ツリーが表示されているエクスプローラのコンテナからノードリストを取得する。
                win.TargetLibraryName = m_activeApplication.AppTitle;
                // The selected library is the destination folder for the copy.
                win.TargetLibraryDirectory = m_activeApplication.AppPath;

                // ShowDialog returns a nullable bool, so both null and false count as a cancel.
                if (win.ShowDialog() == true)
                {
                    string newLibraryName = win.NewLibraryName;
                    LogWriter.Write(LogLevel.INFO, string.Format("書庫[{0}]から[{1}]へのコピー処理開始", m_activeApplication.AppTitle, newLibraryName), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                    // The source comes from the dialog and the destination is under the active
                    // library. CreateLibrary reports its own failures, so control returns here and
                    // the next line is logged either way.
                    CreateLibrary(win.CopyBaseLibraryPath, m_activeApplication.AppPath, win.NewLibraryName);

                    LogWriter.Write(LogLevel.INFO, "書庫のコピー処理正常終了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
                else
                {
                    LogWriter.Write(LogLevel.INFO, "書庫のコピー処理キャンセル", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }

            }
            catch (Exception ex)
            {
                // Catches errors from the dialog itself or from the checks above. CreateLibrary
                // handles its own.
                LogWriter.WriteException("書庫のコピーに失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫のコピーに失敗しました。", ex);
            }
        }


        /// <summary>
        /// Directoryのコピーを行う。
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="targetPath"></param>
        /// <param name="libraryName"></param>
        /// <returns></returns>
        private bool CreateLibraryFolder(string basePath, string targetPath, string libraryName)
        {
            try
            {
                // Shows the shell's progress and conflict dialogs. ThrowException makes a user
                // cancel surface as OperationCanceledException, and other IO errors go to the
                // caller.
                Microsoft.VisualBasic.FileIO.FileSystem.CopyDirectory(
                    basePath,
                    targetPath,
                    Microsoft.VisualBasic.FileIO.UIOption.AllDialogs,
                    Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
            }
            catch (OperationCanceledException)
            {
                // Only cancellation is handled here, with a notice to the user.
                MessageBox.Show("書庫のコピーをキャンセルしました。",
                                AboutUtil.CommonVariables.MessageTitle,
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);

                // false tells CreateLibrary to stop before touching any settings.
                return false;
            }

            // Reached only when the copy finished without an exception.
            return true;
        }

        /// <summary>
        /// 書庫の追加
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CreatLibraryMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Creates a new library from the template folder inside the selected library.
                LogWriter.Write(LogLevel.INFO, "書庫の新規作成 開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                // A library must be selected because it becomes the parent of the new one.
                if (this.m_activeApplication == null)
                {
                    MessageBox.Show("書庫を選択してください。",
                                               AboutUtil.CommonVariables.MessageTitle,
                                               MessageBoxButton.OK,
                                               MessageBoxImage.Asterisk);
                    return;
                }
                //パッケージ設定を取得(存在しなければ、処理終了)
                var packageSetting = GetPackageSettings(m_activeApplication.AppPath);
                // The selected library must have package-settings.txt to receive a new library.
                if (packageSetting == null)
                {
                    LogWriter.Write(LogLevel.INFO, "パッケージ設定が見つかりません。" + "\r\n" + m_activeApplication.AppPath, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    MessageBox.Show(string.Format("[{0}]には書庫を作成できません。\r\n\r\nパッケージ設定が見つかりません。\r\n場所：{1}", this.m_activeApplication.AppTitle, this.m_activeApplication.AppPath), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                GlueSetting.Dialogs.CreateLibraryDialog win = new GlueSetting.Dialogs.CreateLibraryDialog();
                // Owner makes the dialog modal over this window.
                win.Owner = this;
                // The template folder sits under the container's root directory. For example, a
                // root of C:\tools gives C:\tools\LibraryTemplate.
                string templateDirectory = System.IO.Path.Combine(this.appContainer.GetRootDir(), "LibraryTemplate");

                // The template folder, the selected library's path and its title are passed in to
                // configure the dialog.
                win.TemplateDirectory = templateDirectory;
                win.BaseLibraryDirectory = this.m_activeApplication.AppPath;
                win.TargetLibraryName = this.m_activeApplication.AppTitle;

                // 新規作成
                if (win.ShowDialog() == true)
                {
                    // The name chosen in the dialog becomes the new folder name under the selected
                    // library.
                    string newLibraryName = win.NewLibraryName;
                    LogWriter.Write(LogLevel.INFO, string.Format("書庫[{0}]への[{1}]追加処理開始", m_activeApplication.AppTitle, newLibraryName), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    // The source is read back from the dialog after it closes, not from the local
                    // templateDirectory.
                    CreateLibrary(win.TemplateDirectory, m_activeApplication.AppPath, newLibraryName);
                    LogWriter.Write(LogLevel.INFO, "書庫の新規作成 正常終了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
                else
                {
                    LogWriter.Write(LogLevel.INFO, "書庫の新規作成キャンセル", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
            }
            catch (Exception ex)
            {
                // Catches dialog or check failures. CreateLibrary reports its own.
                LogWriter.WriteException("書庫の新規作成に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫の新規作成に失敗しました。", ex);
            }
        }

        /// <summary>
        /// appContainer_SelectedNodeChanged
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appContainer_SelectedNodeChanged(object sender, EventArgs e)
        {
            // Ignores selection events until Window_Loaded has completed successfully.
            if (m_loaded == false)
            {
                return;
            }

            LogWriter.Write(LogLevel.DEBUG, "Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            try
            {
                // Defaults, replaced in each branch below.
                System.Windows.Media.Imaging.BitmapImage image = null;
                string title = string.Empty;

                // The as-cast yields null for nodes that carry no plugin.
                AboutPlugin.IAboutPlugin package = this.appContainer.SelectedNode as AboutPlugin.IAboutPlugin;
                AboutPlugin.IAboutPlugin parentPackage = null;
                try
                {
                    // ParentNode is the tree node above; the plug-in is the one it carries (null at
                    // the root). A failure here is swallowed and the parent is treated as null.
                    parentPackage = this.appContainer.ParentNode?.Tag as AboutPlugin.IAboutPlugin;
                }
                catch { }
                // For a plugin node, its title and image are used. 29.png is the fallback when the
                // plugin image is missing or cannot be converted.
                if (package != null)
                {
                    title = package.AppTitle;
                    image = ConvertImageToWpfBitmap(package.Image);
                    if (image == null)
                        image = new BitmapImage(new Uri("../images/29.png", UriKind.Relative));
                }
                else
                {
                    // For a resource container node, the library is the plugin on its parent node,
                    // and the parent library is the plugin two levels up. If container C sits
                    // under library B, B becomes active and B's parent becomes the parent.
                    AboutPlugin.IAboutResourceContainer container = this.appContainer.SelectedNode as AboutPlugin.IAboutResourceContainer;

                    if (container != null)
                    {
                        //パッケージはコンテナの親にいる。
                        package = this.appContainer.ParentNode?.Tag as AboutPlugin.IAboutPlugin;
                        parentPackage = this.appContainer.ParentNode?.ParentNode?.Tag as AboutPlugin.IAboutPlugin;
                        title = container.Name;
                        image = GetBitmapImage(container.ImagePath, new Uri("../images/29.png", UriKind.Relative));
                    }
                    else
                    {
                        // Any other node, such as the root, leaves no active library and shows the
                        // 66.png image.
                        title = "書庫を選択してください。";
                        package = null;
                        image = new BitmapImage(new Uri("../images/66.png", UriKind.Relative)); ;
                    }
                }
                // Returns early when the same library is selected again, for example when moving
                // between two containers of one library. The control is not reloaded and the
                // parent is not changed. Two null selections in a row also return here.
                if (this.m_activeApplication == package)
                    return;
                this.m_activeApplication = package;
                // The active and parent fields change together. The menu handlers rely on both.
                this.m_activeParentApplication = parentPackage;
                // The control receives the package even when it is null, together with the title
                // and image chosen above.
                this.librarySettingControl.LoadApplication(package, title, image);

                // Menu visibility is updated only when a library is active. Otherwise the previous
                // state stays.
                if (this.m_activeApplication == null)
                {
                    LogWriter.Write(LogLevel.WARN, "ルートディレクトリの選択", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
                else
                {
                    LogWriter.Write(LogLevel.INFO, string.Format("書庫[{0}]の表示を開始", title), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    //ツリーメニューの可視性を設定する
                    SetTreeMenuVisibility(this.m_activeApplication);
                }

                LogWriter.Write(LogLevel.INFO, "End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("書庫の選択処理に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫の選択処理に失敗しました。", ex);
            }

        }

        /// <summary>
        /// MenuItemのClickイベントハンドラ
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // Shows the clicked item's header text in a message box.
            MessageBox.Show(item.Header.ToString());
        }

        /// <summary>
        /// ツリー用のコンテキストメニューを作る
        /// </summary>
        private void CreateTreeContextMenu()
        {
            // The menu is built once. Items carry fixed names so that SetTreeMenuVisibility can
            // find them by Name.
            ContextMenu menu = new ContextMenu();

            MenuItem item0 = new MenuItem();
            item0.Header = "書庫フォルダを開く";
            // Opens the active library's folder. With no active library it falls back to the
            // parent's folder, and with neither it does nothing.
            item0.Click += (sender, e) =>
            {
                string directoryPath = string.Empty;
                if (this.m_activeApplication == null)
                {
                    if (m_activeParentApplication != null)
                    {
                        var package = this.m_activeParentApplication as AboutPlugin.IAboutPlugin;
                        if (package != null)
                            directoryPath = package.AppPath;
                    }
                }
                else
                {
                    directoryPath = this.m_activeApplication.AppPath;
                }

                // An empty path means nothing is selected, so Explorer is not started.
                if (directoryPath.Length > 0)
                    System.Diagnostics.Process.Start("explorer.exe", directoryPath);
            };
            // The icon is loaded through a pack URI from the AboutWpf assembly.
            item0.Icon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/AboutWpf;component/images/MyDocuments16.png")),
                Width = 16,
                Height = 16
            };
            menu.Items.Add(item0);

            MenuItem item = new MenuItem();
            // The name is matched against the constants in SetTreeMenuVisibility.
            item.Name = MENU_NAME_CREATE_LIBRARY;
            item.Header = "書庫を新規作成する";
            item.Click += new RoutedEventHandler(CreatLibraryMenu_Clicked);
            // Starts collapsed. SetTreeMenuVisibility shows it for libraries that have
            // package-settings.txt.
            item.Visibility = Visibility.Collapsed;
            item.Icon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/AboutWpf;component/images/CreateFolder16.png")),
                Width = 16,
                Height = 16
            };

            menu.Items.Add(item);

            MenuItem item2 = new MenuItem();
            item2.Name = MENU_NAME_COPY_LIBRARY;
            item2.Header = "書庫を複製して作成する";
            item2.Click += new RoutedEventHandler(CopyLibraryMenu_Clicked);
            // Starts collapsed, like the create item. Visible under the same rule.
            item2.Visibility = Visibility.Collapsed;
            item2.Icon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/AboutWpf;component/images/Move16.png")),
                Width = 16,
                Height = 16
            };

            menu.Items.Add(item2);

            MenuItem item3 = new MenuItem();
            item3.Name = MENU_NAME_DELETE_LIBRARY;
            item3.Header = "書庫を削除する";
            item3.Click += new RoutedEventHandler(DeleteLibraryMenu_Clicked);
            // Starts collapsed. Shown only for libraries that have the usercreation.txt marker.
            item3.Visibility = Visibility.Collapsed;
            item3.Icon = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/AboutWpf;component/images/Delete16.png")),
                Width = 16,
                Height = 16
            };

            menu.Items.Add(item3);
            // Kept in a field and attached to the tree on each selection by SetTreeMenuVisibility.
            this.m_contextMenu = menu;
        }

        /// <summary>
        /// 操作用メニュー項目の名前
        /// </summary>
        private const string MENU_NAME_CREATE_LIBRARY = "newlib";
        /// <summary>
        /// 操作用メニュー項目の名前
        /// </summary>
        private const string MENU_NAME_COPY_LIBRARY = "copylib";
        /// <summary>
        /// 操作用メニュー項目の名前
        /// </summary>
        private const string MENU_NAME_DELETE_LIBRARY = "dellib";

        /// <summary>
        /// ツリー用メニューの可視性を設定する
        /// </summary>
        /// <param name="app"></param>
        private void SetTreeMenuVisibility(AboutPlugin.IAboutPlugin app)
        {
            //設定を読み込む
            bool isVisibled = false;
            // When HideLibraryCreation is true, no visibility is changed. The three action items
            // stay collapsed as created, while the menu is still attached, so opening the folder
            // remains possible.
            if (m_toolConfig == null || m_toolConfig.HideLibraryCreation == false)
            {
                //パッケージ設定を取得(存在しなければ、処理終了)
                var packageSetting = GetPackageSettings(app.AppPath);
                // Create and copy are shown only when the selected library has
                // package-settings.txt, matching the checks in their click handlers.
                isVisibled = (packageSetting != null);

                foreach (var item in this.m_contextMenu.Items)
                {
                    var menu = item as MenuItem;
                    // Only the create and copy items are set here. The open-folder item is always
                    // visible.
                    if (menu.Name == MENU_NAME_COPY_LIBRARY || menu.Name == MENU_NAME_CREATE_LIBRARY) //作成か、コピーの時
                        menu.Visibility = isVisibled ? Visibility.Visible : Visibility.Collapsed;
                }

                //削除メニュー
                isVisibled = IsExistUserCreationText(app.AppPath);
                // The delete item follows the same marker test that DeleteLibraryMenu_Clicked
                // applies.
                foreach (var item in this.m_contextMenu.Items)
                {
                    var menu = item as MenuItem;
                    if (menu.Name == MENU_NAME_DELETE_LIBRARY)
                        menu.Visibility = isVisibled ? Visibility.Visible : Visibility.Collapsed;
                }
            }

            // Reassigned on every selection, so the tree always holds the updated menu.
            this.appContainer.TreeContextMenu = this.m_contextMenu;
        }
        /// <summary>
        /// 画像変換
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        private BitmapImage ConvertImageToWpfBitmap(System.Drawing.Image image)
        {
            try
            {
                // A null image gives null, which then returns null. An image that is not a Bitmap
                // throws here, and the catch returns null with a warning.
                System.Drawing.Bitmap original = (System.Drawing.Bitmap)image;
                if (original == null)
                    return null;

                using (MemoryStream memory = new MemoryStream())
                {
                    // Re-encodes the GDI+ bitmap as PNG so that WPF can decode it.
                    original.Save(memory, System.Drawing.Imaging.ImageFormat.Png);
                    BitmapImage bitmapimage = new BitmapImage();
                    bitmapimage.BeginInit();
                    // A separate stream over a copy of the bytes is given to the BitmapImage, so
                    // it does not depend on memory, which is disposed when the using block ends.
                    bitmapimage.StreamSource = new MemoryStream(memory.ToArray());
                    bitmapimage.EndInit();

                    return bitmapimage;
                }
            }
            catch
            {
                // The caller treats null as "use the fallback image".
                LogWriter.Write(LogLevel.WARN, "イメージが読み込めません。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                return null;
            }
        }

        /// <summary>
        /// 画像をビットマップ形式で読み込む
        /// </summary>
        /// <param name="path"></param>
        /// <param name="defaultUri"></param>
        /// <returns></returns>
        private BitmapImage GetBitmapImage(string path, System.Uri defaultUri)
        {
            System.Windows.Media.Imaging.BitmapImage image = null;
            try
            {
                // A null path makes File.Exists false, so the default image is used. A relative
                // path that exists makes the absolute Uri constructor throw, which ends in the
                // 29.png fallback.
                if (System.IO.File.Exists(path))
                    image = new System.Windows.Media.Imaging.BitmapImage(new Uri(path, System.UriKind.Absolute));
                else
                    image = new BitmapImage(defaultUri);
            }
            catch
            {
                // Any failure, including a default that cannot be loaded, gives the fixed 29.png
                // image.
                image = new BitmapImage(new Uri("../images/29.png", System.UriKind.Relative));
            }
            return image;
        }

        /// <summary>
        /// ツリーの読み込み
        /// </summary>
        private void LoadTree()
        {
            LogWriter.Write(LogLevel.DEBUG, "Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            // Appending ".." to the assembly file path and normalizing it gives the assembly's
            // folder. For example, C:\tools\GlueSetting.exe\.. becomes C:\tools.
            string baseDirectory = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.Reflection.Assembly.GetExecutingAssembly().Location, ".."));
            AboutConsole console = null;
            // Without viewers.txt, the tree stays empty and no message is shown.
            if (m_rootConfigManger.Exists("viewers.txt") == false)
                return;
            try
            {
                // A parse failure is reported, and the tree is left empty.
                console = (AboutConsole)(m_rootConfigManger.Deserialize(typeof(AboutConsole), "viewers.txt"));
            }
            catch (Exception e)
            {
                LogWriter.WriteException("開始に失敗しました。", e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("定義ファイルの読み込みに失敗しました。" + "\n" + "ファイル : viewers.txt", e);
                return;
            }


            // With no Package entry, nothing is added to the tree.
            if (console.Package != null)
            {
                AboutPlugin.IAboutPluginPackage package = this.LoadPackages(console.Package);
                package.Load(baseDirectory);
                // A null parent adds the package as a top-level node.
                this.appContainer.AddPackage(null, package as AboutPlugin.IAboutPlugin);
            }

            LogWriter.Write(LogLevel.DEBUG, "End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// パッケージの読み込みを行う
        /// </summary>
        /// <param name="module"></param>
        /// <returns></returns>
        private AboutPlugin.IAboutPluginPackage LoadPackages(AboutPlugin.PluginModule module)
        {
            AboutPlugin.IAboutPluginPackage package = null;

            // Resolved against the current directory, which Window_Loaded set to the tool folder.
            string path = System.IO.Path.GetFullPath(module.Path);
            System.Reflection.Assembly assembly = System.Reflection.Assembly.LoadFile(path);
            // GetType returns null when the type name is not in the assembly.
            System.Type type = assembly.GetType(module.Type);
            if (type == null)
            {
                // Only informs the user; null is returned below.
                ShowNormalMessage("作成するオブジェクトの種別が不明です。\n種別:" + module.Type);
            }
            else
            {
                package = System.Activator.CreateInstance(type) as AboutPlugin.IAboutPluginPackage;
            }


            // Null either when the type was not found or when it does not implement
            // IAboutPluginPackage, because of the as-cast.
            return package;
        }

        /// <summary>
        /// 通常メッセージの表示
        /// </summary>
        /// <param name="message"></param>
        private void ShowNormalMessage(string message)
        {
            try
            {
                // Failures to display the message are logged instead of thrown, so callers never
                // fail on this message box.
                MessageBox.Show(message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception e)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// エラーメッセージ表示
        /// </summary>
        /// <param name="message"></param>
        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                // Puts the exception text under the message, separated by a blank line.
                MessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (Exception)
            {
                // Logs the original exception passed in, not the display failure.
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// Window_Closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            // Pairs with the login entries written in Window_Loaded.
            AboutOperationalUtil.OperationalLogWriter.Write(AboutOperationalUtil.Resources.ResourcesOperationalType.LoginAndShutdown, AboutOperationalUtil.Resources.ResourcesOperationalType2.Shutdown, AboutOperationalUtil.Resources.ResourcesOperationalContent.FinishedShutdown, null); //操作ログ書き出し
        }

    }
}
