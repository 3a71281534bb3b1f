/*
 * Runs a join query across named searchers. The leading $name{ query } picks the starting rows,
 * and each following JOIN clause picks rows from another registered searcher and pairs them with
 * the rows so far when field values are equal. Searchers must be registered with AddDataSource
 * before Query names them. Each join stage hashes the joined source's documents by their ON field,
 * then walks the current rows, so a row is repeated when several documents share its key. Results
 * are JoinedDocument rows that keep one document per source in join order and answer qualified
 * "source.field" names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using AboutPlugin;
using AboutQuery.Lucene;

namespace AboutQuery
{
    /// <summary>
    /// 名前を付けたデータ源（IAboutSearcher）をまたいで MQL を実行する。
    /// MQL: <c>$log{ q } INNER JOIN m ON log.f = m.g WHERE { q } LEFT OUTER JOIN n ON ... </c>
    /// 先頭の <c>$名前{ q }</c> がログ側の行、続く JOIN ごとに結合先のデータ源の行（WHERE が無ければ全行）を
    /// ON のフィールド値の一致で組み合わせる。INNER JOIN は相手のある行だけ、LEFT OUTER JOIN（LEFT JOIN）は
    /// 相手の無い行も残す。結果の行は "データ源名.フィールド名" で各データ源の値を答える。
    /// </summary>
    public class ComplexSearcher
    {
        /// <summary>
        /// \G anchors each pattern at the position passed to Match, so clauses must follow one
        /// another with only whitespace between them; a clause further along the text is not found.
        /// </summary>
        private static readonly Regex s_from = new Regex(@"\G\s*\$([^\s{]+)\s*\{");
        /// <summary>
        /// Source names can't contain whitespace, '.' or '=', while a field name runs to the next
        /// whitespace or '=' and so may contain dots. Group 1 is the join kind; groups 3-4 and 5-6
        /// are the two sides of ON.
        /// </summary>
        private static readonly Regex s_join = new Regex(@"\G\s*(INNER\s+JOIN|LEFT\s+(?:OUTER\s+)?JOIN)\s+([^\s.=]+)\s+ON\s+([^\s.=]+)\.([^\s=]+)\s*=\s*([^\s.=]+)\.([^\s=]+)", RegexOptions.IgnoreCase);
        private static readonly Regex s_where = new Regex(@"\G\s*WHERE\s*\{", RegexOptions.IgnoreCase);

        private Dictionary<string, IAboutSearcher> m_dataSources = new Dictionary<string, IAboutSearcher>();

        public void AddDataSource(string name, IAboutSearcher searcher)
        {
            // Registering a name a second time replaces the earlier searcher.
            m_dataSources[name] = searcher;
        }

        /// <summary>
        /// MQL を実行する。sortText を指定すると結合後の行をそのフィールド（"データ源名.フィールド名" も可）の値で並べる。
        /// 未登録のデータ源名は ArgumentException、書式の誤りは FormatException。
        /// </summary>
        public IAboutResponse Query(string mql, string sortText, bool reverse)
        {
            int pos = 0;
            Match m = s_from.Match(mql, pos);
            if (!m.Success)
            {
                throw new FormatException("MQLの先頭に $データ源名{ クエリ } がありません。 : " + mql);
            }
            string logName = m.Groups[1].Value;
            pos = m.Index + m.Length;
            string logQuery = ReadBlock(mql, ref pos);
            List<string> bound = new List<string> { logName };
            List<JoinedDocument> rows = new List<JoinedDocument>();
            foreach (IAboutDocument doc in LuceneSource.Select(GetDataSource(logName), logQuery))
            {
                JoinedDocument row = new JoinedDocument();
                row.Add(logName, doc);
                rows.Add(row);
            }

            // Any non-blank remainder must be another join clause; trailing text that isn't one
            // raises FormatException.
            while (mql.Substring(pos).Trim().Length > 0)
            {
                m = s_join.Match(mql, pos);
                if (!m.Success)
                {
                    throw new FormatException("JOIN句を解釈できません。 : " + mql.Substring(pos));
                }
                pos = m.Index + m.Length;
                bool inner = m.Groups[1].Value.StartsWith("INNER", StringComparison.OrdinalIgnoreCase);
                string name = m.Groups[2].Value;
                // ON の片側が結合先、もう片側が既に並んでいるデータ源
                string ownSource = m.Groups[5].Value, ownField = m.Groups[6].Value, otherSource = m.Groups[3].Value, otherField = m.Groups[4].Value;
                // ON sides may be written in either order. For "JOIN m ON log.f = m.g" the right
                // side is m, so own is m.g and other is log.f; for "ON m.g = log.f" this test
                // fails and the sides swap.
                if (ownSource != name)
                {
                    ownSource = m.Groups[3].Value; ownField = m.Groups[4].Value; otherSource = m.Groups[5].Value; otherField = m.Groups[6].Value;
                }
                if (ownSource != name)
                {
                    throw new FormatException("ON句に結合先 " + name + " がありません。 : " + m.Value);
                }
                // Without WHERE the joined source is queried for every document.
                string query = "*:*";
                Match w = s_where.Match(mql, pos);
                if (w.Success)
                {
                    pos = w.Index + w.Length;
                    query = ReadBlock(mql, ref pos);
                }
                // The other side must be a source already in the rows, so a JOIN can only refer to
                // the leading source or an earlier join.
                if (!bound.Contains(otherSource))
                {
                    throw new ArgumentException("ON句のデータ源 " + otherSource + " は結合されていません。");
                }
                bound.Add(name);

                // Documents lacking the own field are left out and can never match; documents
                // sharing a key are kept in one list, so a row can pair with several.
                Dictionary<string, List<IAboutDocument>> index = new Dictionary<string, List<IAboutDocument>>();
                foreach (IAboutDocument doc in LuceneSource.Select(GetDataSource(name), query))
                {
                    string key = doc.Get(ownField);
                    if (key != null)
                    {
                        if (!index.ContainsKey(key))
                        {
                            index.Add(key, new List<IAboutDocument>());
                        }
                        index[key].Add(doc);
                    }
                }

                List<JoinedDocument> joined = new List<JoinedDocument>();
                foreach (JoinedDocument row in rows)
                {
                    string key = row.Get(otherSource + "." + otherField);
                    List<IAboutDocument> matches;
                    // Keys are compared as exact strings. INNER JOIN drops a row with no key or no
                    // match; LEFT JOIN keeps it with a null part. Example: log rows f = 1 and f =
                    // 2, and m documents g = 1 and g = 1, give two rows for f = 1, while f = 2
                    // survives only under LEFT JOIN.
                    if (key != null && index.TryGetValue(key, out matches))
                    {
                        foreach (IAboutDocument doc in matches)
                        {
                            joined.Add(row.With(name, doc));
                        }
                    }
                    else if (!inner)
                    {
                        joined.Add(row.With(name, null));
                    }
                }
                rows = joined;
            }

            if (!string.IsNullOrEmpty(sortText))
            {
                // Ordinal order. Rows lacking the field sort first ascending and last when
                // reversed, and equal values keep join order.
                rows = (reverse ? rows.OrderByDescending(r => r.Get(sortText), StringComparer.Ordinal) : rows.OrderBy(r => r.Get(sortText), StringComparer.Ordinal)).ToList();
            }
            return new CommonInternalResponse(rows.Cast<IAboutDocument>().ToList());
        }

        private IAboutSearcher GetDataSource(string name)
        {
            IAboutSearcher searcher;
            if (!m_dataSources.TryGetValue(name, out searcher))
            {
                throw new ArgumentException("データ源 " + name + " は登録されていません。");
            }
            return searcher;
        }

        /// <summary>
        /// pos（開き括弧の直後）から対応する閉じ括弧までのクエリを返し、pos を閉じ括弧の後ろに進める。
        /// 引用符の中の括弧は数えない。
        /// </summary>
        private static string ReadBlock(string mql, ref int pos)
        {
            // Depth starts at 1 because the opening brace is already consumed. Nested braces raise
            // it, so a range such as a:{x TO y} inside a block isn't cut at its own closing brace.
            int depth = 1;
            bool quoted = false;
            for (int i = pos; i < mql.Length; i++)
            {
                char c = mql[i];
                // A quote after a backslash doesn't toggle. i - 1 stays in range because pos
                // always follows an opening brace.
                if (c == '"' && mql[i - 1] != '\\')
                {
                    quoted = !quoted;
                }
                else if (!quoted && c == '{')
                {
                    depth++;
                }
                else if (!quoted && c == '}' && --depth == 0)
                {
                    string query = mql.Substring(pos, i - pos).Trim();
                    pos = i + 1;
                    return query;
                }
            }
            throw new FormatException("MQLの { } が閉じていません。 : " + mql);
        }

        /// <summary>
        /// 結合後の一行。データ源名ごとの行（外部結合で相手が無ければ null）を持ち、"データ源名.フィールド名" で答える。
        /// データ源名の無い名前は、結合の順に最初に値を持つデータ源から答える。
        /// </summary>
        private class JoinedDocument : IAboutDocument
        {
            /// <summary>
            /// Parts are kept in join order; the first is the leading source's document.
            /// </summary>
            private List<KeyValuePair<string, IAboutDocument>> m_parts = new List<KeyValuePair<string, IAboutDocument>>();

            public void Add(string source, IAboutDocument doc)
            {
                m_parts.Add(new KeyValuePair<string, IAboutDocument>(source, doc));
            }

            /// <summary>
            /// Copies the part list, not the documents, so sibling rows made from one row don't
            /// share a list and the original stays unchanged.
            /// </summary>
            public JoinedDocument With(string source, IAboutDocument doc)
            {
                JoinedDocument row = new JoinedDocument();
                row.m_parts.AddRange(m_parts);
                row.Add(source, doc);
                return row;
            }

            public string Get(string name)
            {
                // Only the text before the first dot is taken as a source name, so "m.a.b" asks
                // source m for "a.b".
                int dot = name.IndexOf('.');
                foreach (KeyValuePair<string, IAboutDocument> part in m_parts)
                {
                    if (dot > 0 && part.Key == name.Substring(0, dot))
                    {
                        // A named source answers even when its part is null, giving null without
                        // trying other sources. A prefix naming no source falls through to the
                        // unqualified lookup with the whole name.
                        return part.Value == null ? null : part.Value.Get(name.Substring(dot + 1));
                    }
                }
                // Unqualified lookup takes the first non-null value in join order, so the leading
                // source wins a field name that several sources share.
                foreach (KeyValuePair<string, IAboutDocument> part in m_parts)
                {
                    string value = part.Value == null ? null : part.Value.Get(name);
                    if (value != null)
                    {
                        return value;
                    }
                }
                return null;
            }

            public List<IAboutField> Fields
            {
                get
                {
                    List<IAboutField> fields = new List<IAboutField>();
                    foreach (KeyValuePair<string, IAboutDocument> part in m_parts)
                    {
                        if (part.Value != null)
                        {
                            // Names are qualified with the source name, and null parts from LEFT
                            // JOIN add nothing; GetFields therefore matches qualified names only.
                            fields.AddRange(part.Value.Fields.Select(f => (IAboutField)new CommonInternalField(part.Key + "." + f.Name, f.Value)));
                        }
                    }
                    return fields;
                }
            }

            public List<IAboutField> GetFields(string name)
            {
                return Fields.FindAll(f => f.Name == name);
            }

            public void Add(IAboutField field)
            {
                // New fields go to the leading source's document.
                m_parts[0].Value.Add(field);
            }

            public List<IAboutBinaryFile> GetFiles()
            {
                List<IAboutBinaryFile> files = new List<IAboutBinaryFile>();
                foreach (KeyValuePair<string, IAboutDocument> part in m_parts)
                {
                    if (part.Value != null)
                    {
                        files.AddRange(part.Value.GetFiles());
                    }
                }
                return files;
            }
        }
    }
}
