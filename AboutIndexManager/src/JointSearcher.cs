/*
 * Searches a log index joined with the joint indexes described by JointIndexManagerSettings.
 * Construction goes through CreateJointSearcher, which stores the settings, opens a searcher on
 * the log index and one per joint index keyed by table name, and maps each searched field name to
 * the first table that declares it. The query helpers split Lucene text into per-table lists of
 * query sets, join a list back into one string, turn a joint search result into an OR list of
 * primary keys, and build aux tables from a response. JointWrapperResponse and
 * JointWrapperDocument rewrite bare field names to table.field on extended documents. The
 * counting, frequency, raw Lucene and close members go to the log searcher only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AboutPlugin;
using System.Diagnostics;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using AboutQuery;
using AboutQuery.Lucene;
using AboutJoint;
using AboutUtil;
using Lucene.Net.Documents;

namespace AboutIndexManager
{
    /// <summary>
    /// テーブル結合のサーチャークラス
    /// </summary>
    public partial class JointSearcher : IAboutSearcher, IAboutSearcherLucene, IAboutSearcher2
    {
        /// <summary>
        /// ログテーブル用サーチャー
        /// </summary>
        protected IAboutSearcher m_logSearcher;
        
        /// <summary>
        /// ジョイン用テーブルのサーチャー
        /// </summary>
        protected Dictionary<string, IAboutSearcher> m_jointSearchers;

        /// <summary>
        /// 各データ源のフィールドを管理する。
        /// テーブル名.フィールド名も使用可能だが、省略時はこの管理をもとにログテーブルの
        /// オブジェクトを作成する
        /// Key:フィールド名で管理する。
        /// Value:所属するログテーブル名（インデックスのテーブル名を設定）
        /// </summary>
        protected Dictionary<string, string> m_dataSourceFields;
        
        /// <summary>
        /// 結合検索の設定クラス
        /// </summary>
        protected JointIndexManagerSettings m_settings;

        /// <summary>
        /// サーチャークラスのコンストラクタ
        /// </summary>
        /// <param name="rootIndexManager">ルートインデックスマネージャー</param>
        /// <param name="jointIndexManagers">ジョイン用インデックスマネージャーのディクショナリ</param>
        /// <param name="configManager">コンフィグマネージャー</param>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="path">ログファイルパス</param>
        public JointSearcher(IAboutIndexManager rootIndexManager, Dictionary<string, IAboutIndexManager> jointIndexManagers, IAboutConfigManager configManager, JointIndexManagerSettings settings, string path)
        {
            // Passes 0 as the row count to the log index manager's CreateSearcher.
            this.CreateJointSearcher(rootIndexManager, jointIndexManagers, configManager, settings, path, 0);
        }

        /// <summary>
        /// サーチャークラスのコンストラクタ
        /// </summary>
        /// <param name="rootIndexManager">ルートインデックスマネージャー</param>
        /// <param name="jointIndexManagers">ジョイン用インデックスマネージャーのディクショナリ</param>
        /// <param name="configManager">コンフィグマネージャー</param>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="path">ログファイルパス</param>
        /// <param name="rows">対象の行数</param>
        public JointSearcher(IAboutIndexManager rootIndexManager, Dictionary<string, IAboutIndexManager> jointIndexManagers, IAboutConfigManager configManager, JointIndexManagerSettings settings, string path, int rows)
        {
            this.CreateJointSearcher(rootIndexManager, jointIndexManagers, configManager, settings, path, rows);
        }
        #region 初期化処理

        /// <summary>
        /// ジョインサーチャーの作成
        /// </summary>
        /// <param name="logIndexManager">ログテーブルのインデックスマネージャー</param>
        /// <param name="jointIndexManagers">ジョインテーブルのインデックスマネージャー</param>
        /// <param name="configManager">コンフィグマネージャー</param>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="path">ログファイルパス</param>
        /// <param name="rows">対象の行数</param>
        protected void CreateJointSearcher(IAboutIndexManager logIndexManager,
            Dictionary<string, IAboutIndexManager> jointIndexManagers,
            IAboutConfigManager configManager,
            JointIndexManagerSettings settings,
            string path,
            int rows)
        {
            LogWriter.Write(LogLevel.DEBUG, "CreateJointSearcher Start", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            //  設定保持（アウターログのため、Searcher以降で使用）
            this.m_settings = settings;

            //  ログ用のサーチャーを初期化する。
            this.m_logSearcher = logIndexManager.CreateSearcher(rows);

            //  結合用サーチャーを初期化する。
            this.m_jointSearchers = new Dictionary<string, IAboutSearcher>();
            // Each joint searcher is created without a row count, so rows only affects the log
            // searcher; the keys are the table names Query later uses to pick a searcher.
            foreach (KeyValuePair<string, IAboutIndexManager> jointManager in jointIndexManagers)
            {
                this.m_jointSearchers.Add(jointManager.Key, jointManager.Value.CreateSearcher());
            }

            //  フィールドとデータ源の関連を初期化する。
            //  【注意】同名フィールドには対応していない。LogIndexSettingとその派生クラスごとにフィールド名は固有（絶対重複しない）であること
            this.m_dataSourceFields = new Dictionary<string, string>();
            // The log index registers its fields first, and AddDataSourceField keeps the first
            // owner of a name, so a name shared with a joint table maps to the log table.
            this.AddDataSourceField(this.m_settings.LogIndex, this.m_dataSourceFields);
            foreach (JointIndexSetting index in this.m_settings.JointIndexes)
            {
                this.AddDataSourceField(index, this.m_dataSourceFields);
            }

            LogWriter.Write(LogLevel.DEBUG, "CreateComplexSearcher End", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
        }



        /// <summary>
        /// ジョイン用のデータを作成する
        /// </summary>
        /// <param name="response">ログ用検索を実行したレスポンス</param>
        /// <param name="setting">結合インデックスの設定クラス</param>
        /// <param name="pk">プライマリキー</param>
        /// <param name="onMemory">trueならオンメモリ</param>
        /// <returns>オンメモリテーブルデータ</returns>
        protected Table CreateBuiltAuxTable(IAboutResponse response, JointIndexSetting setting, PrimaryKey pk, bool onMemory)
        {
            Table auxTable;
            // true gives a TableOnMemory and false a TableOnFile; both receive the same field
            // names and key.
            if (onMemory)
            {
                auxTable = new TableOnMemory();
            }
            else
            {
                auxTable = new TableOnFile();
            }

            //  フィールドの名称は要取得フィールドの設定を参考にする。
            List<string> fieldNames = new List<string>();
            // Without JointFields, the aux table takes every SearchedField name as a column; when
            // JointFields are present, only their names are used.
            if (setting.JointFields == null || setting.JointFields.Count == 0)
            {
                foreach (LogIndexSetting.SearchedField field in setting.SearchedFields)
                {
                    fieldNames.Add(field.Name);
                }
            }
            else
            {
                foreach (JointIndexSetting.JointField field in setting.JointFields)
                {
                    fieldNames.Add(field.Name);
                }
            }
            // Columns are assigned before BuildTable, which receives the whole response and the
            // single primary key passed in.
            auxTable.FieldNames = fieldNames.ToArray();
            Stopwatch sw = Stopwatch.StartNew();
            auxTable.BuildTable(response, new PrimaryKey[] { pk });
            sw.Stop();
            // The timing is logged at STOPWATCH level when IsOutputStopWatch is set and at DEBUG
            // otherwise, so m_settings must already be assigned.
            LogWriter.Write(
                (m_settings.IsOutputStopWatch) ? LogLevel.STOPWATCH : LogLevel.DEBUG,
                "JointSearcher.CreateBuiltAuxTable, Table:[" + setting.TableName + "] BuildTable Stopwatch:" + sw.Elapsed.ToString(),
                string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            return auxTable;
        }

        #endregion

        #region データ源関連の初期化

        /// <summary>
        /// データ源の管理を行う。
        /// フィールド名とインデックス対象の関連づけを行う。
        /// </summary>
        /// <param name="index">インデックスの設定クラス</param>
        /// <param name="dataSourceFields">フィールド名をKeyにインデックスの管理対象</param>
        private void AddDataSourceField(LogIndexSetting index, Dictionary<string, string> dataSourceFields)
        {
            foreach (LogIndexSetting.SearchedField field in index.SearchedFields)
            {
                // A name already present is skipped, so repeats across tables are ignored instead
                // of making Dictionary.Add throw.
                if (!dataSourceFields.ContainsKey(field.Name))
                {
                    // The value is the table name, which JointWrapperDocument.Get later puts in
                    // front of the field name.
                    dataSourceFields.Add(field.Name, index.TableName);
                }
            }
        }

        #endregion

        #region Queryの解析処理

        /// <summary>
        /// クエリセットのリストから、Query文を作成して返す。
        /// または条件は（A AND NOT B）OR（C AND NOT D）となる文にする。
        /// </summary>
        /// <param name="queryList">クエリセットのリスト</param>
        /// <returns>Queryの文字列</returns>
        protected string MakeQueryFromQueryList(List<LuceneQuerySet> queryList)
        {
            // Trace for [x:1 SHOULD, y:2 MUST, z:3 MUST_NOT]: (x:1), then ((x:1) AND y:2), then
            // (((x:1) AND y:2) NOT z:3). The first set's Occur is never read, each later set's
            // Occur picks the connector placed before it, and an empty list gives an empty string.
            string query = string.Empty;
            int count = 0;
            while (count < queryList.Count)
            {
                query += queryList[count].Query;
                query = "(" + query + ")";

                count++;
                if (count < queryList.Count)
                {
                    if (queryList[count].Occur == BooleanClause.Occur.MUST)
                    {
                        query += " AND ";
                    }
                    else if (queryList[count].Occur == BooleanClause.Occur.MUST_NOT)
                    {
                        query += " NOT ";
                    }
                    else if (queryList[count].Occur == BooleanClause.Occur.SHOULD)
                    {
                        query += " OR ";
                    }
                }
            }

            return query;
        }

        /// <summary>
        /// Lucene用クエリのセット
        /// </summary>
        protected class LuceneQuerySet
        {
            /// <summary>
            /// Text of one condition, already in Lucene syntax.
            /// </summary>
            public string Query;
            /// <summary>
            /// Read by MakeQueryFromQueryList as the connector before this condition and, for a
            /// list's first set, by GetOccurFromQueryTable.
            /// </summary>
            public BooleanClause.Occur Occur;

            public LuceneQuerySet(string query, BooleanClause.Occur occur)
            {
                this.Query = query;
                this.Occur = occur;
            }
        }

        /// <summary>
        /// LuceneQueryの解析を行い、複合インデックスに渡す事ができるQueryの分割を行う
        /// </summary>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="lQuery">Luceneのクエリ文</param>
        /// <returns>データ源をKeyとして、クエリセットが格納されたDictionary</returns>
        protected Dictionary<string, List<LuceneQuerySet>> ParseLuceneQuery(JointIndexManagerSettings settings, string lQuery)
        {
            LogWriter.Write(LogLevel.DEBUG, "ParseLuceneQuery Start", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            //  初期化
            Dictionary<string, List<LuceneQuerySet>> queryTable = new Dictionary<string, List<LuceneQuerySet>>();
            // Every configured table gets an empty list up front, so lookups by table name find a
            // list even when nothing was routed there; a table name used twice makes
            // Dictionary.Add throw here.
            queryTable.Add(settings.LogIndex.TableName, new List<LuceneQuerySet>());
            foreach (JointIndexSetting indexSetting in settings.JointIndexes)
            {
                queryTable.Add(indexSetting.TableName, new List<LuceneQuerySet>());
            }

            try
            {
                //  Queryの解析
                QueryParser qp = new QueryParser(settings.LogIndex.DefaultField, new AboutAnalyzer.SimpleAnalyzer(null));
                // Bare terms go to the log index's default field, and with AND as the default
                // operator a text such as a b parses into two MUST clauses.
                qp.SetDefaultOperator(QueryParser.AND_OPERATOR);
                Lucene.Net.Search.Query query = qp.Parse(lQuery);
                // The top-level query starts as SHOULD, which only matters when it is a single
                // clause rather than a BooleanQuery.
                ParseLuceneQuery(settings, queryTable, query, BooleanClause.Occur.SHOULD);
            }
            catch (ParseException pe)
            {
                //  Parse エラーの場合は、ログテーブルのデータ源にそのまま渡す。
                LogWriter.WriteException("LuceneQuery(" + lQuery + ")の解析に失敗しました。ログのデータ源にそのまま渡します。",
                    pe, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                // Only ParseException is caught; the whole text then goes to the log table as one
                // SHOULD set, alongside the empty lists of the other tables.
                queryTable[settings.LogIndex.TableName].Add(new LuceneQuerySet(lQuery, BooleanClause.Occur.SHOULD));
            }

            LogWriter.Write(LogLevel.DEBUG, "ParseLuceneQuery End", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

            return queryTable;
        }

        /// <summary>
        /// LuceneのQueryを解析し、結合用サーチャーに投げるQueryを作成する。
        /// </summary>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="data">データ源をKeyとして、クエリセットが格納されたDictionary</param>
        /// <param name="query">解析対象</param>
        /// <param name="tmpOccur">Occurの情報</param>
        private void ParseLuceneQuery(JointIndexManagerSettings settings, Dictionary<string, List<LuceneQuerySet>> data, Lucene.Net.Search.Query query, BooleanClause.Occur tmpOccur)
        {
            // A null Occur is treated as SHOULD.
            BooleanClause.Occur occur = (tmpOccur == null) ? BooleanClause.Occur.SHOULD : tmpOccur;

            if (query is MatchAllDocsQuery)
            {
                // *:* has no field to route by, so it goes to the log table.
                data[settings.LogIndex.TableName].Add(new LuceneQuerySet(query.ToString(), occur));
            }
            else if (query is BooleanQuery)
            {
                // Only the whole query reaches here: its clauses go into the lists with their own
                // Occurs, and ParseBooleanQuery joins a parenthesised group into one condition per
                // table, so grouping such as A AND (B OR C) is kept.
                ParseBooleanQuery(settings, data, query as BooleanQuery);
            }
            else if (query is TermQuery)
            {
                // TermQuery text has the form field:term and is routed by that field.
                this.PourQueryIntoQueryTable(settings, data, query.ToString(), (query as TermQuery).GetTerm().Field(), occur);
            }
            else if (query is TermRangeQuery)
            {
                TermRangeQuery ob = query as TermRangeQuery;
                string fieldName = ob.GetField();
                // An excluded bound becomes an empty string, and the rebuilt range always uses
                // inclusive brackets; for example, {3 TO 8] on field n gives n:["" TO "8"].
                string upperBound = (ob.IncludesUpper()) ? ob.GetUpperTerm() : string.Empty;
                string lowerBound = (ob.IncludesLower()) ? ob.GetLowerTerm() : string.Empty;
                string queryString = ob.GetField() + ":[\"" + lowerBound + "\" TO \"" + upperBound + "\"]";
                this.PourQueryIntoQueryTable(settings, data, queryString, fieldName, occur);
            }
            else
            {
                //  それ以外
                string queryString = query.ToString();
                // Any other query type, such as a phrase, wildcard or prefix query, is logged
                // and passed to the log table as it stands.
                LogWriter.Write(LogLevel.STOPWATCH, "対応していないLuceneQuery(" + queryString + ")が投げられました。ログのデータ源にそのまま渡します", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                data[settings.LogIndex.TableName].Add(new LuceneQuerySet(queryString, occur));
            }
        }

        /// <summary>
        /// Booleanクエリを解析、Clauseを先頭から変換、格納する。
        /// </summary>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="data">データ源をKeyとして、クエリセットが格納されたDictionary</param>
        /// <param name="bq">解析対象のBooleanQuery</param>
        private void ParseBooleanQuery(JointIndexManagerSettings settings, Dictionary<string, List<LuceneQuerySet>> data, BooleanQuery bq)
        {
            // Clauses are taken in order, so each table's list keeps the order the conditions had
            // in the text.
            foreach (BooleanClause clause in bq.GetClauses())
            {
                Lucene.Net.Search.Query query = clause.GetQuery();

                //  括弧の中は別に分割し、データ源ごとに1つの条件として括弧のOccurで格納する。
                if (query is BooleanQuery)
                {
                    // Fresh lists with the same table keys keep the group's conditions apart from
                    // the outer ones; for example, (x:1 OR y:2) with both fields in one table adds
                    // ((x:1) OR y:2) to that table.
                    Dictionary<string, List<LuceneQuerySet>> group = data.Keys.ToDictionary(key => key, key => new List<LuceneQuerySet>());
                    this.ParseBooleanQuery(settings, group, query as BooleanQuery);
                    foreach (KeyValuePair<string, List<LuceneQuerySet>> part in group.Where(part => part.Value.Count > 0))
                    {
                        data[part.Key].Add(new LuceneQuerySet(this.MakeQueryFromQueryList(part.Value), clause.GetOccur()));
                    }
                    continue;
                }

                //  Clauseを今まで同様解析し、パースが行われていれば、Dataテーブルに分割結果が入る。
                this.ParseLuceneQuery(settings, data, query, clause.GetOccur());
            }
        }

        /// <summary>
        /// QueryをKeyが示すIndexの割り当て先に格納する
        /// </summary>
        /// <param name="settings">結合インデックスの設定クラス</param>
        /// <param name="data">データ源をKeyとして、クエリセットが格納されたDictionary</param>
        /// <param name="query">分割後のLuceneクエリ</param>
        /// <param name="field">着目しているフィールド</param>
        /// <param name="occur">Luceneクエリの要素間関係Occur</param>
        private void PourQueryIntoQueryTable(JointIndexManagerSettings settings, Dictionary<string, List<LuceneQuerySet>> data, string query, string field, BooleanClause.Occur occur)
        {
            //  対象を解析しながら、フィールドが登録されていたら、登録する。
            bool hasField = this.PourQueryIntoQueryTable(settings.LogIndex, data, query, field, occur);
            // The log index is tried first, then the joint indexes in settings order; the first
            // table whose SearchedFields contain the field takes the query, so a condition never
            // lands in two lists.
            foreach (JointIndexSetting index in settings.JointIndexes)
            {
                //  フィールドを登録していたら、処理打ち切り
                if (hasField)
                {
                    break;
                }
                hasField = this.PourQueryIntoQueryTable(index, data, query, field, occur);
            }
            //  ループを終えてフィールドを持っていなかったら、ログテーブルに対し、渡す。
            if (!hasField)
            {
                // A field that no table declares, such as the default field when it is not listed,
                // falls back to the log table.
                data[settings.LogIndex.TableName].Add(new LuceneQuerySet(query, occur));
            }
        }

        /// <summary>
        /// 対象の設定に格納されているフィールド（セットされているスキーマ）に、着目しているフィールドが含まれるのか確認・追加する。
        /// </summary>
        /// <param name="item">設定クラス</param>
        /// <param name="data">データ源をKeyとして、クエリセットが格納されたDictionary</param>
        /// <param name="query">分割後のLuceneクエリ</param>
        /// <param name="field">着目しているフィールド</param>
        /// <param name="occur">Luceneクエリの要素間関係Occur</param>
        /// <returns>登録を行ったならtrue</returns>
        private bool PourQueryIntoQueryTable(LogIndexSetting item, Dictionary<string, List<LuceneQuerySet>> data, string query, string field, BooleanClause.Occur occur)
        {
            foreach (LogIndexSetting.SearchedField searchedField in item.SearchedFields)
            {
                // Static string.Equals compares ordinally, so field names must match case exactly.
                if (string.Equals(searchedField.Name, field))
                {
                    //  フィールドを登録していたので、Queryを登録する。
                    data[item.TableName].Add(new LuceneQuerySet(query, occur));
                    // Returns on the first matching SearchedField, so one table adds a condition
                    // at most once per call.
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region ロジック部

        /// <summary>
        /// ログ用検索のレスポンスをもとに、ドキュメントに記載された結合キーで再検索できる文字列のクエリを作成する。
        /// </summary>
        /// <param name="response">ログ用検索を実行したレスポンス</param>
        /// <param name="setting">結合インデックスの設定クラス</param>
        /// <returns>再検索可能な文字列クエリ</returns>
        private string CreateQueryFromResponse(IAboutResponse response, JointIndexSetting setting)
        {
            //  時間測定開始
            Stopwatch sw = Stopwatch.StartNew();

            // The result is (k1 OR k2 ...), built from the primary key field of each document and
            // read page by page. With NumFound 25 and pages of 10, numFind goes 15, 5, 0, and the
            // loop stops after the third page.
            string query = "(";
            // numFind starts at the total hit count and drops by each page's size.
            int numFind = response.NumFound;
            List<string> tempData;
            bool isFirst = true;
            while (true)
            {
                tempData = new List<string>();
                foreach (IAboutDocument doc in response.Documents)
                {
                    //  クエリの作成
                    if (isFirst)
                    {
                        // Keys are added bare, without a field prefix; CreateNarrowQuery puts the
                        // foreign key field in front of the whole group.
                        query += doc.Get(setting.PrimaryKeyFieldName);
                        isFirst = false;
                    }
                    else
                    {
                        query += " OR " + doc.Get(setting.PrimaryKeyFieldName);
                    }
                    //  主キー取得
                    tempData.Add(doc.Get(setting.PrimaryKeyFieldName));
                }
                int count = tempData.Count;
                // An empty page ends the loop too, as numFind would stop dropping.
                numFind -= count;

                if (numFind <= 0 || count == 0)
                {
                    break;
                }
                else
                {
                    try
                    {
                        // Paging relies on the response loading the next page when StartIndex
                        // changes, as JointWrapperResponse does; a setter that throws ends the
                        // loop with the keys gathered so far.
                        response.StartIndex += count;
                    }
                    catch (Exception)
                    {
                        break;
                    }
                }
            }

            //  計測ログ
            sw.Stop();
            LogWriter.Write(
                (m_settings.IsOutputStopWatch) ? LogLevel.STOPWATCH : LogLevel.DEBUG,
                "JointSearcher.CreateQueryFromResponse,Stopwatch:" + sw.Elapsed.ToString(),
                string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            return query + ")";
        }

        /// <summary>
        /// クエリを作成する
        /// </summary>
        /// <param name="response">ログ用検索を実行したレスポンス</param>
        /// <param name="setting">結合インデックスの設定クラス</param>
        /// <param name="originText">もとクエリ</param>
        /// <param name="query">作成済みクエリ</param>
        /// <param name="occur">管理用オカレンス</param>
        /// <returns>クエリ文字列</returns>
        protected string CreateNarrowQuery(IAboutResponse response, JointIndexSetting setting, string originText, string query, BooleanClause.Occur occur)
        {
            //  何も存在せず、ORなら、スルー、ANDならnull
            if (response.NumFound == 0)
            {
                // With no hits, MUST returns null so that Query skips the table. SHOULD and
                // MUST_NOT return originText, which is the log-table query for the first joint
                // index and null for the others.
                if (occur == BooleanClause.Occur.MUST)
                {
                    return null;
                }

                return originText;
            }

            string resultQuery = this.CreateQueryFromResponse(response, setting);

            if (string.IsNullOrEmpty(originText))
            {
                // Without originText the result is only the key filter, for example (fk:(5 OR 7)).
                resultQuery = "(" + setting.ForeignKeyFieldName + ":" + resultQuery + ")";
            }
            else
            {
                // The connector joins originText with the key filter according to occur; MUST_NOT
                // gives (origin NOT fk:(...)).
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
                resultQuery = "(" + originText + cat + setting.ForeignKeyFieldName + ":" + resultQuery + ")";
            }

            return resultQuery;
        }

        /// <summary>
        /// クエリのテーブルから、対象テーブルのOccurを取得する。
        /// </summary>
        /// <param name="queryTable">データ源をKeyとして、クエリセットが格納されたDictionary</param>
        /// <param name="tableName">対象のテーブル名</param>
        /// <returns>他のテーブルにクエリがあれば対象テーブルの先頭のOccur、なければMUST</returns>
        protected BooleanClause.Occur GetOccurFromQueryTable(Dictionary<string, List<LuceneQuerySet>> queryTable, string tableName)
        {
            bool exist = false;
            // If any other table, the log table included, has at least one condition, this table's
            // own first Occur decides.
            foreach (var keyValue in queryTable)
            {
                if (keyValue.Key.Equals(tableName))
                {
                    continue;
                }

                if (keyValue.Value.Count > 0)
                {
                    exist = true;
                    break;
                }
            }
            if (exist)
            {
                // First() finds an element because Query calls this only after the table's list
                // produced non-empty text.
                return queryTable[tableName].First<LuceneQuerySet>().Occur;
            }
            else
            {
                // When only this table has conditions, the join is treated as MUST.
                return BooleanClause.Occur.MUST;
            }
        }
        #endregion

        /// <summary>
        /// ジョイントネストアウタークラス。
        /// responseだけ、Dictionaryを使い、正しいフィールド名でアクセスできるようにする。
        /// </summary>
        public class JointWrapperResponse : IAboutResponse
        {
            /// <summary>
            /// Inner response whose current page is wrapped.
            /// </summary>
            private IAboutResponse m_response;
            /// <summary>
            /// Wrapped documents of the inner page, rebuilt whenever StartIndex is set.
            /// </summary>
            private List<IAboutDocument> m_documents;
            /// <summary>
            /// Map from field name to owning table, passed in by the searcher that built this
            /// wrapper.
            /// </summary>
            private Dictionary<string, string> m_dataSourceFieldDic;

            /// <summary>
            /// ドキュメントを生成する。
            /// </summary>
            public JointWrapperResponse(IAboutResponse response, Dictionary<string, string> dataSourceFieldDic)
            {
                this.m_response = response;
                this.m_dataSourceFieldDic = dataSourceFieldDic;
                //  初期化
                this.ReloadDocuments();
            }

            private void ReloadDocuments()
            {
                this.m_documents = new List<IAboutDocument>();
                foreach (IAboutDocument doc in this.m_response.Documents)
                {
                    this.m_documents.Add(new JointWrapperDocument(doc, this.m_dataSourceFieldDic));
                }
            }

            #region IAboutResponse メンバー

            public virtual List<IAboutDocument> Documents
            {
                get { return this.m_documents; }
            }

            public virtual int NumFound
            {
                // NumFound, Status, QTime and QueryString come straight from the inner response.
                get { return this.m_response.NumFound; }
            }

            public virtual int StartIndex
            {
                get
                {
                    return this.m_response.StartIndex;
                }
                set
                {
                    this.m_response.StartIndex = value;
                    // Rewrapping after the inner response moves to a new page is what lets
                    // CreateQueryFromResponse page through a wrapped response.
                    this.ReloadDocuments();
                }
            }

            public virtual int Status
            {
                get { return this.m_response.Status; }
            }

            public virtual int QTime
            {
                get { return this.m_response.QTime; }
            }

            public virtual string QueryString
            {
                get { return this.m_response.QueryString; }
            }

            #endregion
        }

        /// <summary>
        /// ドキュメントクラス。
        /// テーブル名.フィールド名での検索用
        /// </summary>
        public class JointWrapperDocument : IAboutDocument
        {
            private IAboutDocument m_document;
            private Dictionary<string, string> m_dataSourceFieldDic;

            public JointWrapperDocument(IAboutDocument document, Dictionary<string, string> dataSourceFieldDic)
            {
                this.m_document = document;
                this.m_dataSourceFieldDic = dataSourceFieldDic;
            }

            #region IAboutDocument メンバー

            public virtual string Get(string name)
            {
                // Only ExtendedDocument rows get a prefix, and only for names in the map: with
                // status owned by table log, Get("status") reads log.status, while names not in
                // the map pass through unchanged.
                if (this.m_document is ExtendedDocument &&
                    this.m_dataSourceFieldDic.ContainsKey(name))
                {
                    name = m_dataSourceFieldDic[name] + "." + name;
                }
                return this.m_document.Get(name);
            }

            public virtual List<IAboutField> Fields
            {
                // Fields, GetFields, Add and GetFiles pass through without any name mapping.
                get { return this.m_document.Fields; }
            }

            public virtual List<IAboutField> GetFields(string name)
            {
                return this.m_document.GetFields(name);
            }

            public virtual void Add(IAboutField field)
            {
                this.m_document.Add(field);
            }

            public virtual List<IAboutBinaryFile> GetFiles()
            {
                return this.m_document.GetFiles();
            }

            #endregion
        }

        #region ISearcher の実装

        /// <summary>
        /// 入力されたクエリを発行して、検索条件に当てはまる件数をカウントする。
        /// </summary>
        /// <param name="text">検索条件</param>
        /// <param name="info">クエリ組み立て用</param>
        /// <returns>集計結果</returns>
        public virtual QueryCountTable QueryCount(string text, QueryCounter info)
        {
            //  マスターのみを使用する。
            return this.m_logSearcher.QueryCount(text, info);
        }

        #endregion

        #region IAboutSearcherLucene の実装

        /// <summary>
        /// フィールド単位のTerm情報とドキュメント数を取得します。
        /// </summary>
        /// <param name="option">頻度情報取得オプション</param>
        /// <returns>フィールド単位のTerm情報とドキュメント数の格納クラスのリスト</returns>
        public virtual List<FrequencyData> GetFrequencyData(FrequencyDataOption option)
        {
            //  マスターのみを使用する。
            IAboutSearcherLucene searcher = this.m_logSearcher as IAboutSearcherLucene;
            // A log searcher without IAboutSearcherLucene yields an empty list here and in the two
            // methods below, rather than an exception.
            if (searcher == null)
            {
                return new List<FrequencyData>();
            }
            return searcher.GetFrequencyData(option);
        }

        /// <summary>
        /// 対象のドキュメントから、フィールドの情報を取得する。
        /// </summary>
        /// <param name="documentNumber">ドキュメント番号</param>
        /// <param name="field">フィールド名</param>
        /// <returns>Term情報とドキュメント数構造体のリスト</returns>
        public virtual List<FrequencyData> GetFrequencyDataByDocument(int documentNumber, string field)
        {
            //  マスターのみを使用する。
            IAboutSearcherLucene searcher = this.m_logSearcher as IAboutSearcherLucene;
            if (searcher == null)
            {
                return new List<FrequencyData>();
            }
            return searcher.GetFrequencyDataByDocument(documentNumber, field);
        }

        /// <summary>
        /// ドキュメント番号の情報をフィールドとTermによって、検索し、ドキュメントのリストとして返します。
        /// </summary>
        /// <param name="term">逆引き対象のterm</param>
        /// <param name="field">フィールド名</param>
        /// <returns>条件にヒットしたドキュメントのリスト</returns>
        public virtual List<int> GetDocNumberListByTerm(string term, string field)
        {
            //  マスターのみを使用する。
            IAboutSearcherLucene searcher = this.m_logSearcher as IAboutSearcherLucene;
            if (searcher == null)
            {
                return new List<int>();
            }
            return searcher.GetDocNumberListByTerm(term, field);
        }

        #endregion

        #region IAboutSearcher2 メンバー

        /// <summary>
        /// LuceneのサーチメソッドのTopDocsを返します。
        /// </summary>
        public virtual TopDocs Search(Query query, Filter filter, int start, Sort sort)
        {
            //  マスターのみを使用する。
            IAboutSearcher2 searcher = this.m_logSearcher as IAboutSearcher2;
            // A log searcher without IAboutSearcher2 makes both Search overloads and Doc return
            // null.
            if (searcher == null)
            {
                return null;
            }
            return searcher.Search(query, filter, start, sort);
        }

        /// <summary>
        /// LuceneのサーチメソッドのTopDocsを返します。
        /// </summary>
        public virtual TopDocs Search(Query query, Filter filter, int start)
        {
            //  マスターのみを使用する。
            IAboutSearcher2 searcher = this.m_logSearcher as IAboutSearcher2;
            if (searcher == null)
            {
                return null;
            }
            return searcher.Search(query, filter, start);
        }

        /// <summary>
        /// ドキュメント情報を返します。
        /// </summary>
        public virtual Document Doc(int number)
        {
            //  マスターのみを使用する。
            IAboutSearcher2 searcher = this.m_logSearcher as IAboutSearcher2;
            if (searcher == null)
            {
                return null;
            }
            return searcher.Doc(number);
        }

        /// <summary>
        /// クローズ処理を行います。
        /// </summary>
        public virtual void Close()
        {
            //  マスターのみを使用する。
            IAboutSearcher2 searcher = this.m_logSearcher as IAboutSearcher2;
            // Close reaches only the log searcher, and only when it implements IAboutSearcher2.
            if (searcher == null)
            {
                return;
            }
            searcher.Close();
        }
        
        #endregion
    }
}
