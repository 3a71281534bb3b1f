namespace AboutUtil
{
    /// <summary>
    /// Log levels; a lower value is more important. A message is written when its level is at or
    /// below the configured one (Mesuring only when the configured level is Mesuring). The parts
    /// spell the same level several ways, so each spelling is an alias of one value.
    /// </summary>
    public enum LogLevel
    {
        Fatal = 0, FATAL = Fatal, SYSTEM = Fatal,
        Error = 1, ERROR = Error,
        Warn = 2, WARN = Warn, warn = Warn, Warning = Warn, WARNING = Warn, Warm = Warn,
        Notice = 3, NOTICE = Notice, Message = Notice,
        Normal = 4, NORMAL = Normal, Info = Normal, INFO = Normal, info = Normal, Information = Normal, INFORMATION = Normal, Log = Normal, LOG = Normal, PROGRESS = Normal,
        Debug = 5, DEBUG = Debug, DETAIL = Debug, PROC = Debug, STOPWATCH = Debug,
        Trace = 6, TRACE = Trace, FULL_LOG = Trace,
        Mesuring = 7
    }
}
