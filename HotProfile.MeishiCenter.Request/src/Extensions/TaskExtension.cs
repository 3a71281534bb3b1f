using HotProfile.MeishiCenter.Request.Logger;
using System;
using System.Threading.Tasks;

namespace HotProfile.MeishiCenter.Request.Extensions
{
    internal static class TaskExtension
    {
        /// <summary>
        /// Starts the task anew after a failure, up to Variables.RetryLimit tries; the last failure is thrown.
        /// </summary>
        public static async Task<T> Retry<T>(Func<Task<T>> start)
        {
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return await start().ConfigureAwait(false);
                }
                catch (Exception ex) when (attempt < Core.Variables.RetryLimit)
                {
                    LogService.Current.WriteException(LogLevelType.Warn, ex);
                }
            }
        }
    }
}
