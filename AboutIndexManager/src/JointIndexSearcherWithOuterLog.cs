/*
 * Runs a joint search whose rows come from an outer response obtained earlier, not from a
 * log-table search. Query splits the Lucene text per table with ParseLuceneQuery and walks the
 * joint indexes in settings order. It searches each index with its own conditions and folds the
 * hits into a narrowing query through CreateNarrowQuery, then builds an in-memory aux table of the
 * whole joint table keyed by its primary key. The aux tables become Linkages on an
 * ExtendedResponse around the outer response, wrapped so that bare field names resolve to their
 * tables; the accumulated narrowing text only decides whether anything is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AboutPlugin;
using AboutJoint;
using AboutUtil;
using Lucene.Net.Search;

namespace AboutIndexManager
{
    /// <summary>
    /// 結合用サーチャー
    /// </summary>
    public class JointIndexSearcherWithOuterLog : JointSearcher
    {
        /// <summary>
        /// アウターログの検索結果
        /// </summary>
        private IAboutResponse m_outerResponse;

        /// <summary>
        /// サーチャークラスのコンストラクタ
        /// </summary>
        /// <param name="rootIndexManager">ログインデックス用のインデックスマネージャー</param>
        /// <param name="jointIndexManagers">ジョイン用インデックスマネージャーのディクショナリ</param>
        /// <param name="configManager">コンフィグマネージャー</param>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="path">ログファイルパス</param>
        /// <param name="outerResponse">アウターログの検索結果</param>
        public JointIndexSearcherWithOuterLog(IAboutIndexManager rootIndexManager, Dictionary<string, IAboutIndexManager> jointIndexManagers, IAboutConfigManager configManager, JointIndexManagerSettings settings, string path, IAboutResponse outerResponse)
            : base(rootIndexManager, jointIndexManagers, configManager, settings, path)
        {
            // Kept only for Query, which makes it the inner response of the result.
            this.m_outerResponse = outerResponse;
        }

        /// <summary>
        /// サーチャークラスのコンストラクタ
        /// </summary>
        /// <param name="rootIndexManager">ログインデックス用のインデックスマネージャー</param>
        /// <param name="jointIndexManagers">ジョイン用インデックスマネージャーのディクショナリ</param>
        /// <param name="configManager">コンフィグマネージャー</param>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="path">ログファイルパス</param>
        /// <param name="rows">対象の行数</param>
        /// <param name="outerResponse">アウターログの検索結果</param>
        public JointIndexSearcherWithOuterLog(IAboutIndexManager rootIndexManager, Dictionary<string, IAboutIndexManager> jointIndexManagers, IAboutConfigManager configManager, JointIndexManagerSettings settings, string path, int rows, IAboutResponse outerResponse)
            : base(rootIndexManager, jointIndexManagers, configManager, settings, path, rows)
        {
            this.m_outerResponse = outerResponse;
        }

        /// <summary>
        /// 結合用サーチャーを実施する。
        /// </summary>
        /// <param name="text">検索文字列</param>
        /// <param name="sortText">ソートテキスト</param>
        /// <param name="reverse">ソートの逆順</param>
        /// <returns>検索結果</returns>
        public override IAboutResponse Query(string text, string sortText, bool reverse)
        {
            LogWriter.Write(LogLevel.DEBUG, "Query Start", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            #region 3:JointインデックスをQueryで検索し、一時的なオンメモリテーブルに保持する
            // ParseLuceneQuery creates one list for the log table and one per joint index, so the
            // lookups by table name below find a list.
            Dictionary<string, List<LuceneQuerySet>> queryTable = null;
            if (this.m_settings.BaseQueryType == JointIndexManagerSettings.BaseQuery.Lucene)
            {
                //  queryTableの解析（失敗した場合は、ログテーブルのデータ源に全てのクエリを投げる）
                queryTable = this.ParseLuceneQuery(this.m_settings, text);
            }

            //  ログテーブルの検索用Queryを作成する
            string logTableQuery = this.MakeQueryFromQueryList(queryTable[this.m_settings.LogIndex.TableName]);
            // Empty when no condition was routed to the log table; *:* then matches every
            // document.
            if (string.IsNullOrEmpty(logTableQuery))
            {
                logTableQuery = "*:*";
            }
            //  順番に検索を実施する
            List<Table> auxTables = new List<Table>();
            List<Linkage> links = new List<Linkage>();
            // Collects the narrowing conditions across tables; if it is still empty after the
            // loop, Query returns null.
            string closureQuery = string.Empty;
            IAboutResponse response;
            foreach (JointIndexSetting setting in this.m_settings.JointIndexes)
            {
                if (queryTable.ContainsKey(setting.TableName))
                {
                    string queryText = this.MakeQueryFromQueryList(queryTable[setting.TableName]);
                    // A table with no conditions of its own is treated as match-all, and if
                    // nothing has been collected yet the log-table query seeds the closure so that
                    // a result is still produced.
                    if (string.IsNullOrEmpty(queryText))
                    {
                        queryText = "*:*";
                        //  テーブルがなかった事への対応
                        if (string.IsNullOrEmpty(closureQuery))
                        {
                            closureQuery = logTableQuery;
                        }
                    }
                    else
                    {
                        // Searches the joint table with only its own conditions and a null sort
                        // text.
                        response = m_jointSearchers[setting.TableName].Query(queryText, null, true);
                        // MUST when no other table holds a condition, otherwise the Occur of this
                        // table's first query set.
                        BooleanClause.Occur occur = this.GetOccurFromQueryTable(queryTable, setting.TableName);

                        // Example for the first joint index, with logTableQuery status:1, a SHOULD
                        // occur and hit keys 5 and 7 in a foreign key field fk: the result is
                        // (status:1 OR fk:(5 OR 7)). Later tables pass null and yield only (fk:(5
                        // OR 7)).
                        string generatedQuery =
                            this.CreateNarrowQuery(response,
                                setting,
                                (setting.TableName.Equals(this.m_settings.JointIndexes.First().TableName) ? logTableQuery : null),    //  始めのクロージャに一つ目のログテーブルのクエリを利用するための対応
                                queryText,
                                occur);
                        // Null means no hits under MUST; an empty string comes from no hits on a
                        // later table, whose originText is null. In either case this table gets no
                        // aux table or linkage.
                        if (string.IsNullOrEmpty(generatedQuery))
                        {
                            continue;   //  格納データが正しく絞込まれなかった場合は、次の索引対象の検索に移る。
                        }
                        else
                        {
                            //  分解してきたクエリの結果をクロージャに渡す事に成功したのならその情報を確かな物にする。
                            if (logTableQuery.Equals(generatedQuery))
                            {
                                response = m_jointSearchers[setting.TableName].Query("*:*", null, true);
                            }
                        
                            if (string.IsNullOrEmpty(closureQuery))
                            {
                                closureQuery = generatedQuery;
                            }
                            else
                            {
                                // The connector follows this table's occur, so MUST_NOT joins the
                                // new condition with NOT.
                                string cat = " AND ";
                                if (occur == BooleanClause.Occur.MUST)
                                {
                                    cat = " AND ";
                                }
                                else if (occur == BooleanClause.Occur.SHOULD)
                                {
                                    cat = " OR ";
                                }
                                else if (occur == BooleanClause.Occur.MUST_NOT)
                                {
                                    cat = " NOT ";
                                }

                                // Example: closure (a) and generated (b) under SHOULD give ((a) OR
                                // (b)), nesting one level deeper per joined table.
                                closureQuery = "(" + closureQuery + cat + generatedQuery + ")";
                            }
                        }
                    }

                    // The aux table is built from every document of the joint table, not just the
                    // hits above, keyed on the configured primary key field and held in memory.
                    response = m_jointSearchers[setting.TableName].Query("*:*", null, true);
                    PrimaryKey key = new PrimaryKey(setting.PrimaryKeyFieldName);
                    Table auxTable = this.CreateBuiltAuxTable(response, setting, key, true);
                    auxTables.Add(auxTable);
                    // The linkage names the table and the field whose values CreateNarrowQuery
                    // matches against this table's primary keys.
                    Linkage link = new Linkage();
                    {
                        link.AuxTable = auxTable;
                        link.LinkageName = setting.TableName;
                        link.ForeignKeyFieldName = setting.ForeignKeyFieldName;
                        link.Key = key;
                    }
                    links.Add(link);
                }
            }
            #endregion

            #region 最終的な結果を作成して返す
            IAboutResponse result;
            // Null when no joint table contributed a condition or seeded the closure, for example
            // when there are no joint indexes at all.
            if (string.IsNullOrEmpty(closureQuery))
            {
                result = null;
            }
            else
            {
                // The outer response, not a log-table search, supplies the rows;
                // m_dataSourceFields lets the wrapper turn a bare field name into table.field on
                // extended documents.
                result = new JointWrapperResponse(new ExtendedResponse() { InnerResponse = this.m_outerResponse, Linkages = links.ToArray() }, this.m_dataSourceFields);
            }
            #endregion

            return result;
        }
    }
}
