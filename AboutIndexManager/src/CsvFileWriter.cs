/*
 * Writes one CSV line per document, with columns in the order of the index manager's configured
 * field list. Binary-file fields are saved into a separate folder, and their name or path goes
 * into the cell. The constructor resolves both output locations, creates the missing folders,
 * fails when no fields are configured, and opens the file. AddDocument writes the header once,
 * before the first row. Close flushes and releases the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AboutPlugin;
using AboutWpf.Utilities;
using AboutUtil;

namespace AboutIndexManager
{
    /// <summary>CSVファイル形式のインデックスを書き込む機能を表現します。</summary>
    public class CsvFileWriter : SimpleWriter
    {
        private const string DEFAULT_FOLDER_NAME = "CsvFileIndexManagerOutput";
        private const string DEFAULT_CSV_FILE_NAME = "result";
        private const string DEFAULT_CSV_FILE_EXTENSION = ".csv";

        private const string DEFAULT_DELIMITER = ",";
        private const string DEFAULT_ENCODE = "utf-8";


        protected CsvOutputSetting m_setting;
        protected string m_csvOutputPath;
        protected string m_binaryOutputPath;
        protected string m_encode;
        protected string m_delimiter;

        private StreamWriter m_writer;
        /// <summary>
        /// Column definitions: Source is matched against document field names, and Name becomes the
        /// header text.
        /// </summary>
        private List<DocumentField> m_documentFields;
        /// <summary>
        /// Cleared after the header is written, so the header appears at most once per writer.
        /// </summary>
        private bool m_addHeader;

        /// <summary>
        /// A null setting means all defaults: the CSV goes to
        /// home/CsvFileIndexManagerOutput/result.csv, and binaries go to
        /// home/CsvFileIndexManagerOutput itself, because the empty file name and extension add
        /// nothing to the path.
        /// </summary>
        public CsvFileWriter(SimpleIndexManager indexManager, CsvOutputSetting setting, bool create) : base(indexManager, create)
        {
            m_setting = setting;
            if (m_setting == null)
            {
                m_setting = new CsvOutputSetting();
            }

            var basePath = indexManager.ConfigManager.HomePath;
            m_csvOutputPath = GetOutputFullPath(basePath, m_setting.CsvFileOutputRule, DEFAULT_FOLDER_NAME, DEFAULT_CSV_FILE_NAME, DEFAULT_CSV_FILE_EXTENSION);

            var csvOutputDir = Path.GetDirectoryName(m_csvOutputPath);
            if (!Directory.Exists(csvOutputDir))
            {
                Directory.CreateDirectory(csvOutputDir);
            }

            m_binaryOutputPath = GetOutputFullPath(basePath, m_setting.BinaryFileOutputRule, DEFAULT_FOLDER_NAME);
            if (!Directory.Exists(m_binaryOutputPath))
            {
                Directory.CreateDirectory(m_binaryOutputPath);
            }


            m_encode = string.IsNullOrEmpty(m_setting.Encode) ? DEFAULT_ENCODE : m_setting.Encode;
            m_delimiter = GetDelimiter(m_setting.Delimiter);
            m_documentFields = GetDocumentFields();

            // Thrown before the StreamWriter is opened, so no file is left open, although the
            // output folders already exist by then.
            if (m_documentFields == null)
                throw new Exception("フィールドの設定が不足しています。");

            // When appending, the header goes only into a file that holds no line yet (at most
            // the encoding's byte order mark, which an earlier run without documents leaves).
            m_addHeader = m_setting.AddHeader && (create || !File.Exists(m_csvOutputPath) || new FileInfo(m_csvOutputPath).Length <= Encoding.GetEncoding(m_encode).GetPreamble().Length);

            // CSV出力先ファイルを開く
            m_writer = new StreamWriter(m_csvOutputPath, !create, Encoding.GetEncoding(m_encode));

        }

        /// <summary>
        /// The settings file cannot hold a real tab easily, so the two-character texts \t and \s
        /// are mapped to tab and space.
        /// </summary>
        private string GetDelimiter(string text)
        {
            if (string.IsNullOrEmpty(text)) return DEFAULT_DELIMITER;
            if (text == @"\t") return "\t";
            if (text == @"\s") return " ";
            return text;
        }

        /// <summary>
        /// Builds root, folder, file name and extension in that order. For example, rule
        /// Path="out", naming results "" and "data", and Extension="" give
        /// basePath/out/defaultFolderName/data + defaultExtension. A rooted Path is used unchanged.
        /// </summary>
        public static string GetOutputFullPath(string basePath, FileOutputRule rule, string defaultFolderName = "", string defaultFileName = "", string defaultExtension = "")
        {
            if(rule == null)
            {
                return Path.Combine(basePath, defaultFolderName, defaultFileName) + defaultExtension;
            }


            string p = rule.Path;
            if (string.IsNullOrEmpty(p))
            {
                p = basePath;
            }
            else
            {
                if (Path.IsPathRooted(p) == false)
                {
                    p = Path.Combine(basePath, p);
                }
            }

            // GetName returns empty when naming fails, so the default name is used instead.
            string fn = GetName(rule.FolderNaming);
            if (string.IsNullOrEmpty(fn))
                fn = defaultFolderName;
            p = Path.Combine(p, fn);

            string ff = GetName(rule.FileNaming);
            if (string.IsNullOrEmpty(ff))
                ff = defaultFileName;
            p = Path.Combine(p, ff);

            string ext = rule.Extension;
            if (string.IsNullOrEmpty(ext))
                ext = defaultExtension;
            return p + ext;
        }

        /// <summary>
        /// A null option makes the call throw. The exception is caught and logged, and the result
        /// is empty, so a rule without FolderNaming or FileNaming falls back to the defaults.
        /// </summary>
        public static string GetName(FormatOptionEx fo)
        {
            try
            {
                return AboutPlugin.StringFormatter.Format(fo.Type, fo.SubType, fo.Text, fo.Formats, fo.Default);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("名前付けに失敗しました。", ex, string.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            }

            return string.Empty;
        }

        /// <summary>
        /// インデックスのクローズ処理を実行します。書き込んだ情報はフラッシュ処理が行われ、ファイルが閉じます。
        /// </summary>
        public override void Close()
        {
            // Safe to call when no writer was opened.
            if (m_writer == null) return;

            m_writer.Close();
            m_writer.Dispose();
        }

        /// <summary>
        /// インデックス情報を新たに加えて追加します。
        /// </summary>
        /// <param name="doc">インデックスに追加する情報を持つ Document を指定します。</param>
        public override void AddDocument(IAboutDocument doc)
        {
            // A document with no fields produces no line and does not trigger the header.
            if (doc == null || doc.Fields == null || doc.Fields.Count == 0) return;

            // ヘッダを出力する必要があるか？
            if (m_addHeader)
            {
                m_writer.WriteLine(GetHeader());
                m_addHeader = false;
            }

            StringBuilder sb = new StringBuilder();
            int i = 0;
            int l = m_documentFields.Count;
            while (i < l)
            {
                DocumentField df = m_documentFields[i];
                // The first field whose Name equals Source fills the cell. A missing or DONT_STORE
                // field gives an empty cell, so the column count stays fixed.
                IAboutField field = doc.Fields.Find(t => t.Name == df.Source);
                if( field == null || field.Store == DocumentField.FieldStore.DONT_STORE)
                {

                    sb.Append(AddDoubleQuoteIfNeed("", m_setting.AddQuotes));
                    // The delimiter goes only between columns, so three columns get two
                    // delimiters.
                    if (++i < l) sb.Append(m_delimiter);
                    continue;
                }


                if (field is IAboutBinaryFile) {
                    IAboutBinaryFile bf = field as IAboutBinaryFile;
                    // The file is saved before its cell is written. If the path check throws, no
                    // part of the row is written.
                    var savePath = GetBinaryFileSavePath(bf.FileName);
                    bf.Save(savePath);

                    if (m_setting.BinaryFileWriteOnlyName)
                        sb.Append(AddDoubleQuoteIfNeed(bf.FileName, m_setting.AddQuotes));
                    else
                        sb.Append(AddDoubleQuoteIfNeed(savePath, m_setting.AddQuotes));

                } else
                sb.Append(AddDoubleQuoteIfNeed(field.Value, m_setting.AddQuotes));
                if (++i < l) sb.Append(m_delimiter);
            }

            m_writer.WriteLine(sb.ToString());
        }

        /// <summary>
        /// Compares full paths, with a trailing separator added to the folder, so a sibling folder
        /// such as "outX" cannot pass as "out". A file name like "../x.bin" resolves outside the
        /// folder and throws IOException, while "a/b.bin" is accepted. The combined path, not the
        /// full path, is returned.
        /// </summary>
        private string GetBinaryFileSavePath(string fileName)
        {
            var savePath = Path.Combine(m_binaryOutputPath, fileName);

            var baseDir = Path.GetFullPath(m_binaryOutputPath);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseDir += Path.DirectorySeparatorChar;

            var fullPath = Path.GetFullPath(savePath);
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                throw new IOException("ファイルの保存先が出力フォルダの外を指しています。");

            return savePath;
        }

        /// <summary>
        /// Joins the column Names with the same delimiter and quoting that the rows use.
        /// </summary>
        private string GetHeader()
        {
            var sb = new StringBuilder();
            var i = 0;
            var l = m_documentFields.Count;
            while (i < l)
            {
                DocumentField df = m_documentFields[i];
                sb.Append(AddDoubleQuoteIfNeed(df.Name, m_setting.AddQuotes));
                if (++i < l) sb.Append(m_delimiter);
            }

            return sb.ToString();
        }

        private List<DocumentField> GetDocumentFields()
        {
            // Returns null when any link in the chain is missing or the list is empty, which the
            // constructor turns into an exception.
            if (m_indexManager == null || m_indexManager.IndexManagerSettings == null || m_indexManager.IndexManagerSettings.FieldSettings == null ||
                m_indexManager.IndexManagerSettings.FieldSettings.Fields == null || m_indexManager.IndexManagerSettings.FieldSettings.Fields.Count == 0)
                return null;

            return m_indexManager.IndexManagerSettings.FieldSettings.Fields;
        }

        private List<string> GetFieldNames()
        {
            if (m_indexManager == null || m_indexManager.IndexManagerSettings == null || m_indexManager.IndexManagerSettings.FieldSettings == null ||
                m_indexManager.IndexManagerSettings.FieldSettings.Fields == null || m_indexManager.IndexManagerSettings.FieldSettings.Fields.Count == 0)
                return null;

            var fields = m_indexManager.IndexManagerSettings.FieldSettings.Fields;
            var names = new List<string>();
            foreach (var field in fields)
            {
                names.Add(field.Name);
            }

            return names;
        }

        /// <summary>
        /// With addQuotes set, every value is quoted and its inner quotes are doubled, so a"b
        /// becomes "a""b". Otherwise the decision is left to CsvExporter.
        /// </summary>
        private static string AddDoubleQuoteIfNeed(string text, bool addQuotes)
        {
            if (addQuotes)
            {
                text = "\"" + text.Replace("\"", "\"\"") + "\"";
                return text;
            }else
            {
                return CsvExporter.AddDoubleQuoteIfNeed(text);
            }
        }
    }
}
