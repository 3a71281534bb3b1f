using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using AboutTouchContainerUpdate.ViewModel;
using AboutUtil;
using AboutUtil.UpdateTool;

namespace AboutTouchContainerUpdate
{
    /// <summary>
    /// The updater: /bootType Manual|Scheduled|AfterUpdate /filePath &lt;target exe&gt; /directory &lt;target folder&gt; /culture &lt;LCID&gt;.
    /// It runs from a subfolder of the target's folder and writes its result there ("..").
    /// </summary>
    public partial class App : Application
    {
        private CommandLineArguments m_arguments;

        public bool AlreadyShowedError { get; set; }

        private async void App_OnStartup(object sender, StartupEventArgs e)
        {
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            LogWriter.ReadConfig("AboutTouchContainerUpdate_log.txt", null);

            m_arguments = new CommandLineParser().Parse(e.Args);
            Thread.CurrentThread.CurrentUICulture = m_arguments.CultureInfo;

            var viewModel = await AppStartup.CreateViewModel(m_arguments);
            if (viewModel == null)
            {
                LogWriter.Write(LogLevel.Normal, "更新はありません。", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
                Shutdown();
                return;
            }
            MainWindow = new MainWindow { DataContext = viewModel };
            MainWindow.Show();
        }

        private void ShowError(Exception ex)
        {
            // As MainWindowViewModel shows an update's error: a lost connection by its message, else where the log is.
            MessageBox.Show(Application.Current.MainWindow,
                ex is AboutTouchContainerUpdate.Exceptions.DisconnectedException ? ex.Message
                    : string.Format(MainWindowResource.UnhandledException, Path.GetFullPath(LogWriter.GetLogFilePath())),
                MainWindowResource.WindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Errors of the start and those that Update rethrows end the updater; a scheduled boot shows none of them.
        /// </summary>
        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogWriter.WriteException("Unhandled Exception", e.Exception, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
            if (!AlreadyShowedError && m_arguments?.BootType != BootType.Scheduled)
            {
                ShowError(e.Exception);
            }
            e.Handled = true;
            Shutdown(-1);
        }
    }
}
