/*
 * Runs the downloaded installer as an external process and records the outcome in the shared
 * context's update result, then moves to SaveInstallResultState. MoveNext awaits ExecuteInstaller,
 * which starts the process on a worker task, waits there for it to exit, and reports either its
 * exit code or the start failure. The outcome picks one of three log paths. Only a zero exit code
 * stores the version after the update. The installer file is then removed and the exit code
 * copied, so context.InstallerFile must be set before this state runs.
 */
using AboutTouchContainerUpdate.Properties;
using AboutUtil;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class RunUpdateState : ViewModelStateBase
    {
        public string FileName { get; set; }
        public string ArgumentsFormat { get; set; }
        public string Verb { get; set; }
        public bool UseShellExecute { get; set; }

        /// <summary>
        /// Process settings come from application settings. UseShellExecute is on, because the
        /// shell only honors Verb when it is on.
        /// </summary>
        public RunUpdateState()
        {
            ShowHyperlink = false;
            ShowLoadingIcon = true;
            Message = MainWindowResource.NowUpdating;

            FileName = Settings.Default.InstallerProcessName;
            ArgumentsFormat = Settings.Default.InstallerProcessArgumentsFormat;
            Verb = Settings.Default.InstallerProcessVerb;
            UseShellExecute = true;
        }

        public override async Task<ViewModelStateBase> MoveNext( RunUpdateContext context )
        {
            var installerResult = await ExecuteInstaller( context );

            if( installerResult.Exception != null)
            {
                LogWriter.WriteException( "インストーラー起動に失敗しました。", installerResult.Exception, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                // Only a start failure fills ErrorMessage. A non-zero exit code is logged but
                // leaves ErrorMessage untouched.
                context.UpdateResult.ErrorMessage = installerResult.Exception.Message;
            }
            else if( installerResult.ExitCode != 0)
            {
                LogWriter.Write( LogLevel.Normal, $"インストーラーの実行中にエラーが発生しました。 ExitCode:{ installerResult.ExitCode }", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
            }
            else
            {
                LogWriter.Write( LogLevel.Normal, "アップデートに成功しました。", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                // .Result blocks here until the checker's latest-version lookup completes.
                context.UpdateResult.AfterUpdateVersion = context.UpdateNecessityChecker.GetLatestVersion().Result.ToString();
            }

            // Deletes the downloaded installer file, context.InstallerFile, and runs
            // on every path.
            File.Delete( context.InstallerFile.FullName );

            // On the start-failure path nothing assigned ExitCode, so the default value of
            // InstallerResult is stored.
            context.UpdateResult.ExitCode = installerResult.ExitCode;

            return new SaveInstallResultState();
        }

        private async Task<InstallerResult> ExecuteInstaller( RunUpdateContext context )
        {
            return await Task<InstallerResult>.Factory.StartNew( () =>
            {
                try
                {
                    // ArgumentsFormat receives {0} as the installer's full path and {1} as the
                    // target directory's full path. For example, "/i {0} /d {1}" yields both paths
                    // in that order.
                    var psi = new ProcessStartInfo
                    {
                        FileName = FileName,
                        Arguments = string.Format( ArgumentsFormat, context.InstallerFile.FullName, context.Arguments.TargetDirectory.FullName ),
                        Verb = Verb,
                        UseShellExecute = UseShellExecute,
                    };

                    LogWriter.Write( LogLevel.Normal, $"Process start. CurrentDirectory : {Directory.GetCurrentDirectory()} / FileName : {psi.FileName} / Arguments : {psi.Arguments}", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );

                    using( var p = Process.Start( psi ) )
                    {
                        // WaitForExit runs on the StartNew worker, so the awaiting caller is not
                        // blocked while the installer runs.
                        p.WaitForExit();
                        return new InstallerResult { ExitCode = p.ExitCode };
                    }
                }
                catch( System.ComponentModel.Win32Exception ex )
                {
                    // Only Win32Exception, such as a missing file or a declined elevation prompt,
                    // becomes a result. Other exceptions escape the task and are rethrown by the
                    // await in MoveNext, which skips the file deletion.
                    LogWriter.WriteException( "Process start failed.", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
                    return new InstallerResult
                    {
                        Exception = ex,
                    };
                }
            });
        }
    }
}
