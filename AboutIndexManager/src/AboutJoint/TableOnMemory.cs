/*
 * Keeps rows in a list, where each row's number is its list index; the arrays are stored as given,
 * not copied.
 */
using System.Collections.Generic;

namespace AboutJoint
{
    /// <summary>
    /// 行をメモリ上に持つテーブル
    /// </summary>
    public class TableOnMemory : Table
    {
        private List<string[]> m_rows = new List<string[]>();

        protected override int AddRow(string[] values)
        {
            m_rows.Add(values);
            return m_rows.Count - 1;
        }

        protected override string[] ReadRow(int row)
        {
            return m_rows[row];
        }
    }
}
