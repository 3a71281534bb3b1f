/*
 * Search class that reads comma-delimited records with TextFieldParser.
 */
using System.Text;
using Microsoft.VisualBasic.FileIO;
using AboutPlugin;

namespace AboutIndexManager
{
    public class CsvSearcher : SimpleSearcher
    {
        public CsvSearcher(SimpleIndexManager indexManager) : base(indexManager) { }

        /// <summary>検索を実行します。</summary>
        /// <param name="text">検索に使用する名前と値のペアの対応を 「名前 : [ 空文字 | 値 | 型が異なる値 |値の開始文字列 *]」の形式で複数指定します。</param>
        public override IAboutResponse Query(string text, string sortText, bool reverse)
        {

            var list = new System.Collections.ArrayList();

            var parser = new TextFieldParser(@"C:\public\IndexMnager\DocumentDatabase\SE_ZASEPSV2_YYYYMMDD.csv", System.Text.Encoding.GetEncoding(932));

            // Fields may be enclosed in quotes, so a quoted value can contain commas, and
            // surrounding white space is trimmed from each value.
            parser.TextFieldType = FieldType.Delimited;
            parser.Delimiters = new[] { ",", };
            parser.HasFieldsEnclosedInQuotes = true;
            parser.TrimWhiteSpace = true;

            while (!parser.EndOfData)
            {

                string[] row = parser.ReadFields();

                list.Add(row);

            }

            parser.Close();

            return new SimpleResponse();
        }
    }

}
