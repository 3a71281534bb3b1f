/*
 * Runs one index query and hands out its results page by page, optionally dropping documents that
 * fail configured narrow-down rules. Initialize stores the search setting and loads
 * IndexQuerierSetting, from the config object or through the config manager. StockResult builds
 * the query, adding any span condition, and keeps the response. GetNextDocuments is then called
 * repeatedly; each call moves the start index forward until it reaches NumFound, after which it
 * returns null. Rules combine by JoinType, either all or any, and each rule is checked by
 * IsMatchedNarrowDownRule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Text.RegularExpressions;

using AboutPlugin;

namespace AboutAggregator.Search
{
    public class IndexQuerier : IAboutAggregationSearcher, IDisposable
    {
        /// <summary>
        /// Null until StockResult runs and again after Dispose. GetNextDocuments returns null while
        /// it is null.
        /// </summary>
        private IAboutResponse m_response;
        private int m_nextStartIndex;
        private AggregationSearcherSetting m_searchSetting;
        /// <summary>
        /// Null when no config is given, the file is missing, or the cast fails. No filtering then
        /// happens.
        /// </summary>
        private IndexQuerierSetting m_indexQuerierSetting;
        private IAboutConfigManager m_configManager;

        #region IAboutSearcher メンバ
        /// <summary>
        /// 初期化を行います<br/>
        /// 初期化完了後、<strong>StockResult</strong>メソッドを呼び、検索を行います
        /// </summary>
        /// <param name="searchSetting">検索の設定。</param>
        public void Initialize(IAboutConfigManager configManager, AggregationSearcherSetting searchSetting)
        {
            // Reset so that a reinitialized instance starts from the first document.
            m_nextStartIndex = 0;
            m_searchSetting = searchSetting;
            m_configManager = configManager;

            // 個別設定の読み込み
            if (m_searchSetting != null && m_searchSetting.Config != null)
            {
                if (m_searchSetting.Config.ConfigObject == null)
                {
                    // 引数としてオブジェクトが渡されていなかった場合はファイルから読み込む
                    m_indexQuerierSetting = LoadConfig();
                }
                else
                {
                    // オブジェクトがしていされている場合はキャストして保持する
                    m_indexQuerierSetting = m_searchSetting.Config.ConfigObject as IndexQuerierSetting;
                }
            }
        }

        /// <summary>
        /// 個別定義ファイルの読み込みを行います
        /// </summary>
        /// <returns>読み込んだ個別設定</returns>
        private IndexQuerierSetting LoadConfig()
        {
            IndexQuerierSetting setting = null;
            // Returns null when no file name is set or the config manager reports that the file
            // does not exist.
            if (!string.IsNullOrEmpty(m_searchSetting.Config.ConfigFile))
            {
                if (m_configManager.Exists(m_searchSetting.Config.ConfigFile))
                {
                    // 指定された個別定義ファイルを読み込む
                    setting = (IndexQuerierSetting)m_configManager.Deserialize(typeof(IndexQuerierSetting), m_searchSetting.Config.ConfigFile);
                }
            }

            return setting;
        }

        /// <summary>
        /// 検索結果のストックを行います
        /// </summary>
        /// <param name="searcher">検索に使用するサーチャー。</param>
        public void StockResult(IAboutSearcher searcher)
        {
            string spanQuery = string.Empty;
            string limit = string.Empty;
            // A null query is treated as empty.
            string query = m_searchSetting.SearchCondition.Query ?? string.Empty;

            if (m_searchSetting.SearchCondition.Span != null)
            {
                
                AggregationFunction.GetQueryBySpan(m_searchSetting.SearchCondition.Span, out spanQuery, out limit);
                // A match-all span adds nothing, so the user query is left alone.
                if (!string.IsNullOrEmpty(spanQuery) && spanQuery.Trim() != "*:*")
                {
                    // The user query is parenthesised so that an OR inside it cannot escape the
                    // AND with the span. Example: span S and query Q give "S AND (Q)". An empty or
                    // match-all query is replaced by S alone.
                    if (query.Length > 0 && query.Trim() != "*:*")
                    {
                        query = string.Format("{0} AND ({1})", spanQuery, query);
                    }
                    else
                    {
                        query = spanQuery;
                    }
                }
            }

            m_response = searcher.Query(query, m_searchSetting.SearchCondition.Sort, m_searchSetting.SearchCondition.Reverse);

        }

        /// <summary>
        /// 検索結果を取得します
        /// </summary>
        public List<IAboutDocument> GetNextDocuments()
        {
            List<IAboutDocument> results = new List<IAboutDocument>();
            if (m_response == null)
            {
                return null;
            }
            else
            {
                // 次を返すドキュメントがない場合はnullを返す
                if (m_nextStartIndex >= m_response.NumFound)
                {
                    return null;
                }
            }

            // StartIndex is set before Documents is read. The index update at the end of the loop
            // reads StartIndex back from the response.
            m_response.StartIndex = m_nextStartIndex;

            // A null page also ends paging.
            if (m_response.Documents == null)
            {
                return null;
            }

            // 個別設定がNULLの場合は全ドキュメントを検索結果に追加する
            if (m_indexQuerierSetting == null)
            {
                foreach(IAboutDocument doc in m_response.Documents)
                {
                    results.Add(doc);
                }
            }
            else
            {
                foreach (IAboutDocument doc in m_response.Documents)
                {
                    // AND starts true and flips on the first failing rule; OR starts false and
                    // flips on the first match. With no rules, AND keeps every document and OR
                    // keeps none.
                    bool isMatchNarrowDownRule = true;
                    if (m_indexQuerierSetting.JoinType == ConditionJoinType.AND)
                    {
                        isMatchNarrowDownRule = true;
                    }
                    else
                    {
                        isMatchNarrowDownRule = false;
                    }
                    foreach (IndexQuerierNarrowDownSetting setting in m_indexQuerierSetting.NarrowDownSettings)
                    {
                        bool isMatched = IsMatchedNarrowDownRule(doc, setting);
                        if (m_indexQuerierSetting.JoinType == ConditionJoinType.AND)
                        {
                            if (!isMatched)
                            {
                                isMatchNarrowDownRule = false;
                                break;
                            }
                        }
                        else
                        {
                            if (isMatched)
                            {
                                isMatchNarrowDownRule = true;
                                break;
                            }
                        }
                    }

                    if (isMatchNarrowDownRule)
                    {
                        results.Add(doc);
                    }
                }
            }
            // The index advances by the page read (at least 1), not by the number kept, so
            // filtered-out documents still use up their page slots. The page is the searcher's own
            // rows, which its caller makes from the condition's Rows.
            m_nextStartIndex = m_response.StartIndex + Math.Max(m_response.Documents.Count, 1);
            // The list may be empty when every document was filtered out; only null signals the
            // end.
            return results;
        }

        /// <summary>
        /// 絞り込みができるかどうかを判定する
        /// </summary>
        /// <param name="doc">対象とするドキュメント</param>
        /// <param name="setting">絞り込みルールの設定値</param>
        /// <returns>指定した絞り込みルールを満たすならtrue、そうでなければfalse</returns>
        private bool IsMatchedNarrowDownRule(IAboutDocument doc, IndexQuerierNarrowDownSetting setting)
        {
            // 個別設定がnullなら必ずtrue(全件)
            if (m_indexQuerierSetting == null)
            {
                return true;
            }

            // A null or missing field value is treated as an empty string.
            string targetValue = doc.Get(setting.TargetField);
            if (string.IsNullOrEmpty(targetValue))
            {
                targetValue = string.Empty;
            }
            switch (setting.NarrowDownType)
            {
                case IndexQuerierNarrowDownType.Regex:
                    // The regex is built on every call. Multiline lets ^ and $ match at line
                    // breaks, and an empty value matches any pattern that accepts empty input.
                    Regex regex = new Regex(setting.Value1, RegexOptions.Multiline);
                    return regex.IsMatch(targetValue);
                case IndexQuerierNarrowDownType.TimeSpanWithGlueFormat:
                    if (string.IsNullOrEmpty(targetValue))
                    {
                        return false;
                    }
                    // Values shorter than 15 characters are rejected. The first 9 characters are
                    // then dropped and the rest is judged as a number, so a 15-character value
                    // keeps its last 6.
                    if (targetValue.Length < 15)
                    {
                        return false;
                    }
                    targetValue = targetValue.Substring(9);
                    // それ以外は、数字ならば数値範囲での絞り込みを行う
                    return JudgeNumberRange(targetValue, setting.Value1, setting.Value2);
                case IndexQuerierNarrowDownType.NumberRange:
                    // 数字ならば数値範囲での絞り込みを行う
                    return JudgeNumberRange(targetValue, setting.Value1, setting.Value2);
                // An unrecognised type accepts the document.
                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// 数値とみなした文字列が指定された数値範囲に収まっているかを判定する
        /// </summary>
        /// <param name="targetValue">対象とする値。対象を数値とみなして解釈します</param>
        /// <param name="startNum">範囲の始点(含む)。対象を数値とみなして解釈します</param>
        /// <param name="endNum">範囲の終点(含む)。対象を数値とみなして解釈します</param>
        /// <returns>数値範囲に収まっていればtrue、そうでなければfalse</returns>
        private bool JudgeNumberRange(string targetValue, string startNum, string endNum)
        {
            // 目標が数値でなければfalse
            double valueAsNumber;
            // A target that is not numeric returns false before the bounds are parsed, so bad
            // bounds surface only for numeric targets.
            if (!Double.TryParse(targetValue, out valueAsNumber))
            {
                return false;
            }
            // Both bounds are inclusive and parsed on every call. Example: 5 lies within 1 to 5. A
            // null or non-numeric bound raises an Exception carrying the parse error's message.
            try
            {
                double startAsNumber = Double.Parse(startNum);
                double endAsNumber = Double.Parse(endNum);

                return valueAsNumber >= startAsNumber && valueAsNumber <= endAsNumber;
            }
            catch (Exception ex)
            {
                throw new Exception("計算機能で数字への変換に失敗しました。設定を確認してください。\r\n" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// After Dispose, GetNextDocuments returns null until StockResult runs again.
        /// </summary>
        public void Dispose()
        {
            m_response = null;
        }
    }
}
