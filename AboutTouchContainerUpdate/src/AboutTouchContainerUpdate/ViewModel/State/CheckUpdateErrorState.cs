/*
 * Shows an unknown-error message stamped with the given time, waits for OK, then ends the state
 * chain by returning null.
 */
using System;
using System.Threading.Tasks;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class CheckUpdateErrorState : HasOkButtonState
    {
        public CheckUpdateErrorState(DateTime now)
        {
            this.Message = string.Format(MainWindowResource.UnknownError,
                now.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        protected override async Task<ViewModelStateBase> MoveNextInternal(RunUpdateContext context)
        {
            return null;
        }
    }
}
