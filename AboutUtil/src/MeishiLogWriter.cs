/*
 * Static writer for tab-separated activity records, one file per day named BaseName_yyyyMMdd.txt.
 * Init reads XML settings beside this library. When that file is absent logging stays disabled,
 * and when it cannot be parsed defaults are used. Init also deletes daily files older than
 * RetainDays, once, before enabling writes. Each Write overload funnels into the eight-argument
 * form, which builds one line and appends it under a shared lock.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace AboutUtil
{
    public class MeishiLogWriter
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

        // mcenter のコード等で使っている
        public static string GetLogBasePath()
        {
            return m_baseFilePath;
        }

        //------------------------------------------
        // static
        //------------------------------------------
        public static void Init()
        {
            // fileName は “mcenterlog-settings.txt”に定義されている(common /log/ MeishiLogWriterで生成されていた）
            Init( "mcenterlog-settings.txt" );
        }

        public static void Init( string fileName )
        {
            try
            {
                // パス名のチェック.
                string path = Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), fileName );

                LogConfiguration config = null;

                // A missing settings file disables logging rather than applying defaults. It also
                // switches off a writer that an earlier call had initialized.
                if ( !File.Exists( path ) )
                {
                    //ログ出力設定用ファイルが存在しない場合には、Config読込
                    //　処理は実施しないように変更
                    m_initialized = false;
                    return;
                }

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

                // Defaults include a RetainDays of 60, with name and directory taken from the
                // calling assembly.
                if ( config == null )
                {
                    m_config = new LogConfiguration();
                    m_config.BaseName = Path.GetFileNameWithoutExtension( Assembly.GetCallingAssembly().Location );
                    m_config.FileCount = 10;
                    m_config.Level = LogLevel.Normal;
                    m_config.MaxSize = 1 * 1024 * 1024;
                    m_config.LogDirectory = Path.GetDirectoryName( Assembly.GetCallingAssembly().Location );
                    m_config.RetainDays = 60;// default の 2ヶ月
                }
                else
                {
                    m_config = config;

                    // Only BaseName, RetainDays and LogDirectory are corrected. A RetainDays
                    // outside 0 to 999 becomes 60, and 0 keeps only files dated today.
                    if ( m_config.BaseName.IndexOfAny( Path.GetInvalidFileNameChars() ) >= 0 )
                    {
                        m_config.BaseName = Path.GetFileNameWithoutExtension( Assembly.GetCallingAssembly().Location );
                    }

                    if ( m_config.RetainDays < 0 || m_config.RetainDays > 999 )
                    {
                        m_config.RetainDays = 60;// default の 2ヶ月
                    }

                    string logDir = Path.GetDirectoryName( Assembly.GetCallingAssembly().Location );
                    // An empty LogDirectory means the calling assembly's directory. A configured
                    // one is resolved, created if missing, and replaced by that directory if
                    // creation throws.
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
                                logDir = Path.GetDirectoryName( Assembly.GetCallingAssembly().Location );
                            }
                        }
                    }
                    m_config.LogDirectory = logDir;
                }

                m_baseFilePath = Path.Combine( m_config.LogDirectory, m_config.BaseName );

                // Cleanup runs only here, so a long-running process keeps older files until Init
                // runs again. m_initialized is set afterwards, and a failure before this line
                // leaves writing off.
                DeleteExpiredFile();

                m_initialized = true;
            }
            catch
            {
            }
        }

        /// <summary>
        /// 本来のLogWriterのtsv出力時の作りそのまま
        /// </summary>
        /// <param name="name"></param>
        /// <param name="process"></param>
        /// <param name="status"></param>
        /// <param name="time"></param>
        /// <param name="message"></param>
        public static void Write(
            string name,
            string process,
            string status,
            string time,
            string requestId,
            int successCount,
            int failCount,
            string message )
        {
            if ( !m_initialized )
            {
                return;
            }

            string timeStamp = DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" );
            // A negative count becomes an empty column, which is how the shorter overloads leave
            // both counts blank by passing -1.
            string sCount = successCount < 0 ? "" : successCount.ToString();
            string fCount = failCount < 0 ? "" : failCount.ToString();

            // Nine tab-separated columns: timestamp, name, process, status, time, requestId,
            // success count, fail count and message. Values are joined unchanged, so a tab or line
            // break inside one adds a column or a line.
            string text = string.Format( "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}", timeStamp, name, process, status, time, requestId, sCount, fCount, message );

            WriteLog( text );
        }

        public static void Write(
            string name,
            string process,
            string status,
            string time,
            string requestId,
            string message )
        {
            Write( name, process, status, time, requestId, -1, -1, message );
        }

        public static void Write( string name, string process, string status, string time, string requestId )
        {
            Write( name, process, status, time, requestId, -1, -1, "" );
        }

        public static void Write( string name, string process, string status, string time, string requestId, int successCount, int failCount )
        {
            Write( name, process, status, time, requestId, successCount, failCount, "" );
        }

        //------------------------------------------
        // Core 
        //------------------------------------------
        private static void WriteLog( string text )
        {
            try
            {
                lock ( m_thisLock )
                {
                    //ファイル名をconfigから組み立て
                    string path = m_baseFilePath + "_" + DateTime.Now.ToString( "yyyyMMdd" ) + ".txt";

                    // The date in the file name is taken at each write, so records after midnight
                    // go to the next day's file without any rotation step. Lines are appended in
                    // UTF-16, and errors drop the record silently.
                    using ( StreamWriter sw = new StreamWriter( path, true, System.Text.Encoding.Unicode ) )
                    {
                        sw.WriteLine( text );
                    }
                }
            }
            catch
            {
            }
        }

        private static void DeleteExpiredFile()
        {
            try
            {
                // Files dated strictly before today minus RetainDays are removed. With RetainDays
                // 60, a file dated exactly 60 days ago is kept and one dated 61 days ago is
                // deleted.
                DateTime retainBase = DateTime.Today.AddDays( m_config.RetainDays * -1 );

                // The pattern matches any .txt name starting with BaseName and an underscore,
                // including names whose next eight characters are not a date.
                string[] fs = Directory.GetFiles( m_config.LogDirectory, m_config.BaseName + "_*.txt" );

                foreach ( string f in fs )
                {
                    // The date is read from the file name only; a name shorter than eight
                    // characters after the prefix is skipped.
                    string fileName = Path.GetFileName( f );
                    if ( fileName.Length < m_config.BaseName.Length + 1 + "yyyymmdd".Length )
                    {
                        continue;
                    }
                    string yyyymmdd = fileName.Substring( m_config.BaseName.Length + 1, "yyyymmdd".Length );

                    // The eight characters are split 4/2/2 into year/month/day text and parsed
                    // with the current culture; anything that fails to parse stays on disk.
                    string dateStr = string.Format( "{0}/{1}/{2}", yyyymmdd.Substring( 0, 4 ), yyyymmdd.Substring( 4, 2 ), yyyymmdd.Substring( 6, 2 ) );

                    DateTime newDateStr = new DateTime();

                    var parseflag = DateTime.TryParse( dateStr, out newDateStr );

                    if ( parseflag && newDateStr < retainBase )
                    {
                        File.Delete( f );
                    }
                }
            }
            catch
            {
            }
        }
    }


}
