/*
 * Appends timestamped lines to a local set of log files that rotate by size. ReadConfig loads an
 * XML LogConfiguration, fills in or corrects its values, and sets the base path; until it
 * completes, every write method returns without writing. Write, WriteException and WriteMesuring
 * filter by level and pass to WriteLog. Under one lock, WriteLog rotates the files once
 * base_001.log has reached MaxSize and then appends the line. Failures inside WriteLog and
 * RotateFile are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Text;
using Newtonsoft.Json;

namespace AboutUtil
{
#region ログ出力設定クラス
    // ログ出日設定クラス
    public class LogConfiguration
    {
        public string BaseName { get; set; }
        /// <summary>
        /// Compared by integer value: a message is written when its level's number is at most this
        /// one.
        /// </summary>
        public LogLevel Level { get; set; }
        /// <summary>
        /// Size in bytes at which base_001.log is rotated. Values of 1024 or less become 1 MB.
        /// </summary>
        public long MaxSize { get; set; }
        /// <summary>
        /// Number of numbered log files kept. Values outside 1 to 999 become 10.
        /// </summary>
        public int FileCount { get; set; }
        public string LogDirectory { get; set; }
        public int RetainDays { get; set; }
        public List<LogFilterConfiguration> FiltersForException { get; set; }
    }

    // Exception時のログ出力抑止設定
    public class LogFilterConfiguration
    {
        public string Text { get; set; }
        public string Method { get; set; }
    }

#endregion

    // ローカルにテキストファイルへ出力
    public class LocalLogWriter
    {
        private LogConfiguration m_config = null;
        private string m_baseFilePath = string.Empty;
		private bool m_initialized = false;
        private readonly object m_thisLock = new object();

        // 設定ファイルを読み込み、初期化
        public void ReadConfig( string fileName )
        {
            try
            {
                // The config file is looked up next to this library's assembly, not in the working
                // directory.
                var configFilePath = Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), fileName );
                LogConfiguration config = null;
                if( File.Exists( configFilePath ) )
                {
                    try
                    {
                        var fi = new FileInfo( configFilePath );
                        var xs = new XmlSerializer( typeof( LogConfiguration ) );
                        using( var stream = fi.OpenRead() )
                        {
                            config = ( LogConfiguration )xs.Deserialize( stream );
                        }
                    }
                    catch
                    {
                        // A malformed or unreadable file leaves config null, and a missing file
                        // does too. The overload below then uses defaults.
                        config = null;
                    }
                }
                ReadConfig( config );
            }
            catch
            {
                // nop
            }
        }

        // 設定を読み込み、初期化
        public void ReadConfig( LogConfiguration config )
        {
            const int maxLogFileCount = 999;
            const int minLogFileSize = 1024;

            // Defaults for the base name and directory come from the assembly whose code called
            // this method.
            var assembly = Assembly.GetCallingAssembly();

            // 漏れ項目補完
            if( config == null )
            {
                m_config = new LogConfiguration();
                m_config.BaseName = Path.GetFileNameWithoutExtension( assembly.Location );
                m_config.FileCount = 10;
                m_config.Level = LogLevel.Normal;
                m_config.MaxSize = 1024 * 1024; // 1MB
                m_config.LogDirectory = Path.GetDirectoryName( assembly.Location );
            }
            else
            {
                // The passed object is kept and corrected in place, so the caller sees the
                // adjusted values. Level is used as given.
                m_config = config;
                // ファイルの数が指定なしか規定値より大きいかして狂っていたら認定値にする
                if( ( m_config.FileCount <= 0 )
                 || ( m_config.FileCount > maxLogFileCount ) )
                {
                    m_config.FileCount = 10;
                }

                // ファイルサイズが1KB以下だったら1MBでとする
                if( m_config.MaxSize <= minLogFileSize)
                {
                    m_config.MaxSize = 1024 * 1024; // 1MB
                }

                // 名前にファイル名に使っちゃいけない文字入っていたらexe名にする
                if( string.IsNullOrEmpty( m_config.BaseName )
                 || ( m_config.BaseName.IndexOfAny( Path.GetInvalidFileNameChars() ) ) >= 0 )
                {
                    // For example, "app/log" contains '/', so the base name falls back to the
                    // assembly's file name.
                    m_config.BaseName = Path.GetFileNameWithoutExtension( assembly.Location );
                }

                // An empty LogDirectory keeps the assembly directory. Otherwise the resolved path
                // is used and created when missing, falling back to the assembly directory if
                // creation fails.
                var dirPath = Path.GetDirectoryName( assembly.Location );
                if (!string.IsNullOrEmpty(m_config.LogDirectory) )
                {
                    // 変数を解決
                    dirPath = GlueUtility.ResolvePathName( m_config.LogDirectory );
                    if( !Directory.Exists( dirPath ) )
                    {
                        // なかったら試しに作る。問題が出る時はdirPathを上書きしてカレント直下に出す
                        try
                        {
                            Directory.CreateDirectory( dirPath );
                        }
                        catch
                        {
                            dirPath = Path.GetDirectoryName( assembly.Location );
                        }
                    }
                }
                
                m_config.LogDirectory = dirPath;
            }
            // Files are named from this base. For example, BaseName "Update" in C:\Logs gives
            // C:\Logs\Update_001.log as the current file.
            m_baseFilePath = Path.Combine( m_config.LogDirectory, m_config.BaseName );
            m_initialized = true;
        }

		// ログ出力（個別クラス別にコール）
		public void Write( LogLevel level, string text, string method )
		{
			if( !m_initialized ) return;

			if( (int)level <= (int)m_config.Level )
			{
				WriteLog( text, method );
			}
		}

        public void WriteException( string text, Exception ex, string method)
        {
            if( !m_initialized ) return;

            // Exceptions bypass the level filter, and ex.ToString adds the type, message and stack
            // trace. ex must be non-null, because it is used outside the guarded write.
            WriteLog( string.Format( "[Exception] {0}\r\n{1}", text, ex.ToString() ), method );
        }

		// ログ出力（個別クラス別にコール）
		public void WriteMesuring( string text, string method )
		{
			if( !m_initialized ) return;

            // Measuring lines are written only when the configured level is exactly Mesuring, not
            // merely high enough.
            if( m_config.Level == LogLevel.Mesuring )
            {
			    WriteLog( string.Format("[Mesuring] {0}",text), method );
            }
		}

        /// <summary>
        /// ログを書き出す
        /// </summary>
        /// <param name="text"></param>
        private void WriteLog( string text, string method )
        {
            WriteLog( text, method, true );
        }
		/// <summary>
		/// ログを書き出す
		/// </summary>
		/// <param name="text"></param>
		private void WriteLog(string text, string method, bool withRotate)
        {
            try
            {
                // The lock keeps rotation and append together for this instance. It is re-entrant,
                // so RotateFile's nested WriteLog call on the same thread does not block.
                lock( m_thisLock )
                {
                    // ローテーションする場合は、必要ならローテーションする
                    if( withRotate == true )
                    {
                        RotateFile( m_baseFilePath );
                    }

                    // Appends to the current file in UTF-16 (Encoding.Unicode), creating it if
                    // needed. Each line holds the timestamp, then the text, then the method in
                    // parentheses.
                    using( var sw = new StreamWriter( m_baseFilePath + @"_001.log", true, System.Text.Encoding.Unicode ) )
                    {
                        var curDateTime = DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" );
                        sw.WriteLine( string.Format( @"{0} {1} ({2})", curDateTime, text, method ) );
                    }
                }
            }
            catch
            {
                //ログ出力失敗時は諦める
            }
        }

        private string GetModuleVersion()
        {
            string path = Assembly.GetExecutingAssembly().Location;
            // Reports the file version and path of the assembly containing this code.
            return String.Format( "Version:({0}) ({1})", FileVersionInfo.GetVersionInfo( path ).FileVersion, path );
        }

        private void RotateFile( string logFileBase )
        {
            try
            {
                // ファイルサイズを取得。FileInfoだと情報が更新されないことがあるのでFileStream経由で情報を取ってくる
                long fileSize = 0;
                // OpenOrCreate creates an empty _001.log if none exists, so the first write into a
                // fresh directory sees size 0.
                using( var f = new FileStream( logFileBase + "_001.log",
                                               FileMode.OpenOrCreate,
                                               FileAccess.ReadWrite,
                                               FileShare.Read ) )
                {
                    fileSize = f.Length;
                }

                // 指定サイズを超えていたら、ローテーションする
                if( fileSize >= m_config.MaxSize )
                {
                    // ログファイルを順送りしていく
                    for( int index = m_config.FileCount; index >= 1; index-- )
                    {
                        // Trace with FileCount 3: _003 moves to _004 and is deleted, then _002
                        // moves to _003 and _001 to _002. No _001 remains, so WriteLog creates it
                        // afresh. Going from the highest index down means each target name has
                        // just been vacated when File.Move runs.
                        var srcFile = string.Format( @"{0}_{1:000}.log", logFileBase, index );
                        var dstFile = string.Format( @"{0}_{1:000}.log", logFileBase, index + 1 );

                        // 後ろから順番に後ろにずらす
                        if( File.Exists( srcFile ) )
                        {
                            File.Move( srcFile, dstFile );
                            // 保持する最後のログファイルだったら削除する
                            if( index == m_config.FileCount )
                            {
                                File.Delete( dstFile );
                            }
                        }
                    }
                }

                // fileSize holds the size measured before rotation. The version line is therefore
                // written only into an empty or newly created file, not into one just started by
                // rotation. withRotate false keeps the nested write from rotating again.
                if( fileSize == 0 )
                {
                    // ログファイルが出来てないので最初は必ずバージョン情報を出力する
                    WriteLog( GetModuleVersion(), $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}", false );
                }
            }
            catch
            {
                // ログ出力失敗時は諦める
            }
        }

    }
}
