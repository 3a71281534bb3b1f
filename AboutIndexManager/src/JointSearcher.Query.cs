/*
 * Runs a joined search. The query text is split per table, each joined index with conditions is
 * searched, and CreateNarrowQuery turns its hits into a condition on the log table. These
 * conditions are chained into one query that the log searcher runs. For every joined table named
 * in the query that was not skipped, a lookup table over that index's full contents is built, so
 * result documents can answer its fields.
 */
using System.Collections.Generic;
using System.Linq;
using AboutPlugin;
using AboutJoint;
using AboutUtil;
using Lucene.Net.Search;

namespace AboutIndexManager
{
    public partial class JointSearcher
    {
        /// <summary>
        /// 結合検索を実施する。クエリをフィールドでログテーブルと結合テーブル（jointindexmanager-settings.txt）に分け、
        /// 結合テーブルの条件はヒットした主キーの値で外部キーを絞るクエリに直してログテーブルの条件とつなぎ、
        /// ログテーブルを検索する。結果のドキュメントは結合テーブルの行（テーブル名.フィールド名、省略時はフィールド名）も答える。
        /// </summary>
        /// <param name="text">検索文字列</param>
        /// <param name="sortText">ソートテキスト（ログテーブルのフィールド）</param>
        /// <param name="reverse">ソートの逆順</param>
        /// <returns>検索結果（どのテーブルの条件も立たなかったときは null）</returns>
        public virtual IAboutResponse Query(string text, string sortText, bool reverse)
        {
            LogWriter.Write(LogLevel.DEBUG, "Query Start", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            #region 1:Queryをデータ源ごとに分割する
            // Filled only for the Lucene base query type, and keyed by table name.
            Dictionary<string, List<LuceneQuerySet>> queryTable = null;
            if (this.m_settings.BaseQueryType == JointIndexManagerSettings.BaseQuery.Lucene)
            {
                queryTable = this.ParseLuceneQuery(this.m_settings, text);
            }

            // These are the log table's own conditions; with none, every log row matches.
            string logTableQuery = this.MakeQueryFromQueryList(queryTable[this.m_settings.LogIndex.TableName]);
            if (string.IsNullOrEmpty(logTableQuery))
            {
                logTableQuery = "*:*";
            }
            #endregion

            #region 2:Jointインデックスを検索し、ログテーブルの絞り込みと結合用テーブルを作る
            List<Linkage> links = new List<Linkage>();
            // Stays empty until some table contributes. If it is still empty at the end, no search
            // runs and the result is null.
            string closureQuery = string.Empty;
            IAboutResponse response;
            foreach (JointIndexSetting setting in this.m_settings.JointIndexes)
            {
                if (!queryTable.ContainsKey(setting.TableName))
                {
                    // A table that the query does not mention gets no linkage, so its fields
                    // cannot be read from the results.
                    continue;
                }
                string queryText = this.MakeQueryFromQueryList(queryTable[setting.TableName]);
                if (string.IsNullOrEmpty(queryText))
                {
                    if (string.IsNullOrEmpty(closureQuery))
                    {
                        // A table that is mentioned but has no condition still allows the search,
                        // using only the log table query.
                        closureQuery = logTableQuery;
                    }
                }
                else
                {
                    response = m_jointSearchers[setting.TableName].Query(queryText, null, true);
                    BooleanClause.Occur occur = this.GetOccurFromQueryTable(queryTable, setting.TableName);
                    // The log table query goes only to the first configured joined table, and the
                    // later ones get null.
                    string generatedQuery = this.CreateNarrowQuery(response, setting,
                        (setting.TableName.Equals(this.m_settings.JointIndexes.First().TableName) ? logTableQuery : null),
                        queryText, occur);
                    if (string.IsNullOrEmpty(generatedQuery))
                    {
                        // A table that gives no narrowing query is skipped entirely, including its
                        // lookup table.
                        continue;
                    }
                    if (string.IsNullOrEmpty(closureQuery))
                    {
                        closureQuery = generatedQuery;
                    }
                    else
                    {
                        // The joining word follows the table's occur: SHOULD gives OR, MUST_NOT
                        // gives NOT, and anything else gives AND.
                        string cat = " AND ";
                        if (occur == BooleanClause.Occur.SHOULD)
                        {
                            cat = " OR ";
                        }
                        else if (occur == BooleanClause.Occur.MUST_NOT)
                        {
                            cat = " NOT ";
                        }
                        // Each step adds parentheses, so three tables nest to the left, for
                        // example ((q1 AND q2) OR q3).
                        closureQuery = "(" + closureQuery + cat + generatedQuery + ")";
                    }
                }

                //  結合用テーブルはJointインデックスの全行から作る（TableOnFileの設定ならファイル上）
                response = m_jointSearchers[setting.TableName].Query("*:*", null, true);
                // The same key object is used to build the table and to look it up, so Find reads
                // the map built for PrimaryKeyFieldName.
                PrimaryKey key = new PrimaryKey(setting.PrimaryKeyFieldName);
                Linkage link = new Linkage();
                // The flag passed is the negation of setting.TableOnFile.
                link.AuxTable = this.CreateBuiltAuxTable(response, setting, key, !setting.TableOnFile);
                link.LinkageName = setting.TableName;
                link.ForeignKeyFieldName = setting.ForeignKeyFieldName;
                link.Key = key;
                links.Add(link);
            }
            #endregion

            #region 3:ログテーブルを検索し、結合した結果を返す
            IAboutResponse result = null;
            if (!string.IsNullOrEmpty(closureQuery))
            {
                // sortText and reverse apply only to the log search. Linked values are looked up
                // per document when they are read.
                result = new JointWrapperResponse(new ExtendedResponse() { InnerResponse = this.m_logSearcher.Query(closureQuery, sortText, reverse), Linkages = links.ToArray() }, this.m_dataSourceFields);
            }
            #endregion

            LogWriter.Write(LogLevel.DEBUG, "Query End", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            return result;
        }
    }
}
