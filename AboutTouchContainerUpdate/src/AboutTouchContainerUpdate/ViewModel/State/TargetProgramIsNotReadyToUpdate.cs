/*
 * Tells the user that the update was skipped because the target stayed busy. It then counts down
 * the configured close time and ends the flow by returning null as the next state.
 */
using AboutTouchContainerUpdate.ViewModel.State;
using AboutTouchContainerUpdate.Properties;
using System;
using System.Threading.Tasks;
using AboutUtil;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class TargetProgramIsNotReadyToUpdate : ViewModelStateBase
    {
        public TargetProgramIsNotReadyToUpdate( Version latestVersion, Version currentVersion )
        {
            var time = TimeSpan.FromMilliseconds( Settings.Default.BeforeCloseCount );
            // The versions are filled in now and "{0}" is kept as a placeholder. The next line
            // fills it with the friendly form of the close time to build the first message.
            var format = string.Format( MainWindowResource.CloseWindowSchedule, latestVersion, currentVersion, "{0}");
            Message = string.Format( format, time.ToFriendlyString() );
            ShowLoadingIcon = false;
            ShowHyperlink = false;
            IsNotReadyCountdown = new Countdowner
            {
                MessageFormat = format,
                TimeSpan = time,
            };
        }

        public Countdowner IsNotReadyCountdown { get; set; }

        public override async Task<ViewModelStateBase> MoveNext( RunUpdateContext context )
        {
            await IsNotReadyCountdown.Countdown( this );
            return null;
        }

    }
}
