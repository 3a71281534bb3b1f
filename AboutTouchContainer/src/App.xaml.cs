/*
 * The touch container's startup: settings come from abouttouch-container.txt beside the
 * executable, and the app quits with a message when the file is absent. Unless
 * Option.MultiplexStarting is set, a machine-wide named mutex admits one instance. The first
 * instance publishes an InterprocessMessage as "OpeningMessage" and opens its window; a later
 * instance hands its command-line arguments to that object over IPC and shuts down. The first
 * instance then reloads its window with those arguments on its UI thread and brings it to the
 * front, and releases the mutex on exit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Reflection;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;

using System.Threading;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;

using AboutUtil;
using AboutTouchContainer.Common;
using AboutTouchContainer;

namespace AboutTouchContainer {
    /// <summary>
    /// Root of abouttouch-container.txt.
    /// </summary>
    public class TouchContainerSettings {
        public List<TouchApplicationMenu> Menus { get; set; }
        public string Title { get; set; }
        public string Image { get; set; }
        public string LogoImage { get; set; }
        public TouchContainerOption Option { get; set; }
        public TouchContainerThemeColors ThemeColor { get; set; }
        public TouchContainerDesignConfiguration DesignConfiguration { get; set; }

        /// <summary>
        /// Option starts non-null so App_OnStartup can read Option.MultiplexStarting without a
        /// check when the file gives no Option element.
        /// </summary>
        public TouchContainerSettings() {
            Option = new TouchContainerOption();
        }
    }

    public class TouchContainerState {
        public System.Windows.WindowState LastWindowState { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class TouchContainerDesignConfiguration {
        /// <summary>
        /// バージョン情報設定
        /// どの提供元・バージョンの情報か
        /// </summary>
        public string VersionInfoPath { get; set; }

        /// <summary>
        /// バージョン情報イメージ
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public BitmapImage VersionInfoImage { get; set; }
    }

    public class TouchMenuItem {
        public TouchApplicationMenu MenuSetting { get; set; }
        public AboutPlugin.IAboutSearchedDocumentsViewer SearchedViewer { get; set; }
        public AboutPlugin.IAboutPlugin Application { get; set; }
    }

    public class TouchApplicationMenu {
        /// <summary>
        /// インストールパス(メニューのイメージ図 &quot;INSTALL_DIR&quot; 変数展開可）
        /// </summary>
        public string ImageFile { get; set; }

        /// <summary>
        /// メニューイメージ
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public BitmapImage Image { get; set; }

        /// <summary>
        /// メニュー文言
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// AboutSearchedDocumentsコンポーネントのキー
        /// </summary>
        public string SearchedDocKey { get; set; }

        /// <summary>
        /// About起動環境定義のキー
        /// </summary>
        public string AppKey { get; set; }

        public string QueryOption { get; set; }

        public TouchApplicationMenuOption MenuOption { get; set; }

        /// <summary>
        /// MenuOption starts with the defaults of TouchApplicationMenuOption, so a menu without
        /// that element still gets them.
        /// </summary>
        public TouchApplicationMenu() {
            MenuOption = new TouchApplicationMenuOption();
        }

    }

    public class TouchApplicationMenuOption {
        public bool AllowReload { get; set; }
        public bool ReturnButtonVisible { get; set; }
        public ReturnButtonActionType ReturnButtonAction { get; set; }
        public List<TouchApplicationMenuOptionButton> Buttons { get; set; }

        /// <summary>
        /// Defaults: the return button is shown, goes Back, and reload is allowed.
        /// </summary>
        public TouchApplicationMenuOption() {
            ReturnButtonVisible = true;
            ReturnButtonAction = ReturnButtonActionType.Back;
            AllowReload = true;
        }
    }

    public class TouchApplicationMenuOptionButton {
        public string Caption { get; set; }
        public string Type { get; set; }

    }

    public class TouchContainerOption {
        public TouchContainerStartupOption StartupOption { get; set; }
        public bool MultiplexStarting { get; set; }
        public bool VisibleSettingMenu { get; set; }
        /// <summary>
        /// False by default, so the single-instance path of App_OnStartup is taken unless the file
        /// turns it on.
        /// </summary>
        public TouchContainerOption() {
            MultiplexStarting = false;
        }
    }

    public class TouchContainerStartupOption {
        public string StartupMenuTitle { get; set; }
        public bool OnlyWithCommandLine { get; set; }
    }

    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application {

        /// <summary>
        /// Set only while this process owns the mutex; null otherwise, which App_OnExit takes as
        /// nothing to release.
        /// </summary>
        private static Mutex mutex;
        /// <summary>
        /// The "Global\" prefix puts the mutex in the machine-wide namespace, so one instance runs
        /// across all sessions, not one per session.
        /// </summary>
        private const string TOUCHE_CONTAINER_MUTEX_NAME = "Global\\AboutTouchContainer";
        
        MainWindow mainWindow;

        /// <summary>
        /// 設定管理
        /// </summary>
        AboutPlugin.IAboutConfigManager m_rootConfigManager { get; set; }

        /// <summary>
        /// タッチコンテナ設定値
        /// </summary>
        TouchContainerSettings m_rootContainerSettings { get; set; }

        /// <summary>
        /// コンテナ設定読み込み
        /// </summary>
        private void LoadContainerSetting() {
            // A missing file leaves m_rootContainerSettings null, which App_OnStartup treats as
            // fatal.
            if (!m_rootConfigManager.Exists("abouttouch-container.txt")) return;
            m_rootContainerSettings = (TouchContainerSettings)m_rootConfigManager.Deserialize(typeof(TouchContainerSettings), "abouttouch-container.txt");
        }

        /// <summary>
        /// アプリケーションスタートアップイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void App_OnStartup(object sender, StartupEventArgs e) {

            // Settings are looked up beside the running assembly, not in the working directory.
            string exeFilePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            //--------
            // 設定取得
            //--------
            m_rootConfigManager = new AboutPlugin.SimpleConfigManager(exeFilePath);
            LoadContainerSetting();
            if (m_rootContainerSettings == null) {
                // MessageTitle still has its earlier value here, because Title is only copied in
                // after a successful load.
                MessageBox.Show("起動に必要な設定ファイルが見つかりません。", AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Shutdown();
                return;
            }

            //--------
            // 起動
            //--------
            AboutUtil.CommonVariables.MessageTitle = m_rootContainerSettings.Title;

            // No mutex and no OpeningMessage: every launch opens its own window, and mutex stays
            // null for App_OnExit.
            if(m_rootContainerSettings.Option.MultiplexStarting) {
                AboutUtil.UpdateTool.TransferToolBridgeManager.Initialize();
                LoadTouchWindow(e.Args);    // 二重起動を防止しない設定の場合、コマンドラインを受け取って、強制的に起動する
            }
            else {
                //SingleInstance
                mutex = new Mutex(false, TOUCHE_CONTAINER_MUTEX_NAME);

                // A zero timeout tests without waiting; true means this process now owns the mutex
                // until App_OnExit releases it.
                if (mutex.WaitOne(0, false)) {
                    // The TransferToolBridge server channel (portName AboutTouchContainer), which the
                    // updater (015) and 004's ScanSnap code use, also carries OpeningMessage.
                    AboutUtil.UpdateTool.TransferToolBridgeManager.Initialize();

                    //remotable object
                    InterprocessMessage message = new InterprocessMessage();
                    message.Dispatcher = this.Dispatcher;
                    // Arguments that arrive before LoadTouchWindow has assigned mainWindow are
                    // dropped.
                    message.Handler = (args) => { if (mainWindow == null) return; mainWindow.Reload(args); ActivateMyWindow(); };

                    // Published before the window is created, so a second instance started during
                    // loading still finds the object.
                    RemotingServices.Marshal(message, "OpeningMessage");
                    //SingleInstance

                    LoadTouchWindow(e.Args);
                } else {
                    // 2重起動抑止
                    IpcClientChannel wClientChannel = new IpcClientChannel();
                    ChannelServices.RegisterChannel(wClientChannel, true);
                    // The port name and object URI must match the server channel's portName and
                    // the name given to Marshal above.
                    InterprocessMessage remote = RemotingServices.Connect(typeof(InterprocessMessage), "ipc://AboutTouchContainer/OpeningMessage") as InterprocessMessage;
                    if (remote != null) { 
                        remote.RaiseHandler(e.Args);
                    }
                    // Not acquired: App_OnExit releases nothing.
                    mutex.Close();
                    // Leaving the mutex set would make App_OnExit call ReleaseMutex on a mutex
                    // this thread does not own, which throws.
                    mutex = null;
                    Shutdown();
                }
            }
        }

        /// <summary>
        /// 終了時に、取得したミューテックスを解放する
        /// </summary>
        void App_OnExit(object sender, ExitEventArgs e) {
            if (mutex == null) return;
            // A mutex belongs to the thread that acquired it; startup and exit both run on the UI
            // thread, so this release is allowed.
            mutex.ReleaseMutex();
            mutex.Close();
        }

        /// <summary>
        /// 設定された条件からタッチコンテナ生成
        /// </summary>
        /// <param name="args"></param>
        private void LoadTouchWindow(string[] args) {
            mainWindow = new MainWindow(args, m_rootConfigManager, m_rootContainerSettings);
            mainWindow.Show();
        }

        /// <summary>
        /// タッチコンテナのウインドウをアクティブにする
        /// </summary>
        private void ActivateMyWindow() {
            // A hidden window is shown and a minimized one restored first, since Activate alone
            // does neither.
            if (!mainWindow.IsVisible) {
                mainWindow.Show();
            }

            if (mainWindow.WindowState == WindowState.Minimized) {
                mainWindow.WindowState = WindowState.Normal;
            }

            mainWindow.Activate();

            // いずれかのコードを記述しないとsetスレッドコンテキストエラーになる
            mainWindow.Topmost = true;
            // Setting Topmost and clearing it at once lifts the window above the others without
            // leaving it always on top.
            mainWindow.Topmost = false;
            mainWindow.Focus();
        }

    }

    class InterprocessMessage : MarshalByRefObject {
        public Dispatcher Dispatcher { get; set; }
        public MessageEventHandler Handler { get; set; }

        public void RaiseHandler(string[] args) {
            if (Dispatcher != null && Handler != null) {
                // RaiseHandler is called by the remote instance on a remoting thread; BeginInvoke
                // queues the handler on the UI thread and returns at once, so the caller does not
                // wait for the reload.
                Dispatcher.BeginInvoke(Handler, new object[] { args });
            }
        }

        public override object InitializeLifetimeService() {
            // A null lease gives the published object an unlimited lifetime, so remoting never
            // disconnects it while the app runs.
            return null;
        }
    }
}
