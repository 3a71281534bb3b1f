/*
 * Writes a message and an exception through LogWriter, with the source tagged as
 * "ErrorlogManager." plus the level, e.g. "ErrorlogManager.SYSTEM".
 */
using System;
using AboutUtil;

namespace AboutApplication
{
    /// <summary>
    /// エラーログ: 例外をレベルとともにログ (LogWriter) に書く
    /// </summary>
    public static class ErrorlogManager
    {
        public enum LogLevel
        {
            SYSTEM,
            APPLICATION
        }

        public static void WriteLine(string message, LogLevel level, Exception e)
        {
            LogWriter.WriteException(message, e, "ErrorlogManager." + level);
        }
    }
}
