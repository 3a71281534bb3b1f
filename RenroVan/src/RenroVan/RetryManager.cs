/*
 * Reruns a function after a fixed pause when it throws a chosen exception type, logging each
 * retry, and starts tasks that keep the caller's culture. Both retry settings are static and
 * shared by every caller.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using AboutUtil;

namespace RenroVan
{
    /// <summary>
    /// 指定の例外のときに間隔をおいて処理をやり直す
    /// </summary>
    public static class RetryManager
    {
        public static int RetryCount { get; set; } = 3;

        public static int RetryInterval { get; set; } = 1000;

        /// <summary>
        /// func を実行し、TException なら RetryInterval ミリ秒待って RetryCount 回までやり直す
        /// </summary>
        public static T Retry<T, TException>(Func<T> func) where TException : Exception
        {
            // With RetryCount 3, func runs up to four times. Once retry reaches RetryCount the
            // filter no longer catches, so the fourth failure propagates unchanged, and other
            // exception types propagate at once.
            for (var retry = 0; ; retry++)
            {
                try
                {
                    return func();
                }
                catch (TException ex) when (retry < RetryCount)
                {
                    LogWriter.WriteException($"再試行します。({retry + 1}/{RetryCount})", ex, Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                    // This blocks the calling thread for the whole interval.
                    Thread.Sleep(RetryInterval);
                }
            }
        }
    }

    public static class TaskFactoryExtension
    {
        /// <summary>
        /// 呼び出し元と同じカルチャでタスクを開始する
        /// </summary>
        public static Task<T> StartNewWithSameCulture<T>(this TaskFactory factory, Func<T> func)
        {
            var culture = CultureInfo.CurrentCulture;
            var uiCulture = CultureInfo.CurrentUICulture;
            return factory.StartNew(() =>
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                return func();
            });
        }
    }
}
