/*
 * Asks the update checker whether an update is needed. If so, it moves to StartUpdateState with
 * the latest and current versions; if not, it moves to NoUpdates with the current version. A
 * WebException becomes a CheckUpdateErrorState instead of a failure. Other exceptions propagate to
 * the update loop's failure handling.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AboutUtil;
using AboutUtil.UpdateTool;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class CheckupdateStatus : ViewModelStateBase
    {
        /// <summary>
        /// Shows a loading icon and hides the hyperlink while checking.
        /// </summary>
        public CheckupdateStatus()
        {
            this.ShowHyperlink = false;
            this.ShowLoadingIcon = true;
            this.Message = MainWindowResource.CheckUpdate;
        }
        public override async Task<ViewModelStateBase> MoveNext(RunUpdateContext context)
        {
            try
            {
                if (await context.UpdateNecessityChecker.CheckNecessity())
                {
                    // Fetched only when CheckNecessity returns true. The log line puts the latest
                    // version before the current one.
                    Version latestVersion = await context.UpdateNecessityChecker.GetLatestVersion();
                    LogWriter.Write(LogLevel.Normal,
                        string.Format("Update {0} to {1}", latestVersion, context.UpdateNecessityChecker.CurrentVersion),
                        $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");
                    return new StartUpdateState(latestVersion, context.UpdateNecessityChecker.CurrentVersion);
                }

                LogWriter.Write(LogLevel.Normal,
                    string.Format("The latest version has already been installed. Ver. {0}",
                        context.UpdateNecessityChecker.CurrentVersion),
                    $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");

                return new NoUpdates(context.UpdateNecessityChecker.CurrentVersion);
            }
            catch (WebException ex)
            {
                // Caught here so a network failure shows a timestamped error state with an OK
                // button, rather than reaching the window's failure dialog.
                LogWriter.WriteException("インストーラーのダウンロードに失敗しました。", ex,
                    $"{System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName}.{System.Reflection.MethodBase.GetCurrentMethod().Name}");
                return new CheckUpdateErrorState(DateTime.Now);
            }
        }
    }
}
