/*
 * Instance-based text logger. ReadConfig must run first, loading XML settings beside this library
 * or applying defaults; until it succeeds, every write call does nothing. Each accepted message is
 * appended to BaseName_001.log under a lock. Before appending, the file's size is checked, and
 * once it reaches MaxSize the numbered files shift up by one and the one beyond FileCount is
 * deleted.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Text;

namespace AboutUtil
{
    //------------------------------------------
    // 新規作成の場合は、static や private を指定しなくても
    // それぞれのプロジェクトでロークされないはずなので、
    // staticは指定しない設定とする
    //------------------------------------------

    public class LocalLogWriter
    {
        /// <summary>
        /// Holds the corrected settings. It is set only by ReadConfig(LogConfiguration), which
        /// alters the object it is given.
        /// </summary>
        private LogConfiguration m_config = null;
        private string m_baseFilePath = null;
        private readonly object m_thisLock = new object();
        private bool m_initialized = false;
        public void ReadConfig( string fileName )
        {
            try
            {
                // The settings file is looked up in the directory of this library's assembly, not
                // the caller's.
                string path = Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), fileName );
                LogConfiguration config = null;

                if ( File.Exists( path ) )
                {
                    try
                    {
                        FileInfo info = new FileInfo( path );
                        XmlSerializer serializer = new XmlSerializer( typeof( LogConfiguration ) );
                        // A malformed file is treated like a missing one: config stays null and
                        // defaults apply.
                        config = (LogConfiguration)serializer.Deserialize( info.OpenRead() );
                    }
                    catch
                    {
                        config = null;
                    }
                }
                // Failures inside this call, such as a null BaseName making IndexOfAny throw, are
                // swallowed by the outer catch and leave the writer as it was.
                ReadConfig( config );
            }
            catch
            {
            }
        }
        public void ReadConfig( LogConfiguration config )
        {
            // Default names and the fallback directory come from the assembly whose code called
            // this method.
            Assembly assebmly = Assembly.GetCallingAssembly();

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
                m_config = config;
                // Out-of-range values are corrected rather than rejected: a FileCount outside 1 to
                // 999 becomes 10, and a MaxSize of 1024 bytes or less becomes 1 MiB (1,048,576).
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
                // An empty LogDirectory means the assembly's directory. A configured one is
                // resolved, created if missing, and replaced by the assembly's directory if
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
                            logDir = Path.GetDirectoryName( assebmly.Location );
                        }
                    }
                }
                m_config.LogDirectory = logDir;
            }

            m_baseFilePath = Path.Combine( m_config.LogDirectory, m_config.BaseName );
            m_initialized = true;
        }

        public void Write( LogLevel level, string text, string method )
        {
            if ( !m_initialized )
            {
                return;
            }
            // A message is kept when its level's numeric value is at most the configured level's,
            // so a higher configured Level admits more messages.
            if ( level <= m_config.Level )
            {
                WriteLog( text, method );
            }
        }
        public void WriteException( string text, Exception ex, string method )
        {
            if ( !m_initialized )
            {
                return;
            }
            // ex must not be null, because ToString runs here, outside WriteLog's catch.
            WriteLog( string.Format( "[Exception] {0}\r\n{1}", text, ex.ToString() ), method );
        }
        public void WriteMesuring( string text, string method )
        {
            if ( !m_initialized )
            {
                return;
            }
            // Timing lines appear only when Level is exactly Mesuring, whatever its order among
            // the other levels.
            if ( m_config.Level == LogLevel.Mesuring )
            {
                WriteLog( string.Format( "[Mesuring] {0}", text ), method );
            }
        }
        //------------------------------------------
        // Core 
        //------------------------------------------
        private void WriteLog( string text, string method )
        {
            WriteLog( text, method, true );
        }
        private void WriteLog( string text, string method, bool withRotate )
        {
            try
            {
                // The lock is re-entrant, so the header write that RotateFile makes from inside it
                // does not deadlock.
                lock ( m_thisLock )
                {
                    // 最終ログファイルをチェックし、ローテイトする
                    if ( withRotate )
                    {
                        RotateFile( m_baseFilePath );
                    }

                    // Appends one UTF-16 (Encoding.Unicode) line shaped like "yyyy/MM/dd HH:mm:ss
                    // text (method)". The file is reopened for every message, and any I/O error
                    // drops the message silently.
                    using ( StreamWriter sw = new StreamWriter( m_baseFilePath + "_001.log", true, System.Text.Encoding.Unicode ) )
                    {
                        string date = DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" );
                        sw.WriteLine( string.Format( "{0} {1} ({2})", date, text, method ) );
                    }
                }
            }
            catch
            {
            }
        }

        private string GetModuleVersion()
        {
            string moduleName = Assembly.GetExecutingAssembly().Location;

            return string.Format( "Version:({0}) ({1})",
            FileVersionInfo.GetVersionInfo( moduleName ).FileVersion,
            moduleName );
        }

        private void RotateFile( string logFileBase )
        {
            try
            {
                long fileSize;
                // Opening with OpenOrCreate below creates an empty _001.log when none exists,
                // which is what makes fileSize 0 on a first write.
                string newFilePath = logFileBase + "_001.log";

                //firstFilePathが存在しない場合を考慮しFileMode.OpenOrCreateを指定
                using ( FileStream fs = new FileStream( newFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read ) )
                {
                    fileSize = fs.Length;
                }

                if ( fileSize >= m_config.MaxSize )
                {
                    // Renames run from the highest number down, so each target name is already
                    // vacated. With FileCount 3, _003 moves to _004 and is deleted, then _002
                    // becomes _003 and _001 becomes _002. That leaves no _001 until WriteLog
                    // creates it.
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
                    // Only an empty _001.log gets this header; after a rotation fileSize still
                    // holds the old, full size, so the fresh file starts without one. withRotate
                    // false stops this write from rotating again, and the method recorded is
                    // AboutUtil.LocalLogWriter.RotateFile.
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
