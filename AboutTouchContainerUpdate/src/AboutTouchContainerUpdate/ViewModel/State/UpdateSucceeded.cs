/*
 * Success message with the new and old versions and a timestamp. It waits for OK, then ends the
 * chain. The hyperlink shows only if HyperlinkIsEnabled is set.
 */
using System;
using System.Threading.Tasks;
using AboutTouchContainerUpdate.Properties;
using AboutUtil;

namespace AboutTouchContainerUpdate.ViewModel.State
{
    public class UpdateSucceeded : HasOkButtonState
    {
        public UpdateSucceeded(Version newVersion, Version oldVersion, DateTime updateDateTime)
        {
            // Argument order is new version, old version, then time.
            this.Message = string.Format(MainWindowResource.UpdateSucceeded, newVersion, oldVersion, updateDateTime.ToString("yyyy/MM/dd HH:mm:ss"));
            this.ShowHyperlink = Settings.Default.HyperlinkIsEnabled;
        }

        protected override async Task<ViewModelStateBase> MoveNextInternal(RunUpdateContext context)
        {
            return null;
        }
    }
}
