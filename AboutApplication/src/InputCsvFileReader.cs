/*
 * Finds the first .csv file in a folder and parses it as comma-separated rows in a chosen
 * encoding, dropping the header line. Call SetEncode and SetFolder before GetInputCsvRowList.
 * Check IsValid as well: when no CSV exists, CsvFilePath is empty and the parser cannot open it.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AboutApplication
{
    public class InputCsvFileReader
    {
        public ColumnNumbers columnNumbers { get; set; }

        public Encoding Encode { get; private set; }

        /// <summary>
        /// A null or empty name leaves UTF-8; any other name goes to Encoding.GetEncoding, which
        /// throws for an unknown name.
        /// </summary>
        public void SetEncode(string encodeText)
        {
            this.Encode = Encoding.UTF8;
            if (!string.IsNullOrEmpty(encodeText))
            {
                this.Encode = System.Text.Encoding.GetEncoding(encodeText);
            }
        }

        public string SourceFolder { get; private set; }

        public string CsvFilePath { get; private set; }

        public void SetFolder(string sourceFolder)
        {
            this.SourceFolder = sourceFolder;
            string[] csvFiles = Directory.GetFiles(sourceFolder, "*.csv");
            if (csvFiles.Length == 0)
            {
                this.CsvFilePath = string.Empty;
                this.IsValid = false;
            }
            else
            {
                // Only the first match is used; with several CSV files, which one comes first
                // depends on the order Directory.GetFiles returns.
                this.CsvFilePath = csvFiles[0];
                this.IsValid = true;
            }
        }

        public virtual bool IsValid { get; private set; }

        public virtual IEnumerable<string[]> GetInputCsvRowList()
        {
            var result = new List<string[]>();
            using (var tfp = new Microsoft.VisualBasic.FileIO.TextFieldParser(this.CsvFilePath, this.Encode))
            {
                tfp.TextFieldType = Microsoft.VisualBasic.FileIO.FieldType.Delimited;
                tfp.SetDelimiters(",");
                while (!tfp.EndOfData)
                {
                    /**
                     * 行番号。最初の行は1。
                     * フィールドを読み取る直前に呼び出すと行頭の行番号が返される。
                     * フィールドを読み取った直後に呼び出すと改行文字の後の行番号が返される。
                     **/
                    long lineNumber = tfp.LineNumber;

                    string[] row = tfp.ReadFields();
                    // The record starting on the file's first line is the header and is skipped,
                    // as is any record with no fields.
                    if (row == null || row.Length < 1 || lineNumber <= 1)
                    {
                        continue;
                    }

                    result.Add(row);
                }
            }
            return result;
        }
    }
}
