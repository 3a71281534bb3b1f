/*
 * Sets up the WPF app at startup: it starts logging and TLS, then loads settings from the
 * executable's folder and exits with a warning if they are missing. When MultiplexStarting is on,
 * every launch opens its own window. Otherwise a global named mutex lets only one instance run. A
 * later launch that has arguments passes them over IPC remoting to the first instance and exits.
 * In the first instance, InterprocessMessage queues the arguments on the UI dispatcher, and the
 * handler reloads and brings forward the main window. On exit, only an instance that owns the
 * mutex releases it.
 */
using AboutContainer;
using AboutPlugin;
using AboutTouchContainer;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace AboutTransferTool
{
    public partial class App : Application
    {
        /// <summary>
        /// Stays null in multiplex mode and after a second instance closes it, so App_OnExit
        /// releases it only in the instance that acquired it.
        /// </summary>
        static Mutex mutex;

        /// <summary>
        /// Set only by LoadTouchWindow; until then, IPC messages are ignored.
        /// </summary>
        private MainWindow mainWindow;

        private IAboutConfigManager m_rootConfigManager { get; set; }

        private TouchContainerSettings m_rootContainerSettings { get; set; }

        const string TOUCHE_CONTAINER_MUTEX_NAME = "Global\\AboutTouchContainer";


        /// <summary>
        /// If the file is absent, m_rootContainerSettings stays null, which App_OnStartup treats as
        /// fatal.
        /// </summary>
        private void LoadContainerSetting()
        {
            if (!m_rootConfigManager.Exists("abouttouch-container.txt"))
                return;

            m_rootContainerSettings = (TouchContainerSettings)m_rootConfigManager.Deserialize(
                typeof(TouchContainerSettings),
                "abouttouch-container.txt");

        }

        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            try
            {
                // Runs first because it changes the working directory to the executable's folder
                // before anything reads relative paths, such as the log config.
                LogInitialize();

                // TLS1.2に対応したバージョンに設定
                TlsVersion.SetRecommendedVersion();


                var appRoot = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                m_rootConfigManager = new SimpleConfigManager(appRoot);


                LoadContainerSetting();
                if (m_rootContainerSettings == null)
                {
                    // This runs before MessageTitle is replaced from the settings, so it uses the
                    // title CommonVariables starts with.
                    CustomMessageBox.Show($"起動に必要な設定ファイルが見つかりません。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                    Shutdown();
                    return;
                }
                CommonVariables.MessageTitle = m_rootContainerSettings.Title;


                // In this mode there is no mutex and no IPC server, so each launch gets an
                // independent window.
                if (m_rootContainerSettings.Option.MultiplexStarting)
                {
                    AboutUtil.UpdateTool.TransferToolBridgeManager.Initialize();
                    LoadTouchWindow(e.Args);
                }
                else
                {
                    mutex = new Mutex(false, TOUCHE_CONTAINER_MUTEX_NAME);
                    // A timeout of 0 tests without blocking; false means another process holds the
                    // mutex.
                    if (mutex.WaitOne(0, false) == false)
                    {
                        // 既にソフトは起動済み
                        if (e.Args.Length != 0) //以下は待受に新しい引数で起動したよの合図。
                        {
                            ChannelServices.RegisterChannel(new IpcClientChannel(), true); // IPCなので引数なし、2番目、trueはセキュリティ関係。
                            // The URI's object name matches the "OpeningMessage" object published
                            // by the first instance below.
                            var interprocessMessage = RemotingServices.Connect(typeof(InterprocessMessage), "ipc://AboutTouchContainer/OpeningMessage") as InterprocessMessage; // "ipc://(チャンネル名)/(URI)"
                            if (interprocessMessage != null)
                            {
                                interprocessMessage.RaiseHandler(e.Args);
                            }
                        }
                        // This instance never acquired the mutex, so it closes it without
                        // releasing and clears it so App_OnExit skips ReleaseMutex.
                        mutex.Close();
                        mutex = null;
                        Shutdown();
                    }
                    else
                    {
                        // Only the instance holding the mutex starts the bridge; its server
                        // channel also carries OpeningMessage.
                        AboutUtil.UpdateTool.TransferToolBridgeManager.Initialize();
                        // Publishes the object under "OpeningMessage" so later launches can reach
                        // it; the handler runs on the UI thread via Dispatcher.
                        RemotingServices.Marshal(
                            new InterprocessMessage()
                            {
                                Dispatcher = this.Dispatcher,
                                Handler = (string[] args) =>
                                {
                                    // Arguments that arrive before the window exists are dropped.
                                    if (mainWindow == null)
                                        return;

                                    mainWindow.Reload(args);
                                    ActivateMyWindow();
                                }
                            },
                             "OpeningMessage");

                        LoadTouchWindow(e.Args);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any startup failure shows the full exception text and ends the app.
                CustomMessageBox.Show(ex.ToString());
                Shutdown();
            }
        }


        private void LogInitialize()
        {
            System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            LogWriter.ReadConfig("AboutTouchContainer_log.txt", null);

            StartupLogger.WriteStartLog(this.GetType().Assembly);
        }

        private void LoadTouchWindow(string[] args)
        {
            mainWindow = new MainWindow(args, m_rootConfigManager, m_rootContainerSettings);
            mainWindow.Show();
        }

        private void ActivateMyWindow()
        {
            if (!mainWindow.IsVisible)
            {
                mainWindow.Show();
            }

            if (mainWindow.WindowState == WindowState.Minimized)
            {
                mainWindow.WindowState = WindowState.Normal;
            }

            mainWindow.Activate();
            // Setting Topmost on and then off raises the window above others without leaving it
            // pinned there.
            mainWindow.Topmost = true;
            mainWindow.Topmost = false;
            mainWindow.Focus();
        }

        /// <summary>
        /// ReleaseMutex must run on the thread that acquired the mutex; startup and exit both run
        /// on the UI thread.
        /// </summary>
        private void App_OnExit(object sender, ExitEventArgs e)
        {
            if (mutex == null)
            {
                return;
            }
            mutex.ReleaseMutex();
            mutex.Close();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            ShowAndLogError(e.Exception);
            // Marking the exception handled stops WPF's default crash; the app then exits with
            // code -1.
            e.Handled = true;

            Shutdown(-1);
        }

        /// <summary>
        /// エラーを表示する
        /// </summary>
        /// <param name="ex"></param>
        private static void ShowAndLogError(Exception ex)
        {
            // Logging comes before the dialog so the log file named in the message already holds
            // the exception.
            LogWriter.WriteException("Unhandled Exception", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
            // Uses the main window as the dialog's owner when one exists.
            if (Application.Current != null && Application.Current.MainWindow != null)
            {
                CustomMessageBox.Show(Application.Current.MainWindow, string.Format(AboutTransferTool.Properties.Resources.UnhandledException, Path.GetFullPath(LogWriter.GetLogFilePath())), "HotProfile", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                CustomMessageBox.Show(string.Format(AboutTransferTool.Properties.Resources.UnhandledException, Path.GetFullPath(LogWriter.GetLogFilePath())), "HotProfile", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Deriving from MarshalByRefObject lets a second process call it through a proxy while the
    /// calls run in the first process.
    /// </summary>
    class InterprocessMessage : MarshalByRefObject
    {
        public Dispatcher Dispatcher { get; set; }

        public MessageEventHandler Handler { get; set; }

        public void RaiseHandler(string[] args)
        {
            if (Dispatcher != null && Handler != null)
            {
                // BeginInvoke only queues the handler, so the remote caller returns without
                // waiting for the reload.
                Dispatcher.BeginInvoke(Handler, new object[] { args });
            }
        }

        /// <summary>
        /// Returning null gives an unlimited remoting lease, so the published object does not
        /// expire while the app runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

    }
}
