using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AboutWpf.Utilities
{
    /// <summary>
    /// Writes CSV files: comma-separated fields, quoted only where a field needs it. No WPF type
    /// here, so it loads under Mono too.
    /// </summary>
    public static class CsvExporter
    {
        /// <summary>
        /// Writes the header line (when given) and one line per row to path, replacing the file.
        /// </summary>
        public static void ExportCsv(string path, List<string> headers, List<List<string>> rows, string encoding)
        {
            using (var writer = new StreamWriter(path, false, Encoding.GetEncoding(encoding)))
            {
                if (headers != null)
                    writer.WriteLine(string.Join(",", headers.Select(AddDoubleQuoteIfNeed)));
                foreach (var row in rows)
                    writer.WriteLine(string.Join(",", row.Select(AddDoubleQuoteIfNeed)));
            }
        }

        /// <summary>
        /// Quotes a field that holds a comma, a double quote, a line break or a leading/trailing
        /// space or tab, doubling its quotes; a null field becomes empty.
        /// </summary>
        public static string AddDoubleQuoteIfNeed(string text)
        {
            if (text == null)
                return string.Empty;
            if (text.IndexOfAny(new[] { '"', ',', '\r', '\n' }) >= 0
                || text.StartsWith(" ") || text.StartsWith("\t") || text.EndsWith(" ") || text.EndsWith("\t"))
                return "\"" + text.Replace("\"", "\"\"") + "\"";
            return text;
        }
    }
}
