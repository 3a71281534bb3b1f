/*
 * Shows the already-latest-version message with the current version filled in, and hides the
 * hyperlink and loading icon. MoveNextInternal returns null, so no further state follows.
 */
using AboutTouchContainerUpdate.Properties;
using System;
using System.Threading.Tasks;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class NoUpdates : HasOkButtonState
    {

        public NoUpdates( Version currentVersion )
        {
            Message = string.Format( MainWindowResource.AlreadyLatestVersion, currentVersion );
            ShowHyperlink = false;
            ShowLoadingIcon = false;
        }

        protected override async Task<ViewModelStateBase> MoveNextInternal( RunUpdateContext context )
        {
            return null;
        }
    }
}
