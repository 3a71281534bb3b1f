/*
 * Turns search results or ready-made document lists into aggregated data by running them through a
 * chain of aggregators that are built from the worker's settings. Initialize stores the config
 * manager and setting and then creates the aggregators, so it must run before any StartAggregation
 * overload. Document input is drained from each searcher's paged results and merged into one list.
 * Each document is then flattened into a field-name/value AggregationData. The list passes through
 * every aggregator in configured order, and StartAggregationSub wraps the output in an
 * AggregationResult, adding the pre-aggregation list when withBaseLog is set.
 */
using System;
using System.Collections.Generic;

namespace AboutAggregator
{
    public class AggregationWorker : AboutPlugin.IAboutAggregationWorker, IDisposable
    {
        private string m_workerName;
        private AboutPlugin.IAboutConfigManager m_configManager;
        private AboutPlugin.AggregationWorkerSetting m_aggregationSetting;
        /// <summary>
        /// Aggregators in the order their settings appear; this order is also the order in which
        /// ExecuteAggregations chains them.
        /// </summary>
        private List<AboutPlugin.IAboutAggregator> m_aggregators;

        /// <summary>
        /// ワーカー名を取得します。
        /// </summary>
        public string Name 
        { 
            get 
            { 
                return m_workerName; 
            } 
        }

        /// <summary>
        /// 初期化処理を実行します。
        /// </summary>
        /// <param name="configManager">設定管理機能のインスタンス</param>
        /// <param name="setting">設定</param>
        public void Initialize(AboutPlugin.IAboutConfigManager configManager, AboutPlugin.AggregationWorkerSetting setting)
        {
            // Both fields must be assigned before CreateAggregatorInstances runs, because it
            // checks them and throws if either is null.
            m_configManager = configManager;
            m_workerName = setting.Name;
            m_aggregationSetting = setting;
            CreateAggregatorInstances();
        }

        /// <summary>
        /// 文書集計機能のインスタンスを生成します。
        /// </summary>
        private void CreateAggregatorInstances()
        {
            
            // The error message gains one extra line for each missing dependency, so if both are
            // null the exception text carries both reasons.
            if (m_aggregationSetting == null || m_configManager == null)
            {
                string strErrMsg = "コマンド処理機能が初期化できません。";
                if (m_aggregationSetting == null)
                {
                    strErrMsg += "\r\n設定が不正です。";
                }
                if (m_configManager == null)
                {
                    strErrMsg += "\r\n設定管理機能が使用できません。";
                }
                throw new Exception(strErrMsg);
            }

            // A new list replaces any earlier one, so calling Initialize again rebuilds the
            // aggregator chain from scratch.
            m_aggregators = new List<AboutPlugin.IAboutAggregator>();

            foreach (AboutPlugin.AggregatorSetting setting in m_aggregationSetting.AggregationSettings)
            {
                // When the factory returns null for a setting, that setting is skipped without an
                // error and the chain simply has one stage fewer.
                AboutPlugin.IAboutAggregator instance = AggregationFunction.CreateAggregatorInstance(setting);
                if (instance != null)
                {
                    // Each aggregator is initialized before it is added, so every entry in
                    // m_aggregators has already received the config manager and its own setting.
                    instance.Initialize(m_configManager, setting);
                    m_aggregators.Add(instance);
                }
            }
        }

        /// <summary>
        /// コマンド処理を実行します。
        /// </summary>
        /// <param name="searcher">検索結果</param>
        /// <param name="withBaseLog">基準文書リストを含める</param>
        /// <returns>集計結果</returns>
        public AboutPlugin.AggregationResult StartAggregation(AboutPlugin.IAboutSearcher searcher, bool withBaseLog)
        {
            // Wraps the single searcher in a one-element list so that both overloads share the
            // same document-gathering path.
            List<AboutPlugin.IAboutSearcher> searchers = new List<AboutPlugin.IAboutSearcher>();
            searchers.Add(searcher);
            return StartAggregation(searchers, withBaseLog);
        }

        /// <summary>
        /// コマンド処理を実行します。
        /// </summary>
        /// <param name="searchers">検索結果リスト</param>
        /// <param name="withBaseLog">基準文書リストを含める</param>
        /// <returns>集計結果</returns>
        public AboutPlugin.AggregationResult StartAggregation(List<AboutPlugin.IAboutSearcher> searchers, bool withBaseLog)
        {
            List<AboutPlugin.IAboutDocument> baseData = GetTargetDocuments(searchers);
            List<AboutPlugin.AggregationData> aggregationDataList = CreateAggregationDataList(baseData);
            // No dynamic option is passed here; aggregators receive string.Empty.
            return StartAggregationSub(aggregationDataList, withBaseLog, string.Empty);
        }

        /// <summary>
        /// 集計処理を開始する。
        /// </summary>
        /// <param name="docs">文書リスト</param>
        /// <returns>集計結果</returns>
        public AboutPlugin.AggregationResult StartAggregation(List<AboutPlugin.IAboutDocument> docs)
        {
            // Skips the searcher stage entirely, and the base list is never included in the
            // result.
            List<AboutPlugin.AggregationData> aggregationDataList = CreateAggregationDataList(docs);
            return StartAggregationSub(aggregationDataList, false, string.Empty);
        }

        /// <summary>
        /// 実際の集計機能実行
        /// </summary>
        /// <param name="dataList">前段処理で取得したデータリスト</param>
        /// <param name="withBaseLog">集計前データを含めるかどうか</param>
        /// <param name="option">動的オプション</param>
        /// <returns>集計後データ</returns>
        private AboutPlugin.AggregationResult StartAggregationSub(List<AboutPlugin.AggregationData> dataList, bool withBaseLog, string option)
        {
            AboutPlugin.AggregationResult result = new AboutPlugin.AggregationResult();
            result.DataList = ExecuteAggregations(dataList, option);
            if (withBaseLog)
            {
                // Otherwise BaseDataList is left as the new AggregationResult initializes it.
                result.BaseDataList = dataList;
            }

            return result;
        }

        /// <summary>
        /// 検索機能にて取得した文書リストを取得する。
        /// </summary>
        /// <param name="searchers">検索機能のインスタンス</param>
        /// <returns>取得した文書リスト</returns>
        /// <remarks>複数の文書リストをマージする</remarks>
        private List<AboutPlugin.IAboutDocument> GetTargetDocuments(List<AboutPlugin.IAboutSearcher> searchers)
        {
            List<AboutPlugin.IAboutDocument> baseDocs = new List<AboutPlugin.IAboutDocument>();

            foreach (AboutPlugin.IAboutSearcher searcher in searchers)
            {
                // Each searcher is wrapped in a fresh IndexQuerier that uses the worker's shared
                // SearcherSetting. If that setting is null, every searcher is skipped and the
                // result is an empty list.
                AboutPlugin.IAboutAggregationSearcher aggregateSearcher = GetSearcher(m_aggregationSetting.SearcherSetting, searcher);
                if (aggregateSearcher == null)
                {
                    continue;
                }

                List<AboutPlugin.IAboutDocument> nextDocuments = null;

                // Only a null page ends the loop; an empty list is appended and fetching
                // continues. For example, pages of 10, 5 and then null give 15 documents.
                while (true)
                {
                    nextDocuments = aggregateSearcher.GetNextDocuments();
                    if (nextDocuments == null)
                    {
                        break;
                    }

                    baseDocs.AddRange(nextDocuments);
                }
            }

            return baseDocs;
        }

        /// <summary>
        /// 文書集計機能を実行します。
        /// </summary>
        /// <param name="data">集計対象のデータ</param>
        /// <param name="option">任意オプション</param>
        /// <returns>集計結果</returns>
        private List<AboutPlugin.AggregationData> ExecuteAggregations(List<AboutPlugin.AggregationData> data, string option)
        {
            List<AboutPlugin.AggregationData> dataList = data;
            foreach (AboutPlugin.IAboutAggregator aggregator in m_aggregators)
            {
                // Each stage consumes the previous stage's output, so with aggregators A then B
                // the result is B(A(data)). With no aggregators the input list is returned as is.
                dataList = aggregator.ExecuteAggregations(dataList, option);
            }
            return dataList;
        }

        /// <summary>
        /// 集計対象の文書リストから集計データリストを作成する。
        /// </summary>
        /// <param name="docs">文書リスト</param>
        /// <returns>集計対象データリスト</returns>
        private List<AboutPlugin.AggregationData> CreateAggregationDataList(List<AboutPlugin.IAboutDocument> docs)
        {
            List<AboutPlugin.AggregationData> aggregationDataList = new List<AboutPlugin.AggregationData>();
            // A null input yields an empty list rather than null, so the aggregators always
            // receive a list on this path.
            if (docs == null)
            {
                return aggregationDataList;
            }

            if (docs.Count > 0)
            {
                foreach (AboutPlugin.IAboutDocument doc in docs)
                {
                    AboutPlugin.AggregationData aggregationData = new AboutPlugin.AggregationData();
                    List<AboutPlugin.IAboutField> fields = doc.Fields;
                    foreach (AboutPlugin.IAboutField field in fields)
                    {
                        // One entry per field, keyed by field name, with the value taken from
                        // doc.Get for that name.
                        aggregationData.Add(field.Name, doc.Get(field.Name));
                    }

                    aggregationDataList.Add(aggregationData);
                }
            }

            return aggregationDataList;
        }

        /// <summary>
        /// 検索機能の準備を行います。
        /// </summary>
        /// <param name="setting">指定された検索設定</param>
        /// <param name="searcher">検索結果</param>
        /// <returns>検索結果</returns>
        private AboutPlugin.IAboutAggregationSearcher GetSearcher(AboutPlugin.AggregationSearcherSetting setting, AboutPlugin.IAboutSearcher searcher)
        {
            if (setting == null)
            {
                return null;
            }

            // The querier is created first but is only initialized after the SearchCondition check
            // below, so a missing condition throws before any search state is stocked.
            AboutAggregator.Search.IndexQuerier searchInstance = new AboutAggregator.Search.IndexQuerier();

            if (setting.SearchCondition == null)
            {
                throw new Exception("検索機能で検索設定が指定されていません。");
            }

            searchInstance.Initialize(m_configManager, setting);
            // Stores the incoming results in the querier so that GetNextDocuments can later page
            // through them.
            searchInstance.StockResult(searcher);

            return searchInstance;
        }

        /// <summary>
        /// リソースを開放する。
        /// </summary>
        public void Dispose()
        {
            // Any exception raised while disposing is swallowed by the empty catch. Aggregators
            // after the failing one are then not disposed, and the list is not cleared.
            try
            {
                if (m_aggregators != null)
                {
                    foreach (AboutPlugin.IAboutAggregator aggregator in m_aggregators)
                    {
                        if (aggregator != null)
                        {
                            ((IDisposable)aggregator).Dispose();
                        }
                    }
                    m_aggregators.Clear();
                    // Setting the list to null makes a second Dispose call a no-op.
                    m_aggregators = null;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// コマンド処理を実行します
        /// </summary>
        /// <param name="option">動的オプション</param>
        /// <returns>集計データ</returns>
        public AboutPlugin.AggregationResult StartAggregation(string option)
        {
            // Passes a null data list, so the first aggregator receives null instead of documents
            // and must work from the option alone.
            return StartAggregationSub(null, false, option);
        }
    }
}
