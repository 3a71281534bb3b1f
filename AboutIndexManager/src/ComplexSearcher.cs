/*
 * Answers searches over a log index joined with master indexes by building MQL text for
 * AboutQuery.ComplexSearcher. Construction registers the log searcher and one searcher per master
 * manager as named sources, and maps each searched field to the first index listing it, log index
 * first. Query uses MqlQuery if configured; otherwise, for Lucene input, it parses the text, files
 * each clause under the source owning its field, and renders a root block plus one join clause per
 * master. Results are wrapped so Get prefixes mapped field names with their source name; term,
 * count and raw Lucene calls go straight to the log searcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using Lucene.Net.Search;
using Lucene.Net.QueryParsers;
using Lucene.Net.Documents;
using Lucene.Net.Analysis;
using AboutAnalyzer;
using AboutPlugin ;
using AboutUtil ;

namespace AboutIndexManager
{
    /// <summary>
    /// Only Query uses the joined search; the other public members forward to the log searcher, and
    /// those going through a cast interface return an empty list, null or nothing when the cast
    /// fails.
    /// </summary>
    public class ComplexSearcher : IAboutSearcher, IAboutSearcherLucene, IAboutSearcher2
    {
        /// <summary>
        /// logデータ源のサーチャ
        /// </summary>
        protected IAboutSearcher m_logSearcher;
        /// <summary>
        /// データ源を指定するフィールド名のディクショナリ
        /// </summary>
        protected Dictionary<String, String> m_dataSourceFields;
        /// <summary>
        /// コンプレックスサーチャーの設定
        /// </summary>
        protected ComplexIndexManagerSettings m_settings;
        /// <summary>
        /// Holds the log source and every master source under their names; Query returns null while
        /// this is unset.
        /// </summary>
        protected AboutQuery.ComplexSearcher m_complexSearcher;
        protected IAboutConfigManager m_configManager;
        private Int32 m_rows;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComplexSearcher(IAboutIndexManager rootIndexManager, Dictionary<String, IAboutIndexManager> masterIndexManagers, IAboutConfigManager configManager, ComplexIndexManagerSettings settings, String path)
        {
            CreateComplexSearcher( rootIndexManager,  masterIndexManagers,  configManager,  settings,  path, 0);
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ComplexSearcher(IAboutIndexManager rootIndexManager, Dictionary<String, IAboutIndexManager> masterIndexManagers, IAboutConfigManager configManager, ComplexIndexManagerSettings settings, String path, Int32 rows)
        {
            CreateComplexSearcher(rootIndexManager, masterIndexManagers, configManager, settings, path, rows);
        }

        /// <summary>
        /// The log searcher is registered under LogIndex.Name and masters under their dictionary
        /// keys, while the generated MQL names masters by RelationIndex.Name, so the MQL only
        /// refers to registered sources when keys and configured names agree. The field map is
        /// filled log index first, then masters in configuration order.
        /// </summary>
        protected void CreateComplexSearcher(IAboutIndexManager logIndexManager, Dictionary<String, IAboutIndexManager> masterIndexManagers, IAboutConfigManager configManager, ComplexIndexManagerSettings settings, String path, Int32 rows)
        {
            LogWriter.Write(LogLevel.Debug, "CreateComplexSearcher Start", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            
            this.m_settings = settings;
            // Writes into the caller's settings object; this default becomes the QueryParser's
            // default field, so a bare term is parsed with field text and routed by that field
            // name.
            if (string.IsNullOrEmpty(this.m_settings.ComplexSetting.LogIndex.DefaultField))
            {
                this.m_settings.ComplexSetting.LogIndex.DefaultField = "text";
            }
            this.m_rows = rows;
            this.m_configManager = configManager;

            // AboutQuryのコンプレックスのサーチャー
            m_complexSearcher = new AboutQuery.ComplexSearcher();

            // rootのサーチャーをロードする。
            if (this.m_logSearcher == null)
            {
                // A log searcher that is already assigned is kept rather than replaced.
                this.m_logSearcher = logIndexManager.CreateSearcher();
            }
            m_complexSearcher.AddDataSource(this.m_settings.ComplexSetting.LogIndex.Name, this.m_logSearcher);

            // masterのインデックスマネージャからサーチャーを作成してデータ源に追加する。
            foreach (KeyValuePair<String, IAboutIndexManager> item in masterIndexManagers)
            {
                // Each master manager creates a fresh searcher, registered under its dictionary
                // key; no field of this class keeps it.
                m_complexSearcher.AddDataSource(item.Key, item.Value.CreateSearcher());
            }

            // 指定されたフィールド名から、どのデータ源を対象とするかを引くことができるディクショナリを作成する。
            this.m_dataSourceFields = new Dictionary<String, String>();

            // rootの検索対象フィールド
            this.AddDataSourceField(this.m_settings.ComplexSetting.LogIndex, this.m_dataSourceFields);
            
            // masterの検索対象フィールド
            foreach (RelationIndex item in this.m_settings.ComplexSetting.Indexes)
            {
                this.AddDataSourceField(item, this.m_dataSourceFields);
            }

            LogWriter.Write(LogLevel.Debug, "CreateComplexSearcher End", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 指定されたインデックス情報の検索対象フィールドを用いて、ディクショナリを編集する。
        /// </summary>
        private void AddDataSourceField(RelationIndex rIndex, Dictionary<String, String> dataSourceFields)
        {
            // A field already mapped keeps its source: if the log index and a master both list
            // "date", the map resolves "date" to the log index's name. Duplicate names inside one
            // list are skipped the same way.
            foreach (SearchedField item in rIndex.SearchedFields)
            {
                if (dataSourceFields.ContainsKey(item.Name) == false)
                {
                    dataSourceFields.Add(item.Name, rIndex.Name);
                }
            }
        }

        #region 未完成

        /// <summary>
        /// Luceneクエリテーブルを受け取り、それを分割してMQLにする。
        /// </summary>
        protected virtual String CreateMQL(ComplexSetting settings, Dictionary<String, List<LuceneQuerySet>> queryTable)
        {
            // Example: log source "log" with one clause text:a, one master "m" with no clauses and
            // no JoinTerm gives "$log{ (text:a) } LEFT OUTER JOIN m ON log.id = m.mid" when its
            // mapping is Name log, Field id, OwnField mid. Every configured name needs an entry in
            // queryTable, which ParseLuceneQuery provides; otherwise the lookup throws
            // KeyNotFoundException.
            String returnValue = String.Empty;

            // ルートのインデックスマネージャの名前を取得し、ルートのデータ源を設定する。
            String logSourceName = settings.LogIndex.Name;
            String qLog = MakeQueryFromQueryList(queryTable[logSourceName]);
            if (String.IsNullOrEmpty(qLog)==true)
            {
                // With no log conditions the root block becomes a match-all, e.g. "$log{ *:* }",
                // so it is never empty.
                qLog = "*:*";
            }
            returnValue =　"$" + logSourceName + "{ "+ qLog + " }";

            // Joinタームの条件文
            String joinTerm = String.Empty;

            foreach (RelationIndex item in settings.Indexes)
            {
                joinTerm = String.Empty;
                // Without a configured JoinTerm the choice depends only on whether the master
                // received any non-empty condition: one gives INNER JOIN, none gives LEFT OUTER
                // JOIN.
                if (String.IsNullOrEmpty(item.JoinTerm) == true)
                {
                    // INNER JOINかLEFT OUTER JOINかを決める
                    foreach (LuceneQuerySet q in queryTable[item.Name])
                    {
                        if (String.IsNullOrEmpty(q.Query) == false)
                        {
                            joinTerm = " INNER JOIN ";
                            break;
                        }
                    }
                    if (String.IsNullOrEmpty(joinTerm) == true)
                    {
                        joinTerm = " LEFT OUTER JOIN ";
                    }
                }
                else
                {
                    // A configured JoinTerm is used as written between single spaces, even when
                    // the master has no conditions.
                    joinTerm = " " + item.JoinTerm + " ";
                }
                returnValue += this.MakeMQLJoinTerm(item, this.MakeQueryFromQueryList(queryTable[item.Name]), joinTerm);
            }
           
            return returnValue;
        }
        /// <summary>
        /// インデックス情報と、JOIN演算子を受け取って,データ源作成とJOIN構文を作る。
        /// </summary>
        private String MakeMQLJoinTerm(RelationIndex rIndex, String query, String joinTerm)
        {
            // A master without conditions gets no WHERE block, only its source name and ON clause.
            String q = String.IsNullOrEmpty(query) ? "" : " WHERE { " + query + " }";
            // The left side names the mapped source and its field, the right side this master's
            // own field, e.g. Name log, Field id, OwnField mid on master m give " ON log.id =
            // m.mid".
            String onTerm = " ON " + rIndex.MappingDataSourceSetting.Name + "." + rIndex.MappingDataSourceSetting.Field + " = " + rIndex.Name + "." + rIndex.MappingDataSourceSetting.OwnField;
            return joinTerm + rIndex.Name + onTerm + q;
        }

        /// <summary>
        /// Each step wraps everything so far in parentheses, then adds the operator taken from the
        /// next clause's Occur. For clauses a, b (MUST), c (SHOULD) the result is ((a) AND b) OR c.
        /// The first clause's Occur is used only when it is MUST_NOT, which is written as (*:*) NOT
        /// the clause, and an empty list gives an empty string.
        /// </summary>
        private String MakeQueryFromQueryList(List<LuceneQuerySet> queryList)
        {
            String returnValue=String.Empty;
            Int32 i = 0;
            while (i < queryList.Count)
            {
                if (i == 0 && queryList[i].Occur == BooleanClause.Occur.MUST_NOT)
                {
                    // For example, a lone MUST_NOT clause text:a renders as ((*:*) NOT text:a),
                    // while a MUST_NOT in second place after a renders as ((a) NOT b).
                    returnValue = "(*:*) NOT ";
                }
                returnValue += queryList[i].Query;
                returnValue = "(" + returnValue + ")";
                i++;
                if (i < queryList.Count)
                {
                    if (queryList[i].Occur == BooleanClause.Occur.MUST)
                    {
                        returnValue += " AND ";
                    }
                    else if (queryList[i].Occur == BooleanClause.Occur.MUST_NOT)
                    {
                        returnValue += " NOT ";
                    }
                    else if (queryList[i].Occur == BooleanClause.Occur.SHOULD)
                    {
                        returnValue += " OR ";
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// 検索条件を持つ最初のmasterのデータ源名を返す。無ければログのデータ源名を返す。
        /// </summary>
        private String GetLeadingDataSourceName(ComplexSetting settings, Dictionary<String, List<LuceneQuerySet>> queryTable)
        {
            // Masters are checked in configuration order and only a non-empty clause text counts;
            // with masters A and B where only B has conditions, the result is B.
            foreach (RelationIndex item in settings.Indexes)
            {
                foreach (LuceneQuerySet q in queryTable[item.Name])
                {
                    if (String.IsNullOrEmpty(q.Query) == false)
                    {
                        return item.Name;
                    }
                }
            }
            return settings.LogIndex.Name;
        }

        /// <summary>
        /// Luceneのクエリを解析するメソッド。解析に失敗した場合は、Rootに突っ込む。
        /// </summary>
        private Dictionary<String, List<LuceneQuerySet>> ParseLuceneQuery(ComplexSetting settings, String lQuery)
        {
            LogWriter.Write(LogLevel.Debug, "ParseLuceneQuery Start", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            // An empty list is created for every configured source before parsing, so later
            // lookups by name succeed; a master sharing the log index's name, or two masters
            // sharing one, makes Add throw ArgumentException.
            Dictionary<String, List<LuceneQuerySet>> returnValue = new Dictionary<string, List<ComplexSearcher.LuceneQuerySet>>();
            // ログ側のリストをディクショナリに追加
            returnValue.Add(settings.LogIndex.Name, new List<LuceneQuerySet>());
            // masterを走査し各リストをディクショナリに追加
            foreach (RelationIndex item in settings.Indexes)
            {
                returnValue.Add(item.Name, new List<LuceneQuerySet>());
            }

            try
            {
                // テキスト形式をクエリオブジェクトに変更する。
                QueryParser qp = new QueryParser(settings.LogIndex.DefaultField, new AboutAnalyzer.SimpleAnalyzer(null));
                // With AND as default, terms written side by side become MUST clauses and are
                // joined with AND when rendered.
                qp.SetDefaultOperator(QueryParser.AND_OPERATOR);
                // Only ParseException is caught below; other exceptions leave this method, and
                // because Query calls CreateMQLQuery outside its try block, they leave Query too.
                Query query = qp.Parse(lQuery);

                // 再帰処理を始める。
                this.ParseLuceneQuery(settings, returnValue, query, BooleanClause.Occur.SHOULD);
            }
            catch (ParseException e)
            {
                LogWriter.WriteException("LuceneQuery(" + lQuery + ")の解析に失敗しました。ログのデータ源にそのまま渡します。", e, String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                // The unparsed text becomes the only log clause, so the MQL is "$log{ (<raw text>)
                // }" followed by master joins without WHERE blocks.
                returnValue[settings.LogIndex.Name].Add(new LuceneQuerySet( lQuery, BooleanClause.Occur.SHOULD));
            }
            LogWriter.Write(LogLevel.Debug, "ParseLuceneQuery End", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            return returnValue;
        }

        /// <summary>
        /// Luceneのクエリを解析する再帰メソッド。子要素がBooleanのQueryなら再起する。
        /// １つのクエリを分解していくことになるので、クエリの情報を持つデータをテーブルにして検索対象データ源が
        /// 複数あって良いようにする。
        /// </summary>
        private void ParseLuceneQuery(ComplexSetting settings, Dictionary<String, List<LuceneQuerySet>> data, Query query, BooleanClause.Occur tmpOccur)
        {
            // The top-level call passes SHOULD. Only the whole query reaches the BooleanQuery branch;
            // ParseBooleanQuery joins a parenthesised group into one condition per source, with the
            // group's Occur.
            BooleanClause.Occur occur = (tmpOccur == null) ? BooleanClause.Occur.SHOULD : tmpOccur;

            // A match-all query always goes to the log source, whatever its Occur.
            if (query is MatchAllDocsQuery)
            {
                data[settings.LogIndex.Name].Add(new LuceneQuerySet(query.ToString(), occur));
            }
            else if (query is BooleanQuery)
            {
                ParseBooleanQuery(settings, data, query as BooleanQuery);
            }
            else if (query is TermQuery)
            {
                // The clause text is Lucene's ToString form, e.g. title:abc, filed under the
                // source that lists the field title.
                PourQueryIntoQueryTable(settings, data, query.ToString(), (query as TermQuery).GetTerm().Field(), occur);
            }
            else if (query is TermRangeQuery)
            {
                TermRangeQuery q = query as TermRangeQuery;
                String field=q.GetField();
                // Only included bounds are kept and the result always uses inclusive brackets:
                // date:[20100101 TO 20101231] becomes date:["20100101" TO "20101231"], while
                // date:{20100101 TO 20101231} becomes date:["" TO ""].
                String upper = (q.IncludesUpper() == true) ? q.GetUpperTerm() : String.Empty;
                String lower = (q.IncludesLower() == true) ? q.GetLowerTerm() : String.Empty;
                String tquery = q.GetField() + ":[\"" + lower + "\" TO \"" + upper + "\"]";
                PourQueryIntoQueryTable(settings, data, tquery, field, occur);
            }
            else
            {

                // MultiTermQueryはTermRangeQueryの親
                // ConstantScoreQueryはTermRangeQueryを含む子要素を持つ。
                String str = query.ToString();
                // Any other type, such as a phrase, prefix or wildcard query, goes to the log
                // source as its ToString text and is logged at Error level.
                LogWriter.Write(LogLevel.Error, "対応していないLuceneQuery(" + str + ")が投げられました。ログのデータ源にそのまま渡します", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                data[settings.LogIndex.Name].Add(new LuceneQuerySet(str, occur));
            }
        }

        /// <summary>
        /// BooleanQueryを分解する。BooleanQueryの内部要素で再帰する。
        /// </summary>
        private void ParseBooleanQuery(ComplexSetting settings, Dictionary<String, List<LuceneQuerySet>> data, BooleanQuery bq)
        {
            // Clauses keep their order within each source's list. A parenthesised group is split
            // by source on its own, then each source's part is rendered and stored as one clause
            // with the group's Occur: a required group (m:x OR m:y), with field m owned by master
            // M, adds "((m:x) OR m:y)" to M as one MUST clause.
            foreach (BooleanClause item in bq.GetClauses())
            {
                Query q = item.GetQuery();
                // 括弧の中は別に分解し、データ源ごとに1つの条件として括弧のOccurで格納する。
                if (q is BooleanQuery)
                {
                    // The group table has the same source names as data, so routing inside the
                    // group finds every key.
                    Dictionary<String, List<LuceneQuerySet>> group = data.Keys.ToDictionary(key => key, key => new List<LuceneQuerySet>());
                    ParseBooleanQuery(settings, group, q as BooleanQuery);
                    foreach (KeyValuePair<String, List<LuceneQuerySet>> part in group.Where(part => part.Value.Count > 0))
                    {
                        data[part.Key].Add(new LuceneQuerySet(MakeQueryFromQueryList(part.Value), item.GetOccur()));
                    }
                    continue;
                }
                ParseLuceneQuery(settings, data, q, item.GetOccur());
            }
        }

        /// <summary>
        /// Lookup order is the log index first, then masters in configuration order, stopping at
        /// the first that lists the field; a field listed nowhere also goes to the log source. This
        /// matches the first-wins order of m_dataSourceFields.
        /// </summary>
        private void PourQueryIntoQueryTable(ComplexSetting settings, Dictionary<String, List<LuceneQuerySet>> data, String query, String field, BooleanClause.Occur occur)
        {
            Boolean success = this.PourQueryIntoQueryTable(settings.LogIndex, data, query, field, occur);
            foreach (RelationIndex item in settings.Indexes)
            {
                if (success == true)
                {
                    break;
                }
                success = this.PourQueryIntoQueryTable(item, data, query, field, occur);
            }
            if (success == false)
            {
                data[settings.LogIndex.Name].Add(new LuceneQuerySet(query, occur));
            }
        }

        private Boolean PourQueryIntoQueryTable(RelationIndex item, Dictionary<String, List<LuceneQuerySet>> data, String query, String field, BooleanClause.Occur occur)
        {
            foreach (var serField in item.SearchedFields)
            {
                // String.Equals here is ordinal and case-sensitive, so Title and title are
                // different fields.
                if (String.Equals(serField.Name, field) == true)
                {
                    data[item.Name].Add(new LuceneQuerySet(query, occur));
                    return true;
                }

            }
            return false;
        }
        #endregion

        #region IAboutSearcher メンバー

        /// <summary>
        /// A configured MqlQuery wins and the incoming text is not used at all; with no MqlQuery
        /// and a BaseQueryType other than Lucene, the result is an empty string.
        /// </summary>
        protected virtual String CreateMQLQuery(ComplexIndexManagerSettings settings, String query)
        {
            LogWriter.Write(LogLevel.Debug, "CreateMQLQuery Start", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            String mql = String.Empty;
            if (string.IsNullOrEmpty(settings.MqlQuery) == false)
            {
                mql = settings.MqlQuery;
            }
            else if (settings.BaseQueryType == BaseQueryType.Lucene)
            {
                Dictionary<String, List<LuceneQuerySet>> queryTable;
                queryTable = this.ParseLuceneQuery(settings.ComplexSetting, query);
                mql = this.CreateMQL(settings.ComplexSetting, queryTable);
            }

            LogWriter.Write(LogLevel.Debug, "CreateMQLQuery End", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            return mql;
        }


        private void PrepaerQuery()
        { }

        /// <summary>
        /// Returns null when m_complexSearcher is unset or when the AboutQuery search throws;
        /// sortText and reverse are passed through unchanged.
        /// </summary>
        public virtual IAboutResponse Query(String text, String sortText, Boolean reverse)
        {
            LogWriter.Write(LogLevel.Debug, "Query Start", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            IAboutResponse returnValue = null;
            if (this.m_complexSearcher == null)
            {
                LogWriter.Write(LogLevel.Error, "コンプレックスサーチャーが存在しません。 ",  String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                return null;
            }
            // AboutQueryに投げるMQLを作成する。
            System.Diagnostics.Stopwatch sw=System.Diagnostics.Stopwatch.StartNew();
            String mql = this.CreateMQLQuery(this.m_settings, text);
            sw.Stop();
            // IsOutputStopWatch only lifts these timing and MQL messages from Debug to Error
            // level.
            LogWriter.Write((this.m_settings.IsOutputStopWatch == false) ? LogLevel.Debug : LogLevel.Error, "CreateMQLQuery,Stopwatch:" + sw.Elapsed.ToString(), String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            LogWriter.Write((this.m_settings.IsOutputStopWatch == false) ? LogLevel.Debug : LogLevel.Error, "MQL :(" + mql + ")", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            try
            {
                System.Diagnostics.Stopwatch sw2=System.Diagnostics.Stopwatch.StartNew();
                returnValue = this.m_complexSearcher.Query(mql, sortText, reverse);
                sw2.Stop();

                System.Diagnostics.Stopwatch sw3=System.Diagnostics.Stopwatch.StartNew();
                // If this wrapper throws, the catch below leaves returnValue holding the unwrapped
                // response, which is then returned.
                returnValue=new ComplexResponseLapper(returnValue, this.m_dataSourceFields);
                sw3.Stop();

                LogWriter.Write((this.m_settings.IsOutputStopWatch == false) ? LogLevel.Debug : LogLevel.Error, "ComplexSearcher.Query,Stopwatch:" + sw2.Elapsed.ToString(), String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
                LogWriter.Write((this.m_settings.IsOutputStopWatch == false) ? LogLevel.Debug : LogLevel.Error, "ComplexSearcher.Query,Stopwatch2:" + sw3.Elapsed.ToString(), String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            }
            catch (Exception e)
            {
                LogWriter.WriteException("AboutQuery Error MQL:(" + mql + ")", e, String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));
            }
            LogWriter.Write(LogLevel.Debug, "Query End", String.Format("{0}.{1}", MethodInfo.GetCurrentMethod().DeclaringType.FullName, MethodInfo.GetCurrentMethod().Name));

            return returnValue;
        }

        public virtual QueryCountTable QueryCount(string text, QueryCounter info)
        {
            // The raw text goes to the log searcher; it is not turned into MQL and masters are not
            // consulted.
            return this.m_logSearcher.QueryCount(text, info);
        }

        #endregion
        #region IAboutSearcherTerm メンバー

        public virtual List<FrequencyData> GetFrequencyData(FrequencyDataOption option)
        {
            // Frequency and term lookups come from the log index only; a log searcher without
            // IAboutSearcherLucene yields an empty list.
            IAboutSearcherLucene numDocSource = this.m_logSearcher as IAboutSearcherLucene;
            if (numDocSource == null)
            {
                return new List<FrequencyData>();
            }
            return numDocSource.GetFrequencyData(option);
        }
        public virtual List<FrequencyData> GetFrequencyDataByDocument(Int32 documentNumber, String field)
        {
            IAboutSearcherLucene numDocSource = this.m_logSearcher as IAboutSearcherLucene;
            if (numDocSource == null)
            {
                return new List<FrequencyData>();
            }
            return numDocSource.GetFrequencyDataByDocument(documentNumber, field);
        }

        public virtual List<Int32> GetDocNumberListByTerm(string term, string field)
        {
            IAboutSearcherLucene numDocSource = this.m_logSearcher as IAboutSearcherLucene;
            if (numDocSource == null)
            {
                return new List<Int32>();
            }
            return numDocSource.GetDocNumberListByTerm(term, field);
        }
        #endregion
        #region IAboutSearcher2 メンバー

        public virtual TopDocs Search(Query query, Filter filter, int start, Sort sort)
        {
            // Searches run directly on the log index with the given Lucene Query; the result is
            // null when the log searcher lacks IAboutSearcher2.
            IAboutSearcher2 numDocSource = this.m_logSearcher as IAboutSearcher2;
            if (numDocSource == null)
            {
                return null;
            }
            return numDocSource.Search(query, filter, start, sort);
        }

        public virtual TopDocs Search(Query query, Filter filter, int start)
        {
            IAboutSearcher2 numDocSource = this.m_logSearcher as IAboutSearcher2;
            if (numDocSource == null)
            {
                return null;
            }
            return numDocSource.Search(query, filter, start);
        }

        public virtual Document Doc(int number)
        {
            IAboutSearcher2 numDocSource = this.m_logSearcher as IAboutSearcher2;
            if (numDocSource == null)
            {
                return null;
            }
            return numDocSource.Doc(number);
        }
        
        public virtual void Close()
        {
            // Closes only the log searcher; the master searchers registered in
            // CreateComplexSearcher are not closed by this method.
            IAboutSearcher2 numDocSource = this.m_logSearcher as IAboutSearcher2;
            if (numDocSource == null)
            {
                return;
            }
            numDocSource.Close();
        }

        #endregion
        /// <summary>
        /// Rootにわたすクエリ情報を格納するクラス
        /// </summary>
        protected class LuceneQuerySet
        {
            /// <summary>
            /// Clause text in Lucene syntax; when a list is rendered, Occur chooses the operator
            /// placed before this text.
            /// </summary>
            public String Query;
            public BooleanClause.Occur Occur;

            public LuceneQuerySet(String query, BooleanClause.Occur occur)
            {
                this.Query = query;
                this.Occur = occur;
            }
        }

        /// <summary>
        /// Complexサーチャーが返却するレスポンスのラッパー
        /// Masterのフレーズフレーズインデックスをフィールド名"YYYY-MM-dd-hh-mm-フレーズ"ではなく,
        /// "フレーズインデックス名.YYYY-MM-dd-hh-mm-フレーズ"で返す。
        /// </summary>
        public class ComplexResponseLapper : IAboutResponse
        {
            private IAboutResponse m_response;
            private List<IAboutDocument> m_documents;
            private Dictionary<String, String> m_dataSourceFieldDic;
            /// <summary>
            /// Starts at 0 rather than the inner response's StartIndex; the getter reports the
            /// value last set through this wrapper.
            /// </summary>
            private Int32 m_startIndex=0;

            public ComplexResponseLapper(IAboutResponse response, Dictionary<String, String> dataSourceFieldDic)
            {
                this.m_response = response;
                // 専門機関名.YYYY-MM-dd-hh-mm-フレーズ　ではなく
                // YYYY-MM-dd-hh-mm-フレーズ がキーのディクショナリ
                this.m_dataSourceFieldDic =dataSourceFieldDic;
                ReloadDocuments();
            }
            private void ReloadDocuments()
            {
                // Builds a new list of wrappers each time, so a list obtained from Documents
                // earlier is not updated; a null inner response throws NullReferenceException
                // here.
                this.m_documents = new List<IAboutDocument>();
                foreach (var item in this.m_response.Documents)
                {
                    this.m_documents.Add(new ComplexDocumentLapper(item, this.m_dataSourceFieldDic));
                }
            }

            #region IAboutResponse メンバー

            public virtual List<IAboutDocument> Documents { get { return this.m_documents; } }

            public virtual Int32 NumFound { get { return this.m_response.NumFound; } }

            public virtual Int32 StartIndex { get { return m_startIndex; }
                set
                { 
                    // The inner response gets the new index first, and the wrappers are then
                    // rebuilt from whatever its Documents returns afterwards.
                    this.m_response.StartIndex=m_startIndex=value;
                    ReloadDocuments();
                }
            }

            public virtual Int32 Status { get { return this.m_response.Status; } }

            public virtual Int32 QTime { get { return this.m_response.QTime; } }

            public virtual String QueryString { get { return this.m_response.QueryString; } }

            #endregion
        }

        /// <summary>
        /// Complexサーチャーが返却するドキュメントのラッパー。
        /// </summary>
        public class ComplexDocumentLapper : IAboutDocument
        {
            private IAboutDocument m_document;
            private Dictionary<String, String> m_dataSourceFieldDic;

            public ComplexDocumentLapper(IAboutDocument document, Dictionary<String, String> dataSourceFieldDic)
            {
                this.m_document = document;
                this.m_dataSourceFieldDic = dataSourceFieldDic;
            }

            #region IAboutDocument メンバー

            /// <summary>
            /// For example, if master "m" lists "phrase", Get("phrase") reads "m.phrase"; fields
            /// listed by the log index get the log index's name as prefix too, and unmapped names
            /// pass unchanged.
            /// </summary>
            public virtual String Get(string name)
            {
                // 指定されたフィールド名が、データ源選択用のフィールド名ディクショナリに含まれていたら、
                // データ源がつくので、targetのフレーズフレーズインデックス名がつくことになる。
                // データ源名を取得して、フィールド名に追加してコールする。
                if (this.m_dataSourceFieldDic.ContainsKey(name) == true)
                {
                    name = this.m_dataSourceFieldDic[name] + "." + name;
                }

                return this.m_document.Get(name);
            }

            public virtual List<IAboutField> Fields { get { return this.m_document.Fields; } }

            public virtual List<IAboutField> GetFields(string name)
            {
                // Unlike Get, field names here and in Fields reach the inner document without a
                // source prefix.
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
    }
}
