/*
 * Failure message with an OK button, built from the version, a timestamp, and either an exit code
 * or an error text. After OK is clicked, the chain ends.
 */
using System;
using System.Threading.Tasks;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class UpdateFailed : HasOkButtonState
    {
        public UpdateFailed(Version ver, DateTime dateTime,int exitCode)
        {
            this.Message = string.Format(MainWindowResource.UpdateFailedErrorCode, ver, dateTime.ToString("yyyy/MM/dd HH:mm:ss"), exitCode);
        }

        /// <summary>
        /// Used when the failure carries a message rather than an exit code.
        /// </summary>
        public UpdateFailed(Version ver, DateTime dateTime, string errorMessage)
        {
            this.Message = string.Format(MainWindowResource.UpdateFailedErrorMessage, ver, dateTime.ToString("yyyy/MM/dd HH:mm:ss"), errorMessage);
        }

        protected override async Task<ViewModelStateBase> MoveNextInternal(RunUpdateContext context)
        {
            return null;
        }
    }
}
