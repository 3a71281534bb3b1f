/*
 * Small shared helpers: the log's method-name text, elapsed time as hh:mm:ss.fff text, a generic
 * entity validation call, and the message-box title the programs share.
 */
using System.Diagnostics;
using System.Reflection;

namespace AboutUtil
{
    public static class Helpers
    {
        /// <summary>"Type.Method", the method column of the log.</summary>
        public static string GetMethodFullName(MethodBase method)
        {
            // A null method gives "", and a method without a declaring type gives ".Name" because
            // the null FullName concatenates as empty.
            return method == null ? "" : method.DeclaringType?.FullName + "." + method.Name;
        }
    }

    /// <summary>Stop watch whose Start/Restart/Stop give the text of the time column of MeishiLogWriter.</summary>
    public class TimeMeasure
    {
        private readonly Stopwatch m_watch = new Stopwatch();

        public TimeMeasure() { }

        public TimeMeasure(bool start)
        {
            if (start) m_watch.Start();
        }

        public string Start()
        {
            // Restart zeroes the elapsed time, so Start counts from zero even on a running watch,
            // just as Restart does.
            m_watch.Restart();
            return ToString();
        }

        public string Restart()
        {
            m_watch.Restart();
            return ToString();
        }

        public string Stop()
        {
            m_watch.Stop();
            return ToString();
        }

        public override string ToString()
        {
            // Days are dropped: hh is the hours part only, so 26.5 hours shows as "02:30:00.000".
            return m_watch.Elapsed.ToString(@"hh\:mm\:ss\.fff");
        }
    }

    public static class ValidationHelper
    {
        public static EntityValidationResult ValidateEntity<T>(T entity) where T : class
        {
            return new EntityValidator<T>().Validate(entity);
        }
    }

    public static class CommonVariables
    {
        /// <summary>Title of the message boxes that the programs show.</summary>
        public static string MessageTitle { get; set; } = "";
    }
}
