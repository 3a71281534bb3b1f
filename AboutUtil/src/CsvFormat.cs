using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualBasic.FileIO;

namespace AboutUtil
{
    /// <summary>
    /// A pool of CSV rows under named columns (the header row of a CSV text), written back as one CSV text.
    /// With unique-key columns, a row added with the same key values as a pooled row or as a row of the
    /// source text is merged into it (the added values win, the other columns are kept).
    /// </summary>
    public class CsvFormat
    {
        private readonly string m_delimiter = ",";
        private readonly List<string> m_columns = new List<string>();
        private readonly List<string> m_uniqueKeys = new List<string>();
        private readonly List<Dictionary<string, string>> m_rows = new List<Dictionary<string, string>>();
        // rows of the source text that are not pooled: only looked up by unique key
        private readonly Dictionary<string, Dictionary<string, string>> m_baseRows = new Dictionary<string, Dictionary<string, string>>();

        public CsvFormat()
        {
        }

        /// <summary>The row at index header names the columns; the rows after it are pooled.</summary>
        public CsvFormat(string csv, int header, string delimiter)
            : this(csv, header, delimiter, true, null)
        {
        }

        /// <summary>
        /// The row at index header names the columns; the rows after it are pooled when poolRows is true,
        /// else kept only to be merged with added rows of the same unique-key values.
        /// </summary>
        public CsvFormat(string csv, int header, string delimiter, bool poolRows, List<string> uniqueKeys)
        {
            m_delimiter = delimiter;
            if (uniqueKeys != null)
            {
                m_uniqueKeys.AddRange(uniqueKeys);
            }
            if (string.IsNullOrEmpty(csv))
            {
                return;
            }
            using (var parser = new TextFieldParser(new StringReader(csv)))
            {
                parser.Delimiters = new string[] { delimiter };
                parser.TextFieldType = FieldType.Delimited;
                for (int line = 0; !parser.EndOfData; line++)
                {
                    string[] fields = parser.ReadFields();
                    if (line < header)
                    {
                        continue;
                    }
                    if (line == header)
                    {
                        m_columns.AddRange(fields);
                        continue;
                    }
                    var row = new Dictionary<string, string>();
                    for (int i = 0; i < fields.Length && i < m_columns.Count; i++)
                    {
                        row[m_columns[i]] = fields[i];
                    }
                    if (poolRows)
                    {
                        m_rows.Add(row);
                    }
                    else if (m_uniqueKeys.Count > 0)
                    {
                        m_baseRows[Key(row)] = row;
                    }
                }
            }
        }

        /// <summary>Pooled rows.</summary>
        public int Count
        {
            get { return m_rows.Count; }
        }

        /// <summary>Adds a row by column name (a name that is no column yet becomes the last column).</summary>
        public void Add(Dictionary<string, object> values)
        {
            var row = new Dictionary<string, string>();
            foreach (var pair in values)
            {
                if (!m_columns.Contains(pair.Key))
                {
                    m_columns.Add(pair.Key);
                }
                row[pair.Key] = pair.Value == null ? "" : pair.Value.ToString();
            }
            if (m_uniqueKeys.Count > 0)
            {
                string key = Key(row);
                Dictionary<string, string> found = m_rows.Find(r => Key(r) == key);
                if (found == null && m_baseRows.TryGetValue(key, out found))
                {
                    m_baseRows.Remove(key);
                    m_rows.Add(found);
                }
                if (found != null)
                {
                    foreach (var pair in row)
                    {
                        found[pair.Key] = pair.Value;
                    }
                    return;
                }
            }
            m_rows.Add(row);
        }

        /// <summary>The header row and the pooled rows, every value quoted, lines ended by CRLF.</summary>
        public string CSV
        {
            get
            {
                var sb = new StringBuilder();
                sb.Append(Line(m_columns));
                foreach (var row in m_rows)
                {
                    sb.Append(Line(m_columns.Select(c => row.ContainsKey(c) ? row[c] : "")));
                }
                return sb.ToString();
            }
        }

        /// <summary>Empties the pool (the columns stay).</summary>
        public void Clear()
        {
            m_rows.Clear();
        }

        private string Key(Dictionary<string, string> row)
        {
            return string.Join("\u0001", m_uniqueKeys.Select(k => row.ContainsKey(k) ? row[k] : ""));
        }

        private string Line(IEnumerable<string> values)
        {
            return string.Join(m_delimiter, values.Select(v => "\"" + v.Replace("\"", "\"\"") + "\"")) + "\r\n";
        }
    }
}
