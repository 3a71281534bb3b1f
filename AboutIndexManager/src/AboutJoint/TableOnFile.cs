/*
 * Stores rows as lines in a temporary file and keeps only each line's start offset in memory.
 * AddRow escapes the values, joins them with tabs and appends the line. ReadRow seeks to the
 * stored offset, reads up to the newline and reverses the escaping. The file is opened with
 * DeleteOnClose, so it goes away when the stream closes.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AboutJoint
{
    /// <summary>
    /// 行を一時ファイルに置くテーブル（大きなマスタ用）。メモリには行の位置だけを持つ。
    /// 一行はタブ区切りで、値の \ タブ 改行は \\ \t \n、null は \0 と書く。ファイルは閉じると消える。
    /// </summary>
    public class TableOnFile : Table
    {
        /// <summary>
        /// FileShare.None keeps other handles from opening the file while this table uses it.
        /// </summary>
        private FileStream m_file = new FileStream(Path.GetTempFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileOptions.DeleteOnClose);
        private List<long> m_offsets = new List<long>();

        protected override int AddRow(string[] values)
        {
            string[] cells = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // The backslash is replaced first, so the backslashes added for tab and newline
                // are not doubled again. For example, a tab between a and b is written as a,
                // backslash, t, b.
                cells[i] = values[i] == null ? "\\0" : values[i].Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n");
            }
            byte[] line = Encoding.UTF8.GetBytes(string.Join("\t", cells) + "\n");
            // Seek to the end on every write, because ReadRow may have left the position in the
            // middle of the file.
            m_file.Seek(0, SeekOrigin.End);
            m_offsets.Add(m_file.Position);
            m_file.Write(line, 0, line.Length);
            // The row number is the index of the row's offset in m_offsets.
            return m_offsets.Count - 1;
        }

        protected override string[] ReadRow(int row)
        {
            m_file.Seek(m_offsets[row], SeekOrigin.Begin);
            MemoryStream line = new MemoryStream();
            int b;
            // Escaped values never hold a raw newline, so the first newline always ends the row.
            while ((b = m_file.ReadByte()) >= 0 && b != '\n')
            {
                line.WriteByte((byte)b);
            }
            // For the same reason, splitting on tab gives exactly one cell per stored value.
            string[] cells = Encoding.UTF8.GetString(line.ToArray()).Split('\t');
            for (int i = 0; i < cells.Length; i++)
            {
                // A real value of backslash then 0 was written with a doubled backslash, so it
                // does not match the null marker and comes back unchanged.
                cells[i] = cells[i] == "\\0" ? null : Unescape(cells[i]);
            }
            return cells;
        }

        private static string Unescape(string cell)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < cell.Length; i++)
            {
                if (cell[i] == '\\' && i + 1 < cell.Length)
                {
                    i++;
                    // Any escaped character other than t or n comes back as itself, which restores
                    // a doubled backslash to a single one. A lone trailing backslash is kept.
                    sb.Append(cell[i] == 't' ? '\t' : cell[i] == 'n' ? '\n' : cell[i]);
                }
                else
                {
                    sb.Append(cell[i]);
                }
            }
            return sb.ToString();
        }
    }
}
