using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;

namespace AboutUtil
{
    /// <summary>
    /// The start log of a program: version, command line, user and administrator right (as 014's
    /// MainWindow.WriteStartLog writes it).
    /// </summary>
    public static class StartupLogger
    {
        public static void WriteStartLog(Assembly asm)
        {
            string method = string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name);
            LogWriter.Write(LogLevel.Info, string.Format("プログラムを起動しました。実行バージョン：{0} / アセンブリ名 : {1}", FileVersionInfo.GetVersionInfo(asm.Location).FileVersion, asm.FullName), method);
            LogWriter.Write(LogLevel.Info, string.Format("コマンドライン引数 : {0}", string.Join(" ", Environment.GetCommandLineArgs())), method);
            LogWriter.Write(LogLevel.Info, string.Format("ユーザー:{0} / 管理者権限:{1}", Environment.UserName, new AuthorityChecker().IsAdministrator()), method);
        }
    }

    public static class TlsVersion
    {
        /// <summary>Adds TLS 1.2 to the protocols of the program's HTTPS connections.</summary>
        public static void SetRecommendedVersion()
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }
    }

    public static class StringExtensions
    {
        /// <summary>string.Format with this string as the format.</summary>
        public static string F(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
