/*
 * Announces an available update with both versions and shows the hyperlink if settings enable it.
 * Its MoveNextInternal always returns a new StopProgramState, which starts the update flow.
 */
using AboutTouchContainerUpdate.ViewModel.State;
using AboutTouchContainerUpdate.Properties;
using System;
using System.Threading.Tasks;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class StartUpdateState : HasOkButtonState
    {
        public StartUpdateState( Version latestVersion, Version currentVersion )
        {
            Message = string.Format( MainWindowResource.HaveUpdates, latestVersion, currentVersion );
            ShowHyperlink = Settings.Default.HyperlinkIsEnabled;
        }

        protected override async Task<ViewModelStateBase> MoveNextInternal( RunUpdateContext context )
        {
            return new StopProgramState();
        }
    }
}
