/*
 * Runs one business card request at a time: the working folder is prepared, the data is zipped and
 * checked against the size limit, then uploaded and registered with the scan server, each network
 * step retried through TaskExtension.Retry. During a run the data is exposed through Current for
 * helpers, and Initalize(true) runs on the working folder afterwards, success or not.
 */
using HotProfile.MeishiCenter.Request.Core;
using HotProfile.MeishiCenter.Request.Data;
using HotProfile.MeishiCenter.Request.Extensions;
using HotProfile.MeishiCenter.Request.Logger;
using System;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request
{
    public class MeishiRequest
    {
        private static MeishiRequest _current = null;
        public static MeishiRequest Current => _current ?? (_current = new MeishiRequest());

        public bool Running { get; private set; }
        public MeishiRequestConfig Config { get; set; }
        internal MeishiRequestData MeishiRequestData { get; private set; }

        public async Task RunAsync(MeishiRequestData meishiRequestData)
        {
            // A call made while a run is active is only logged and returns without doing anything.
            if (Running) { LogService.Current.WriteLog(LogLevelType.Trace, Properties.Resources.SkipBecauseRunning); ; return; }
            if (meishiRequestData == null) throw new ArgumentNullException(nameof(meishiRequestData));
            // Online exchange requests are kept out of the debug log.
            if (Config.ApplicationType != ApplicationType.OnlineMeishiExchange)
            {
                LogService.Current.WriteLog(LogLevelType.Debug, meishiRequestData.ToJson());
            }
            try
            {
                Running = true;
                MeishiRequestData = meishiRequestData;

                try
                {
                    WorkingFolder.Current.Initalize(false);

                    await meishiRequestData.ZipAsync().ConfigureAwait(false);

                    // The size limit is checked after zipping and before any upload.
                    if (meishiRequestData.ScannedProfileZip.Length > Variables.ZipSizeBLimit)
                    {
                        throw new Exceptions.InvalidFieSizeException();
                    }

                    await Extensions.TaskExtension.Retry(() => meishiRequestData.UploadAsync()).ConfigureAwait(false);
                    await Extensions.TaskExtension.Retry(() => meishiRequestData.RequestAsync()).ConfigureAwait(false);
                }
                finally
                {
                    WorkingFolder.Current.Initalize(true);
                }
            }
            finally
            {
                // Reset even after a failure so the next call is not skipped and helpers see no
                // stale data.
                MeishiRequestData = null;
                Running = false;
            }
        }

        public void DeleteWorkingFolder()
        {
            WorkingFolder.Current.Initalize(true);
        }
    }
}
