/*
 * Begins the update flow by stopping the target program. The constructor shows the updating
 * message and logs the start. MoveNext disables the target's windows, records the start time and
 * the target's state in the update result, awaits the shutdown, and continues with
 * DownloadInstallerState.
 */
using AboutUtil;
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class StopProgramState : ViewModelStateBase
    {
        public StopProgramState()
        {
            ShowHyperlink = false;
            ShowLoadingIcon = true;
            Message = MainWindowResource.NowUpdating;
            LogWriter.Write( LogLevel.Normal, "更新フローを開始します。", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
        }
        public override async Task<ViewModelStateBase> MoveNext( RunUpdateContext context )
        {
            context.UpdateTargetController.EnableWindows( false );
            context.UpdateResult.StartDateTime = DateTime.Now;
            // The state is read before Shutdown is awaited, so the result records how the target
            // was running before it was shut down.
            context.UpdateResult.UpdateTargetStatus = context.UpdateTargetController.GetState();

            await context.UpdateTargetController.Shutdown();

            LogWriter.Write( LogLevel.Normal, $"UpdateTargetStatus : {context.UpdateResult.UpdateTargetStatus}", $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}" );
            return new DownloadInstallerState();
        }

    }
}
