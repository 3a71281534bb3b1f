/*
 * Runs an action and retries it when the chosen exception type is thrown, with the count and pause
 * taken from Settings. Each retry is logged.
 */
using System;
using System.Reflection;
using System.Threading;
using AboutTouchContainerUpdate.Properties;
using AboutUtil;

namespace AboutTouchContainerUpdate.ViewModel
{
    public static class RetryManager
    {
        public static int RetryCount => Settings.Default.RetryCount;

        public static int RetryInterval => Settings.Default.RetryInterval;

        /// <summary>
        /// Runs action; on TException it waits RetryInterval ms and tries again, up to RetryCount more times.
        /// </summary>
        public static void Retry<TException>(Action action) where TException : Exception
        {
            // The loop has no bound of its own. Once retry reaches RetryCount, the catch filter is
            // false and the exception propagates. With RetryCount 3 that means four attempts,
            // logged as 1/3 to 3/3. Other exception types propagate on the first throw.
            for (var retry = 0; ; retry++)
            {
                try
                {
                    action();
                    return;
                }
                catch (TException ex) when (retry < RetryCount)
                {
                    LogWriter.WriteException($"再試行します。({retry + 1}/{RetryCount})", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
                    Thread.Sleep(RetryInterval);
                }
            }
        }
    }
}
