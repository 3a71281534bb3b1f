/*
 * Reads delimited text files into a FlatFileReadResult and writes such results back out as CSV.
 * FlatFileReaderConfig selects the format: CSV goes through TextFieldParser with a configurable
 * delimiter, while TSV splits each physical line on tabs and strips one double quote from each end
 * of every value. Each read makes two passes over the file: one that counts non-blank records for
 * RecordCount, then one that takes the first non-blank row as the headers and stores rows in
 * FlatFileData under 1-based "ColumnN" keys, honouring a start position and a row limit.
 * FlatFileWriter writes the headers and each row's dictionary values through CsvExporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows;
using AboutWpf;
using AboutPlugin;

using Microsoft.VisualBasic.FileIO;

namespace AboutWpfControl.Workers
{
    /// <summary>
    /// フラットファイル読み込み結果
    /// </summary>
    public class FlatFileReadResult
    {
        //========================================
        // プロパティ
        //========================================

        /// <summary>
        /// 読み込んだヘッダー項目
        /// </summary>
        public List<string> Headers
        {
            get;
            set;
        }

        /// <summary>
        /// 読み込んだデータリスト
        /// </summary>
        public List<FlatFileData> DataList
        {
            get;
            set;
        }

        /// <summary>
        /// 全件数
        /// </summary>
        public int? RecordCount
        {
            get;
            set;
        }

        /// <summary>
        /// 項目数が足りない行
        /// </summary>
        public List<int> ErrorRecords
        {
            // Stays null until the first short row is met; each entry is the number of rows
            // already added to DataList at that moment, not a file line number, so it equals the
            // row's own index in DataList when that row is added too.
            get;
            set;
        }

        /// <summary>
        /// 読み込みを開始した行
        /// </summary>
        public int StartRow
        {
            // Copied unchanged from the startRow argument; the reader compares it with a 1-based
            // counter, so 0 and 1 both mean the first row.
            get;
            set;
        }
    }

    /// <summary>
    /// Holds one row as a dictionary from "Column1", "Column2", … to the raw field text.
    /// </summary>
    public class FlatFileData
    {
        //========================================
        // メンバー
        //========================================

        /// <summary>
        /// データ格納ディクショナリ
        /// </summary>
        private Dictionary<string, string> m_dataDictionary = new Dictionary<string, string>();

        /// <summary>
        /// 列名フォーマット
        /// </summary>
        public const string COLUMN_NAME_FORMAT = "Column{0}";

        /// <summary>
        /// 列名フォーマット長
        /// </summary>
        public const int COLUMN_NAME_FORMAT_LENGTH = 6;

        //========================================
        // メソッド
        //========================================
        #region 公開メソッド

        /// <summary>
        /// <see cref="Dictionary"/>を取得する。
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetDictionary()
        {
            // Returns the live dictionary rather than a copy, so changes made through it change
            // the row itself; the writer reads its Values to build output lines.
            return m_dataDictionary;
        }

        /// <summary>
        /// 指定したキーの値が存在するか取得する。
        /// </summary>
        /// <param name="key">キー名称。</param>
        /// <returns>キーが存在する場合は真。</returns>
        public bool ContainsKey(string key)
        {
            return m_dataDictionary.ContainsKey(key);
        }

        /// <summary>
        /// 一行データを追加する。
        /// </summary>
        /// <param name="key">項目名</param>
        /// <param name="value">データ値</param>
        public void Add(string key, string value)
        {
            // 重複チェック
            if (m_dataDictionary.ContainsKey(key) == false)
            {
                // A key that is already present keeps its first value and the new one is dropped
                // without error; AddOrUpdate overwrites instead.
                m_dataDictionary.Add(key, value);
            }
        }

        /// <summary>
        /// 一行データを追加する。
        /// </summary>
        /// <param name="key">項目名</param>
        /// <param name="value">データ値</param>
        public void AddOrUpdate(string key, string value)
        {
            // 重複チェック
            if (m_dataDictionary.ContainsKey(key) == false)
            {
                m_dataDictionary.Add(key, value);
            }
            else
            {
                m_dataDictionary[key] = value;
            }
        }

        /// <summary>
        /// 一行データを取得する。
        /// </summary>
        public string this[string key]
        {
            get
            {
                // A missing key yields null rather than a KeyNotFoundException, which is what lets
                // documents build fields for short rows.
                if (m_dataDictionary == null)
                {
                    return null;
                }
                else if (m_dataDictionary.ContainsKey(key) == false)
                {
                    return null;
                }
                else
                {
                    return m_dataDictionary[key];
                }
            }
        }

        /// <summary>
        /// 内容数を取得する。
        /// </summary>
        public int Count
        {
            get
            {
                if (m_dataDictionary != null)
                {
                    return m_dataDictionary.Count;
                }
                else
                {
                    // -1 is returned only when the dictionary is null; an empty row gives 0.
                    return -1;
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// フラットファイルの読み込み仕様設定
    /// </summary>
    public class FlatFileReaderConfig
    {
        //========================================
        // プロパティ
        //========================================
        #region プロパティ

        /// <summary>
        /// 区切文字
        /// </summary>
        public string Delimiter
        {
            get;
            set;
        }

        /// <summary>
        /// エンコード
        /// </summary>
        public string FileEncode
        {
            get;
            set;
        }

        /// <summary>
        /// ファイルタイプ
        /// </summary>
        public FlatFileType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Excel専用：シート名
        /// </summary>
        public string SheetName
        {
            get;
            set;
        }
        /// <summary>
        /// Excel専用：シートID
        /// </summary>
        public int SheetID
        {
            get;
            set;
        }

        #endregion

        //========================================
        // コンストラクタ
        //========================================
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FlatFileReaderConfig()
        {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="delimiter">区切記号</param>
        /// <param name="encode">文字エンコード</param>
        public FlatFileReaderConfig(string delimiter, string encode)
        {
            this.Delimiter = delimiter;
            this.FileEncode = encode;
            // No constructor sets TSV, so a TSV config comes from the parameterless constructor,
            // or from changing Type, with Type assigned afterwards.
            this.Type = FlatFileType.CSV;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="sheetName">シート名</param>
        /// <param name="sheetID">シートID</param>
        public FlatFileReaderConfig(string sheetName, int sheetID)
        {
            // Sets only the sheet values and type; Delimiter and FileEncode stay null for this
            // config.
            this.SheetID = sheetID;
            this.SheetName = sheetName;
            this.Type = FlatFileType.EXCEL;
        }

        #endregion
    }

    /// <summary>
    /// フラットファイルライター
    /// </summary>
    public class FlatFileWriter
    {
        //========================================
        // メンバー定義
        //========================================
        #region メンバー

        /// <summary>
        /// 読込設定
        /// </summary>
        private FlatFileReaderConfig m_readerConfig;

        /// <summary>
        /// ファイルパス
        /// </summary>
        string m_filePath = string.Empty;

        #endregion

        //========================================
        // コンストラクタ
        //========================================
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">読込設定</param>
        /// <param name="filePath">ファイルパス</param>
        public FlatFileWriter(FlatFileReaderConfig data, string filePath)
        {
            m_readerConfig = data;
            m_filePath = filePath;
        }

        #endregion


        #region パブリック関数

        /// <summary>
        /// フラットファイルの書込
        /// </summary>
        public void WriteFile(FlatFileReadResult result)
        {
            // Only the configured Type picks the output path; any type other than CSV or EXCEL,
            // TSV included, reaches the default branch and throws.
            switch(m_readerConfig.Type)
            {
                case FlatFileType.CSV:

                    this.WriteCsvFile(result.Headers, result.DataList);

                    break;

                case FlatFileType.EXCEL:

                    break;

                default:

                    throw new Exception("未定義の設定です。");
            }
        }

        #endregion


        #region プライベート関数

        /// <summary>
        /// CSVファイルの出力
        /// </summary>
        /// <param name="headers">ヘッダー項目</param>
        /// <param name="dataList">出力データリスト</param>
        private void WriteCsvFile(List<string> headers, IEnumerable<FlatFileData> dataList)
        {
            // Each row becomes the list of its dictionary values in enumeration order; headers are
            // passed separately, so values line up with headers only by position, and a short row
            // yields a shorter line.
            var surveyData =  dataList.Select(data => new { data = data, lines = new List<string>() })
                                .Select(a => a.data.GetDictionary().Values.ToList()).ToList();
            // CSV書き込み
            AboutWpf.Utilities.CsvExporter.ExportCsv(this.m_filePath, headers, surveyData, "UTF-8");
        }

        #endregion
    }

    public class FlatFileReader
    {
        //========================================
        // メンバー定義
        //========================================
        #region メンバー

        /// <summary>
        /// 読込設定
        /// </summary>
        private FlatFileReaderConfig m_readerConfig;

        /// <summary>
        /// ファイルパス
        /// </summary>
        string m_filePath = string.Empty;

        #endregion

        //========================================
        // コンストラクタ
        //========================================
        #region コンストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="data">読込設定</param>
        /// <param name="filePath">ファイルパス</param>
        public FlatFileReader(FlatFileReaderConfig data, string filePath)
        {
            m_readerConfig = data;
            m_filePath = filePath;
        }

        #endregion


        //========================================
        // メソッド
        //========================================
        #region pulbic Functions.

        /// <summary>
        /// CSV読込設定の作成
        /// </summary>
        /// <param name="delimiter">区切文字</param>
        /// <param name="encode">エンコード</param>
        /// <returns>読込設定</returns>
        public static FlatFileReaderConfig CreateCSVReaderConfig(string delimiter, string encode)
        {
            return new FlatFileReaderConfig(delimiter, encode);
        }

        /// <summary>
        /// Excel読込設定の作成
        /// </summary>
        /// <param name="sheetName">シート名</param>
        /// <param name="sheetID">シート番号</param>
        /// <returns></returns>
        public static FlatFileReaderConfig CreateExcelReaderConfig(string sheetName, int sheetID)
        {
            return new FlatFileReaderConfig(sheetName, sheetID);
        }

        /// <summary>
        /// フラットファイルの読込
        /// </summary>
        /// <param name="rows">取り込む行数</param>
        /// <returns></returns>
        public FlatFileReadResult ReadFile(int rows)
        {
            // A start row of 0 reads from the first row, since the reader's row counters start at
            // 1.
            return this.ReadFile(rows, 0);
        }

        /// <summary>
        /// フラットファイルの読込
        /// </summary>
        /// <param name="rows">取り込む行数</param>
        /// <returns></returns>
        public FlatFileReadResult ReadFile(int rows, int startRow)
        {
            // EXCEL shares the default branch, so reading an Excel config throws the same error as
            // an unknown type.
            switch (m_readerConfig.Type)
            {
                case FlatFileType.CSV:

                    return this.ReadCSVFile(rows, startRow);

                case FlatFileType.TSV:

                    return this.ReadTSVFile(rows, startRow);

                case FlatFileType.EXCEL:
                default:

                    throw new Exception("未定義の設定です。");
            }
        }

        #endregion

        #region private Function

        /// <summary>
        /// ファイルのレコード数を取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private int GetFileRecordCount(string path)
        {
            // Counts records that have at least one non-empty field, using the same encoding and
            // delimiter fallback as ReadCSVFile, so the header row is included in the total.
            int lineNum = 0;

            // 文字コードを取得する
            Encoding enc = GetEncodingFromString(this.m_readerConfig.FileEncode);

            // CSVファイルを開く
            string delimiter = (string.IsNullOrEmpty(this.m_readerConfig.Delimiter)) ? "," : this.m_readerConfig.Delimiter;

            // 読み書きする対象のファイルストリームを開く。
            // FileShareは読み、書き共に許可します。
            using (var stLineTest = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (TextFieldParser parser = new TextFieldParser(stLineTest, enc))
            {
                // 区切文字
                parser.Delimiters = new string[] { delimiter };

                // 読み込んだファイルが最後の行かどうかを取得
                while (parser.EndOfData == false)
                {
                    //読込行のフィールドを順に取得する
                    string[] fields = parser.ReadFields();

                    // データが空白でないかどうかをチェック
                    if (fields.Length > 0)
                    {
                        // A line such as ",," parses into fields that are all empty and is not
                        // counted.
                        if (fields.Any(s => s.Length > 0))
                        {
                            lineNum++;
                        }
                    }
                }
            }

            return lineNum;
        }

        /// <summary>
        /// TSVファイルのレコード数を取得する
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private int GetFileRecordCountTsv(string path)
        {
            // Counts non-empty physical lines; unlike ReadTSVFile, a line holding only tabs is
            // counted here because this pass does not split the line.
            int lineNum = 0;

            // 文字コードを取得する
            Encoding enc = GetEncodingFromString(this.m_readerConfig.FileEncode);
            
            // 読み書きする対象のファイルストリームを開く。
            // FileShareは読み、書き共に許可します。
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs, enc))
            {
                int totalLineCount = 0;
                // 末尾に到達していないかどうかをチェック。
                while (sr.Peek() >= 0)
                {
                    totalLineCount++;

                    string strBuf = sr.ReadLine();

                    // データが空白でないかどうかをチェック
                    if (string.IsNullOrEmpty(strBuf) == false)
                    {
                        lineNum++;
                    }
                }
            }

            return lineNum;
        }

       

        private Encoding GetEncodingFromString(string encode)
        {
            // Null, empty or unrecognised encoding names all leave Encoding.Default; the exception
            // from GetEncoding for an unknown name is caught and ignored.
            Encoding encode_write = Encoding.Default;

            //文字エンコーディングの取得
            if (string.IsNullOrEmpty(encode) == false)
            {
                try
                {
                    //文字エンコーディングの取得
                    encode_write = Encoding.GetEncoding(this.m_readerConfig.FileEncode);
                }
                catch
                {
                }

                if (encode_write == null)
                {
                    //文字エンコーディングの取得
                    encode_write = Encoding.Default;
                }
            }

            return encode_write;
        }

        /// <summary>
        /// CSVファイルの読込
        /// </summary>
        /// <param name="rows"></param>
        /// <returns></returns>
        private FlatFileReadResult ReadCSVFile(int rows, int startRow)
        {
            var readResult = new FlatFileReadResult();

            var dataList = new List<FlatFileData>();

            List<string> headers = null;

            // ファイルが存在するか
            if (File.Exists(this.m_filePath) == false)
            {
                // The existence check comes before the counting pass, so a missing file gives this
                // message rather than a FileStream exception.
                throw new Exception("取り込むファイルが見つかりません。ファイル：" + this.m_filePath);
            }

            // 全件数の読込
            int total_records = this.GetFileRecordCount(this.m_filePath);
            // RecordCount is the file's full count of non-blank records from the first pass,
            // independent of rows and startRow.
            readResult.RecordCount = total_records;
            readResult.StartRow = startRow;

            // 文字コードを取得する
            Encoding enc = GetEncodingFromString(this.m_readerConfig.FileEncode);

            // CSVファイルを開く
            string delimiter = (string.IsNullOrEmpty(this.m_readerConfig.Delimiter)) ? "," : this.m_readerConfig.Delimiter;

            // 読み書きする対象のファイルストリームを開く。
            // FileShareは読み、書き共に許可します。
            using (var stLineTest = new FileStream(m_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (TextFieldParser parser = new TextFieldParser(stLineTest, enc))
            {
                // lineNum counts every record the parser returns, blank or not, and is what
                // startRow is compared against.
                int lineNum = 0;

                int resultNum = 0;
                bool IsHeaderRow = true;

                // 区切文字
                parser.Delimiters = new string[] { delimiter };

                // 読み込んだファイルが最後の行かどうかを取得
                while (parser.EndOfData == false)
                {
                    // 行番号
                    lineNum++;

                    //読込行のフィールドを順に取得する
                    string[] fields = parser.ReadFields();

                    // データが空白でないかどうかをチェック
                    if ((fields != null) && (fields.Length > 0))
                    {
                        var lineConv = fields.ToList();
                        if (lineConv.Any(s => s.Length > 0))
                        {
                            // The first non-blank record becomes the headers but is not skipped:
                            // it falls through and is itself added to DataList when startRow is at
                            // or before its record number. Example: startRow 0 on a file with a
                            // header and two data rows gives three DataList entries, the first
                            // holding the header names.
                            if (IsHeaderRow)
                            {
                                headers = lineConv.ToList();
                                IsHeaderRow = false;
                            }

                            // 項目の数が足りない場合は、警告にする
                            if (lineConv.Count < headers.Count)
                            {
                                // This check runs before the startRow test, so short rows before
                                // the start position are recorded too, using the current
                                // resultNum.
                                if (readResult.ErrorRecords == null)
                                {
                                    readResult.ErrorRecords = new List<int>();
                                }
                                readResult.ErrorRecords.Add(resultNum);
                            }
                            
                            // 開始行の場合
                            if (startRow <= lineNum)
                            {
                                // Dictionary作成
                                FlatFileData data = new FlatFileData();

                                // 行データ作成
                                for (int i = 0; i < lineConv.Count; i++)
                                {
                                    // Because Add keeps the first value per key, and column
                                    // indexes are unique within a row, every column of the record
                                    // is stored.
                                    data.Add(String.Format(FlatFileData.COLUMN_NAME_FORMAT, i + 1), lineConv[i]);
                                }

                                // リストに追加
                                dataList.Add(data);

                                // 件数加算
                                resultNum++;

                                // 取り込むデータ件数が満たされた場合
                                if ((rows > 0) && (resultNum >= rows))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // パーサ終了
                parser.Close();
            }

            // headers stays null when the file has no non-blank record, and DataList is then an
            // empty list.
            readResult.Headers = headers;
            readResult.DataList = dataList;

            return readResult;
        }


        /// <summary>
        /// ダブルコーテーションを除去
        /// </summary>
        /// <param name="baseStr"></param>
        /// <returns></returns>
        private string RemoveDoubleQuotationFromBothEnds(string baseStr)
        {
            // Null and empty both become an empty string, so the caller never receives null.
            if (string.IsNullOrEmpty(baseStr))
            {
                return string.Empty;
            }

            string retStr = baseStr;
            // At most one quote is removed from each end and inner doubled quotes are left as they
            // are. Example: "\"abc\"" becomes abc, and "\"a\"\"b\"" becomes a""b.
            retStr = (retStr.StartsWith("\"")) ? retStr.Substring(1) : retStr;
            // A lone "\"" becomes empty after the first strip, so EndsWith is false and nothing
            // more is removed.
            retStr = (retStr.EndsWith("\"")) ? retStr.Substring(0, retStr.Length - 1) : retStr;

            return retStr;
        }

        /// <summary>
        /// TSVファイルの読込
        /// </summary>
        /// <param name="rows"></param>
        /// <returns></returns>
        private FlatFileReadResult ReadTSVFile(int rows, int startRow)
        {
            var readResult = new FlatFileReadResult();

            var dataList = new List<FlatFileData>();

            List<string> headers = null;

            // ファイルが存在するか
            if (File.Exists(this.m_filePath) == false)
            {
                throw new Exception("取り込むファイルが見つかりません。ファイル：" + this.m_filePath);
            }

            // 全件数の読込
            int total_records = this.GetFileRecordCountTsv(this.m_filePath);
            readResult.RecordCount = total_records;
            readResult.StartRow = startRow;

            // 文字コードを取得する
            Encoding enc = GetEncodingFromString(this.m_readerConfig.FileEncode);
            
            // 読み書きする対象のファイルストリームを開く。
            // FileShareは読み、書き共に許可します。
            using (FileStream fs = new FileStream(m_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader sr = new StreamReader(fs, enc))
            {
                // totalLineCount counts every physical line, blank ones included, so in TSV files
                // startRow refers to physical line numbers, not to non-blank records as in CSV.
                int totalLineCount = 0;

                int resultNum = 0;
                bool IsHeaderRow = true;

                // 末尾に到達していないかどうかをチェック。
                while (sr.Peek() >= 0)
                {
                    totalLineCount++;

                    string strBuf = sr.ReadLine();

                    // データが空白でないかどうかをチェック
                    if (string.IsNullOrEmpty(strBuf) == false)
                    {
                        // Splitting is a plain tab split with no quote handling, so a quoted value
                        // that contains a tab is split into separate columns.
                        string[] lineItems = strBuf.Split('\t');

                        // データが空白でないかどうかをチェック
                        if (lineItems.Length > 0)
                        {
                            var lineConv = lineItems.ToList();
                            // A line made only of tabs splits into empty strings and is skipped
                            // here, though the counting pass included it.
                            if (lineConv.Any(s => s.Length > 0))
                            {
                                if (IsHeaderRow)
                                {
                                    // Header names have their surrounding quotes stripped, the
                                    // same as data values, so document field names match unquoted
                                    // text.
                                    headers = lineConv.Select(RemoveDoubleQuotationFromBothEnds).ToList();
                                    IsHeaderRow = false;
                                }

                                // 項目の数が足りない場合は、警告にする
                                if (lineConv.Count < headers.Count)
                                {
                                    if (readResult.ErrorRecords == null)
                                    {
                                        readResult.ErrorRecords = new List<int>();
                                    }
                                    readResult.ErrorRecords.Add(resultNum);
                                }

                                if (startRow <= totalLineCount)
                                {
                                    // Dictionary作成
                                    FlatFileData data = new FlatFileData();

                                    // 行データ作成
                                    for (int i = 0; i < lineConv.Count; i++)
                                    {
                                        data.Add(String.Format(FlatFileData.COLUMN_NAME_FORMAT, i + 1), RemoveDoubleQuotationFromBothEnds(lineConv[i]));
                                    }

                                    // リストに追加
                                    dataList.Add(data);

                                    // 件数加算
                                    resultNum++;

                                    // 取り込むデータ件数が満たされた場合
                                    if ((rows > 0) && (resultNum >= rows))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // リーダー終了
                sr.Close();
            }

            // As with CSV, the header row is part of DataList unless startRow is past its line.
            readResult.Headers = headers;
            readResult.DataList = dataList;

            return readResult;
        }

        #endregion
    }
}
