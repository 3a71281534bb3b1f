/*
 * Builds a lookup from key values to stored rows. BuildTable reads every document of a response,
 * hands the values of FieldNames to the subclass as one row, and records each key field's value
 * against that row number. Find reverses this by turning a key value into a row number and asking
 * the subclass for that row.
 */
using System.Collections.Generic;
using AboutPlugin;
using AboutQuery.Lucene;

namespace AboutJoint
{
    /// <summary>
    /// 結合用の補助テーブル。検索結果の全行から FieldNames の列を取り出し、主キーの値で引けるようにする。
    /// 同じキー値の行が複数あるときは最初の行を使う。行の置き場所は派生クラス（メモリ上かファイル上）が決める。
    /// </summary>
    public abstract class Table
    {
        /// <summary>
        /// Must be set before BuildTable, because it fixes the column order of every row.
        /// </summary>
        public string[] FieldNames;

        /// <summary>
        /// Maps a key field name to an inner map from key value to row number, with one inner map
        /// per PrimaryKey given to BuildTable.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> m_keys = new Dictionary<string, Dictionary<string, int>>();

        public void BuildTable(IAboutResponse response, PrimaryKey[] keys)
        {
            foreach (PrimaryKey key in keys)
            {
                // A new map is made for each key, so a second BuildTable drops the earlier entries
                // for those keys while the earlier rows stay stored.
                m_keys[key.FieldName] = new Dictionary<string, int>();
            }
            foreach (IAboutDocument doc in LuceneSource.ReadAll(response))
            {
                string[] values = new string[FieldNames.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = doc.Get(FieldNames[i]);
                }
                int row = AddRow(values);
                foreach (PrimaryKey key in keys)
                {
                    string value = doc.Get(key.FieldName);
                    // The first row wins. If rows A and B both have id 1, Find(id, "1") returns A.
                    // A document without the key field is still stored, but that key cannot reach
                    // it.
                    if (value != null && !m_keys[key.FieldName].ContainsKey(value))
                    {
                        m_keys[key.FieldName].Add(value, row);
                    }
                }
            }
        }

        /// <summary>
        /// 主キーの値 value の行（FieldNames の順の値）。無ければ null。
        /// </summary>
        public string[] Find(PrimaryKey key, string value)
        {
            Dictionary<string, int> rows;
            int row;
            // A null value, a key that was never built or an unknown value all give null instead
            // of an exception.
            if (value == null || !m_keys.TryGetValue(key.FieldName, out rows) || !rows.TryGetValue(value, out row))
            {
                return null;
            }
            return ReadRow(row);
        }

        protected abstract int AddRow(string[] values);

        protected abstract string[] ReadRow(int row);
    }
}
