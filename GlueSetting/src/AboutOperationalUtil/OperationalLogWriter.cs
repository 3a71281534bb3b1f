using System;
using System.IO;
using System.Reflection;
using System.Text;
using AboutPlugin;
using AboutUtil;

namespace AboutOperationalUtil
{
    /// <summary>
    /// The operation log of the tools (who did what, when): one tab-separated line per record
    /// (time, user, machine, type, sub-type, content, target, detail), UTF-8, in a daily file
    /// OperationalLog_yyyyMMdd.txt in the writeable folder of the config manager given to Load.
    /// Nothing is written before Load.
    /// </summary>
    public static class OperationalLogWriter
    {
        private static string m_directory = null;
        private static readonly object m_lock = new object();

        public static void Load(SimpleConfigManager configManager)
        {
            m_directory = configManager.WriteablePath;
        }

        /// <summary>
        /// The path of today's file; null before Load.
        /// </summary>
        public static string GetLogFilePath()
        {
            return m_directory == null ? null : Path.Combine(m_directory, "OperationalLog_" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
        }

        public static void WriteLogin(string content, object target, string detail)
        {
            WriteRecord(Resources.ResourcesOperationalType.LoginAndShutdown, Resources.ResourcesOperationalType2.Login, content, target, detail);
        }

        public static void Write(string type, string type2, string content, object target)
        {
            WriteRecord(type, type2, content, target, string.Empty);
        }

        public static void WriteFailedOpe(string type, string type2, string content, object target, Exception e)
        {
            WriteRecord(type, type2, content, target, e == null ? string.Empty : e.Message);
        }

        private static void WriteRecord(string type, string type2, string content, object target, string detail)
        {
            string path = GetLogFilePath();
            if (path == null)
                return;
            string line = string.Join("\t", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), Environment.UserName, Environment.MachineName,
                type, type2, content, target == null ? string.Empty : target.ToString(), (detail ?? string.Empty).Replace("\r\n", " ").Replace("\r", " ").Replace("\n", " "));
            try
            {
                lock (m_lock)
                {
                    File.AppendAllText(path, line + Environment.NewLine, new UTF8Encoding(false));
                }
            }
            catch (Exception e)
            {
                // The tool goes on without its operation log.
                LogWriter.WriteException("操作ログを書き込めません。 : " + path, e, MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name);
            }
        }
    }
}
