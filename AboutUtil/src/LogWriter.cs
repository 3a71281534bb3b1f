/*
 * Process-wide static logger using the same rotation scheme as the instance writer. ReadConfig
 * loads or defaults the settings. After that, Write, WriteException and WriteMesuring append to
 * BaseName_001.log under one shared lock, rotating the numbered files at MaxSize. Exception
 * messages can also be suppressed by FiltersForException rules. The version header uses Module and
 * Version, which the static constructor fills from this library and SetModuleAndVersion can
 * replace.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Text;

namespace AboutUtil
{
    public class LogWriter
    {
        // 新規作成の場合は、static や private を指定しなくても
        // それぞれのプロジェクトでロークされないはずなので、
        // staticは指定しない設定とする
        // --> 2022-11-16 パフォーマンス的にAPIサーバ等でstatic使う事が多いので
        // 明示的に記載することにした
        private static LogConfiguration m_config = null;
        private static string m_baseFilePath = null;
        private static readonly object m_thisLock = new object();
        private static bool m_initialized = false;

        /// <summary>
        /// Runs once before any static member is used, so the header has values even if
        /// SetModuleAndVersion is never called.
        /// </summary>
        static LogWriter()
        {
            //最初に値を入れないと
            SetModuleAndVersion( Assembly.GetExecutingAssembly() );
        }

        // mcenter のコード等で使っている
        public static string GetLogBasePath()
        {
            return m_baseFilePath;
        }

        /// <summary>
        /// Before initialization the base path is null, and this returns just "_001.log" because
        /// concatenating null yields an empty string.
        /// </summary>
        public static string GetLogFilePath()
        {
            // 大きくなったらローテーションするリネームするので素直じゃない。。。
            return m_baseFilePath + "_001.log";
        }

        /// <summary>
        /// Settings are read from a file in this library's directory. Default names and folders
        /// come from assembly, or from the caller's assembly when it is null. Every step sits in
        /// one try, so any failure leaves m_initialized unchanged.
        /// </summary>
        public static void ReadConfig( string fileName, Assembly assembly = null )
        {
            try
            {
                // nullの場合はCallingAssembly;

                Assembly assebmly = assembly ?? Assembly.GetCallingAssembly();

                //ログ出力設定用ファイルの絶対パスを格納
                string path = Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), fileName );

                LogConfiguration config = null;

                //ログ出力設定用ファイルが、存在するか
                if ( File.Exists( path ) )
                {
                    try
                    {
                        FileInfo info = new FileInfo( path );

                        XmlSerializer serializer = new XmlSerializer( typeof( LogConfiguration ) );
                        config = (LogConfiguration)serializer.Deserialize( info.OpenRead() );
                    }
                    catch
                    {
                        config = null;
                    }
                }

                // Defaults: FileCount 10, Level Normal, MaxSize 1 MiB, and the assembly's file
                // name and directory for BaseName and LogDirectory.
                if ( config == null )
                {
                    m_config = new LogConfiguration();
                    m_config.BaseName = Path.GetFileNameWithoutExtension( assebmly.Location );
                    m_config.FileCount = 10;
                    m_config.Level = LogLevel.Normal;
                    m_config.MaxSize = 1 * 1024 * 1024;
                    m_config.LogDirectory = Path.GetDirectoryName( assebmly.Location );
                }
                else
                {
                    // The deserialized object is used directly and corrected in place. A FileCount
                    // outside 1 to 999 becomes 10, a MaxSize of 1024 or less becomes 1 MiB, and a
                    // BaseName with invalid file-name characters becomes the assembly name.
                    m_config = config;

                    if ( m_config.FileCount <= 0 || m_config.FileCount > 999 )
                    {
                        m_config.FileCount = 10;
                    }

                    if ( m_config.MaxSize <= 1024 )
                    {
                        m_config.MaxSize = 1 * 1024 * 1024;
                    }

                    if ( m_config.BaseName.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0 )
                    {
                        m_config.BaseName = Path.GetFileNameWithoutExtension( assebmly.Location );
                    }

                    string logDir = Path.GetDirectoryName( assebmly.Location );
                    // A configured directory is resolved and created if needed; if creation
                    // throws, logs go to the assembly's directory instead.
                    if ( !string.IsNullOrEmpty( m_config.LogDirectory ) )
                    {
                        logDir = GlueUtility.ResolvePathName( m_config.LogDirectory );
                        if ( !Directory.Exists( logDir ) )
                        {
                            try
                            {
                                Directory.CreateDirectory( logDir );
                            }
                            catch
                            {
                                logDir = Path.GetDirectoryName( assebmly.Location );
                            }
                        }
                    }
                    m_config.LogDirectory = logDir;
                }

                m_baseFilePath = Path.Combine( m_config.LogDirectory, m_config.BaseName );

                m_initialized = true;
            }
            catch
            {
            }
        }

        public static void Write( LogLevel level, string text, string method )
        {
            if ( !m_initialized )
            {
                return;
            }

            // Kept when the level's numeric value is at most the configured one.
            if ( level <= m_config.Level )
            {
                WriteLog( text, method );
            }
        }

        public static void WriteException( string text, Exception ex, string method )
        {
            if ( !m_initialized )
            {
                return;
            }

            // Filters are checked before the message is built, so a suppressed call never touches
            // ex, while a call that passes needs a non-null ex.
            if ( FilteredLog( text, method ) )
            {
                return;
            }

            WriteLog( string.Format( "[Exception] {0}\r\n{1}", text, ex.ToString() ), method );
        }

        /// <summary>
        /// Returns true when some filter matches. A filter matches only if its Method is non-empty
        /// and equals method ignoring case; a non-empty Text then also requires text to contain it.
        /// Example: Method "Svc.Run" with Text "timeout" suppresses method "svc.run" with text
        /// "Read timeout", but not with "Refused". A filter with only Text never suppresses.
        /// </summary>
        private static bool FilteredLog( string text, string method )
        {
            if ( m_config.FiltersForException != null )
            {
                foreach ( LogFilterConfiguration filter in m_config.FiltersForException )
                {
                    // フラグ
                    bool isFlag = false;

                    //Method
                    if ( !string.IsNullOrEmpty( filter.Method ) )
                    {
                        if ( !string.IsNullOrEmpty( method ) &&
                             method.Equals( filter.Method, StringComparison.CurrentCultureIgnoreCase ) )
                        {
                            isFlag = true;
                        }
                    }
                    //Text
                    if ( !string.IsNullOrEmpty( filter.Text ) )
                    {
                        if ( string.IsNullOrEmpty( text ) ||
                             text.IndexOf( filter.Text, StringComparison.CurrentCultureIgnoreCase ) < 0 )
                        {
                            isFlag = false;
                        }
                    }
                    if ( isFlag )
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public static void WriteMesuring( string text, string method )
        {
            if ( !m_initialized )
            {
                return;
            }

            // Only an exact Mesuring level enables timing lines.
            if ( m_config.Level == LogLevel.Mesuring )
            {
                WriteLog( string.Format( "[Mesuring] {0}", text ), method );
            }
        }

        //------------------------------------------
        // Core 
        //------------------------------------------
        private static void WriteLog( string text, string method )
        {
            WriteLog( text, method, true );
        }
        private static void WriteLog( string text, string method, bool withRotate )
        {
            try
            {
                // The static lock is shared by every caller in the process. It is re-entrant, so
                // RotateFile's header write from inside it proceeds.
                lock ( m_thisLock )
                {
                    // 最終ログファイルをチェックし、ローテイトする
                    if ( withRotate )
                    {
                        RotateFile( m_baseFilePath );
                    }

                    // Appends one UTF-16 line "yyyy/MM/dd HH:mm:ss text (method)", reopening the
                    // file for each message; errors drop the message silently.
                    using ( StreamWriter sw = new StreamWriter( m_baseFilePath + "_001.log", true, System.Text.Encoding.Unicode ) )
                    {
                        string date = DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" );
                        string value = string.Format( "{0} {1} ({2})", date, text, method );
                        sw.WriteLine( value );
                    }
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Lets an application show its own path and file version in the header instead of this
        /// library's. A null assembly throws here.
        /// </summary>
        public static void SetModuleAndVersion( Assembly assembly )
        {
            Module = assembly.Location;
            Version = FileVersionInfo.GetVersionInfo( Module ).FileVersion;
        }

        public static string Version { get; private set; }
        public static string Module { get; private set; }

        private static string GetModuleVersion()
        {
            return string.Format( "Version:({0}) ({1})",
                Version,
                Module );
        }

        private static void RotateFile( string logFileBase )
        {
            try
            {
                long fileSize;
                // Opening with OpenOrCreate below creates an empty _001.log if needed, which is
                // what makes fileSize 0 on a first write.
                string newFilePath = logFileBase + "_001.log";

                //firstFilePathが存在しない場合を考慮しFileMode.OpenOrCreateを指定
                using ( FileStream fs = new FileStream( newFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read ) )
                {
                    fileSize = fs.Length;
                }

                if ( fileSize >= m_config.MaxSize )
                {
                    // Descending order vacates each target before it is used. With FileCount 3,
                    // _003 goes to _004 and is deleted, _002 goes to _003 and _001 to _002, so at
                    // most FileCount numbered files remain.
                    for ( int i = m_config.FileCount; i >= 1; i-- )
                    {
                        string oldName = string.Format( "{0}_{1:000}.log", logFileBase, i );
                        string newName = string.Format( "{0}_{1:000}.log", logFileBase, i + 1 );
                        if ( File.Exists( oldName ) )
                        {
                            File.Move( oldName, newName );
                            if ( i == m_config.FileCount )
                            {
                                File.Delete( newName );
                            }
                        }
                    }
                }

                //リネームに伴って、新規ログファイルを作成するロジックが無かったので
                //追加
                if ( fileSize == 0 )
                {
                    // The header is written only when _001.log was empty before this message;
                    // after a rotation fileSize holds the old, full size, so the new file starts
                    // without it. withRotate false prevents re-entering rotation.
                    WriteLog( GetModuleVersion(),
                              string.Format( "{0}.{1}",
                                  MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                  MethodBase.GetCurrentMethod().Name ), false );
                }
            }
            catch
            {
            }
        }
    }
}
