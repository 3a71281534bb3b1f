/*
 * Keeps a record of saved values in a tab-separated UTF-8 file. Save appends a timestamp and the
 * value as one line. Load reads each line's second field back as a dictionary key mapped to "0",
 * so a value passed to Save becomes a key on the next Load.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Microsoft.VisualBasic.FileIO;//TextFieldParser 参照に追加をして使おう

namespace AboutUtil
{
    public class RegisteredLog
    {
        /// <summary>
        /// A null dictionary is replaced by a new one through ref; otherwise the caller's instance
        /// is cleared and refilled. A missing file leaves it empty.
        /// </summary>
        public static void Load( string filePath, ref Dictionary<string, string> loadDataList )
        {
            //引数で受け取ったリストがnullの場合は、新規作成する
            if ( loadDataList == null )
            {
                loadDataList = new Dictionary<string, string>();
            }
            else
            {
                loadDataList.Clear();
            }

            TextFieldParser parser = null;
            try
            {
                if ( !File.Exists( filePath ) )
                {
                    return;
                }

                parser = new TextFieldParser( filePath, System.Text.Encoding.GetEncoding( "UTF-8" ) );
                parser.HasFieldsEnclosedInQuotes = true;
                parser.SetDelimiters( "\t" );
                parser.TrimWhiteSpace = false; //前後空白

                while ( !parser.EndOfData )
                {
                    var fields = parser.ReadFields();

                    // Reading stops at the first line with fewer than two fields and keeps what
                    // was read so far; the finally block still closes the parser.
                    if ( fields == null || fields.Length <= 1 )
                    {
                        return;//値が設定されていない場合は戻る
                    }

                    // A repeated value makes Add throw, and the catch ends the load there with the
                    // earlier keys kept.
                    loadDataList.Add( fields[ 1 ], "0" );
                }
            }
            catch ( System.Exception )
            {
            }
            finally
            {
                if ( parser != null )
                {
                    parser.Close();
                }
            }
        }

        public static void Save( string filePath, string saveData )
        {
            StreamWriter sw = null;

            try
            {
                sw = new StreamWriter( filePath, true, System.Text.Encoding.GetEncoding( "UTF-8" ) );

                // A tab inside saveData splits it into more fields, and Load keeps only the part
                // before the first tab.
                string log = string.Format( "{0}\t{1}", DateTime.Now.ToString( "yyyy/MM/dd HH:mm:ss" ), saveData );

                sw.WriteLine( log );

            }
            catch ( System.Exception )
            {
            }
            finally
            {
                if ( sw != null )
                {
                    sw.Close();
                }
            }
        }
    }
}
