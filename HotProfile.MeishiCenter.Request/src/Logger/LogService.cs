/*
 * Forwards library log messages and exceptions to the ILogServiceDelegate the host assigns, adding
 * the caller's file, member and line supplied by the compiler; with no delegate set, each call
 * does nothing.
 */
using System;
using System.Runtime.CompilerServices;

namespace HotProfile.MeishiCenter.Request.Logger
{
    public class LogService
    {
        private static LogService _current = null;
        /// <summary>
        /// The shared instance is created lazily on first access.
        /// </summary>
        public static LogService Current => _current ?? (_current = new LogService());

        public ILogServiceDelegate Delegate { get; set; }

        internal void WriteLog(LogLevelType logLevel, string message,
            [CallerFilePath] string source = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int line = 0)
        {
            if (Delegate == null) return;

            Delegate.WriteLog(logLevel, message, source, memberName, line);
        }

        internal void WriteException(LogLevelType logLevel, Exception exception,
            [CallerFilePath] string source = "", [CallerMemberName] string memberName = "", [CallerLineNumber] int line = 0)
        {
            if (Delegate == null) return;

            Delegate.WriteException(logLevel, exception, source, memberName, line);
        }
    }
}
