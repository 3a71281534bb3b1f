using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace AboutUtil.UpdateTool
{
    /// <summary>
    /// Starts the updater (AboutTouchContainerUpdate.exe) from the update target. The updater lives in a subfolder of
    /// the target's folder and saves its result (updatetoolResult.xml) in the target's folder.
    /// </summary>
    public static class UpdateToolStarter
    {
        public static string UpdaterPath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateTool", "AboutTouchContainerUpdate.exe");

        /// <summary>
        /// The scheduled update check: started runs once the updater has started, exited once it has ended.
        /// </summary>
        public static void RunFromTarget(CultureInfo culture, Action started, Action exited)
        {
            Run(BootType.Scheduled, culture, started, exited);
        }

        /// <summary>
        /// Shows the result of the last update (the user signs in by hand, so no automatic sign-in reports it).
        /// </summary>
        public static void AfterUpdateBeforeLogin(UpdateResult updateResult, CultureInfo culture)
        {
            Run(BootType.AfterUpdate, culture, null, null);
        }

        private static void Run(BootType bootType, CultureInfo culture, Action started, Action exited)
        {
            if (!File.Exists(UpdaterPath))
            {
                LogWriter.Write(LogLevel.Normal, $"アップデートツールがありません。{UpdaterPath}", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
                return;
            }
            var target = Process.GetCurrentProcess().MainModule.FileName;
            var arguments = $"/bootType {bootType} /filePath \"{target}\" /directory \"{Path.GetDirectoryName(target)}\" /culture {(culture ?? CultureInfo.CurrentUICulture).LCID}";
            var process = Process.Start(new ProcessStartInfo(UpdaterPath, arguments) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(UpdaterPath) });
            started?.Invoke();
            Task.Run(() =>
            {
                process.WaitForExit();
                exited?.Invoke();
            });
        }
    }
}
