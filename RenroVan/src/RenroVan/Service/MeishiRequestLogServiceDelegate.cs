/*
 * Adapts the request library's logging callbacks onto LogWriter. WriteLog maps the library's level
 * to a LogLevel and writes the message. WriteException hands the exception straight to LogWriter
 * with an empty message. Both tag the entry with a source, member and line string built by
 * MemberFormat.
 */
using System;
using AboutUtil;
using HotProfile.MeishiCenter.Request.Logger;

namespace RenroVan.Service
{
    class MeishiRequestLogServiceDelegate : ILogServiceDelegate
    {
        public void WriteException(LogLevelType logLevel, Exception exception, string source = "", string memberName = "", int line = 0)
        {
            LogWriter.WriteException(string.Empty, exception, MemberFormat(source, memberName, line));
        }

        public void WriteLog(LogLevelType logLevel, string message, string source = "", string memberName = "", int line = 0)
        {
            LogLevel writeLogLevel;
            switch (logLevel)
            {
                case LogLevelType.Error:
                    writeLogLevel = LogLevel.Error;
                    break;
                case LogLevelType.Warn:
                    writeLogLevel = LogLevel.Warn;
                    break;
                // Alert is written at Info; any level not listed falls back to Error.
                case LogLevelType.Alert:
                    writeLogLevel = LogLevel.Info;
                    break;
                default:
                    writeLogLevel = LogLevel.Error;
                    break;
            }

            LogWriter.Write(writeLogLevel, message, MemberFormat(source, memberName, line));
        }

        private static string MemberFormat(string source = "", string memberName = "", int line = 0)
        {
            // Space-joined, so "Foo.cs", "Run" and 12 give "Foo.cs Run 12"; all-default arguments
            // give two spaces followed by 0.
            return string.Format("{0} {1} {2}", source, memberName, line);
        }
    }
}
