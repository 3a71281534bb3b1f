/*
 * Holds the options that build a query for request elements and the captions used for status and
 * kind values. GetQuery combines a direct Query and a date-span query built from Span.QueryFormat,
 * joining them with QueryConnector. GetTermDescription renders the same span as a readable date
 * range. Both methods resolve the span the same way: the unit "FromLastMonth" uses the "LastMonth"
 * pattern with its end moved to the current time.
 */
using System;

namespace AboutWpfControl
{
    /// <summary>
    /// 名刺情報ビューアのドキュメントを開く条件を指定するためのクエリオプション
    /// </summary>
    public class MeishiRequestQueryOption
    {
        /// <summary>[Request]要素の横断的なクエリを直接的に指定する。</summary>
        public string Query { get; set; }

        /// <summary>[Request]要素の横断的なクエリで使用するコネクタ（標準="and"）。</summary>
        public string QueryConnector { get; set; }

        /// <summary>[Request]要素の横断的なクエリをプロパティから造る。</summary>
        public MeishiRequestQuerySpan Span { get; set; }

        /// <summary>[Request]要素の依頼種別内容の"status"属性値「未対応」に変換するキャプション</summary>
        public string StatusNotStarted { get; set; }

        /// <summary>[Request]要素の依頼種別内容の"status"属性値「修正作業中」に変換するキャプション</summary>
        public string StatusDoing { get; set; }

        /// <summary>[Request]要素の依頼種別内容の"status"属性値「修正作業完了」に変換するキャプション</summary>
        public string StatusComplete { get; set; }

        /// <summary>[Request]要素の依頼種別内容の"status"属性値「修正作業中止」に変換するキャプション</summary>
        public string StatusStopped { get; set; }

        /// <summary>[Request]要素の依頼種別内容の"kind"属性値「オペレーターによる修正」に変換するキャプション</summary>
        public string KindOperator { get; set; }

        /// <summary>[Request]要素の依頼種別内容の"kind"属性値「OCR登録」に変換するキャプション</summary>
        public string KindBypass { get; set; }

        /// <summary>コンストラクタ</summary>
        public MeishiRequestQueryOption()
        {
            // "and" joins the direct query and the span query when both are present; the captions
            // default to Japanese labels.
            QueryConnector = "and";
            StatusNotStarted = "未対応";
            StatusDoing = "修正作業中";
            StatusComplete = "修正作業完了";
            StatusStopped = "修正作業中止";
            KindOperator = "オペレーターによる修正";
            KindBypass = "OCR登録";
        }

        /// <summary>
        /// 検索年月の表現を取得する。
        /// </summary>
        /// <returns>
        /// 指定された期間を取得できる場合は "yyyy/MM/dd ～ yyyy/MM/dd" 形式の文字列、
        /// それ以外は空文字を返却
        /// </returns>
        public string GetTermDescription()
        {
            // Uses the same guard as GetQuery, so a description is produced only when a span query
            // could be built.
            if ((Span == null) || string.IsNullOrEmpty(Span.QueryFormat))
                return string.Empty;
            AboutAggregator.AggregationFunction.SpanDateValue spanDateValue;
            // "FromLastMonth" has no pattern of its own: it takes LastMonth's start and extends
            // the end to now.
            if (Span.Unit == "FromLastMonth")
            {
                spanDateValue = AboutAggregator.AggregationFunction.GetDatePattern(Span, "LastMonth");
                spanDateValue.To = DateTime.Now;
            }
            else
            {
               spanDateValue = AboutAggregator.AggregationFunction.GetDatePattern(Span);
            }
            // A null result means the span could not be resolved, so there is no range to show.
            if (spanDateValue == null)
                return string.Empty;

            // Shows local dates at day precision, e.g. "2016/04/01 ～ 2016/06/29".
            return string.Format("{0} ～ {1}", spanDateValue.From.ToString("yyyy/MM/dd"), spanDateValue.To.ToString("yyyy/MM/dd"));
        }

        /// <summary>
        /// 「検索条件」を取得する。
        /// </summary>
        /// <returns>
        ///  例） Span = "%LastSpan(3 Month)%" の場合。
        ///  "((insertDate lt (xs:dateTime(&quot;2016-06-29T23:59:59Z&quot;))) and (insertDate gt (xs:dateTime(&quot;2016-04-01T00:00:00Z&quot;))))"
        /// </returns>
        public string GetQuery()
        {
            // Starts empty so the later concatenation works when no direct query is set.
            string queryResult = string.Empty;

            // [Request]要素の横断的なクエリを直接的に指定する。
            if (!string.IsNullOrEmpty(Query))
                queryResult = Query;

            // [Request]要素の横断的なクエリをプロパティから造る。
            string queryResultSpan = string.Empty;
            if ((Span != null) && !string.IsNullOrEmpty(Span.QueryFormat))
            {
                AboutAggregator.AggregationFunction.SpanDateValue spanDateValue;
                if (Span.Unit == "FromLastMonth")
                {
                    spanDateValue = AboutAggregator.AggregationFunction.GetDatePattern(Span, "LastMonth");
                    spanDateValue.To = DateTime.Now;
                }
                else
                {
                    spanDateValue = AboutAggregator.AggregationFunction.GetDatePattern(Span);
                }
                // Widens the range to whole local days and converts both bounds to UTC; e.g. in
                // UTC+9 an end date of 2016-06-29 becomes 23:59:59 local, which is 2016-06-29
                // 14:59:59 UTC.
                if (spanDateValue != null)
                {
                    // 終了日 23:59:59
                    var target_To = TimeZoneInfo.ConvertTimeToUtc(new DateTime(spanDateValue.To.Year, spanDateValue.To.Month, spanDateValue.To.Day, 23, 59, 59, DateTimeKind.Local));
                    // 開始日 00:00:00
                    var target_From = TimeZoneInfo.ConvertTimeToUtc(new DateTime(spanDateValue.From.Year, spanDateValue.From.Month, spanDateValue.From.Day, 0, 0, 0, DateTimeKind.Local));

                    // Fills the %To% and %From% placeholders with the UTC bounds, formatted with
                    // Span.FormatTo and Span.FormatFrom.
                    queryResultSpan = Span.QueryFormat.Replace("%To%", target_To.ToString(Span.FormatTo)).Replace("%From%", target_From.ToString(Span.FormatFrom));
                }
            }
            // The connector is added only when both a direct query and a span query exist, so a
            // single query gets no leading or trailing connector.
            if ((0 < queryResult.Length) && !string.IsNullOrEmpty(queryResultSpan))
                queryResult += " " + this.QueryConnector + " ";
            // The span part is wrapped in parentheses so the connector applies to it as a whole;
            // e.g. Query "a" with span "b" gives "a and (b)".
            if (!string.IsNullOrEmpty(queryResultSpan))
                queryResult += string.Format ("({0})", queryResultSpan); 
            // Empty when there is neither a direct query nor a resolvable span.
            return queryResult;
        }
    }

    /// <summary>
    /// Adds the query template to the base span settings (Unit and the From/To formats) that
    /// GetQuery reads.
    /// </summary>
    public class MeishiRequestQuerySpan : AboutPlugin.QuerySpan
    {
        // The formula for query spans. "%From%" and "%To%" are replaced by the span dates.
        public string QueryFormat { get; set; }
    }

    /// <summary>
    /// 名刺情報ビューアのドキュメントから文書を指定するためのフィルタ
    /// </summary>
    public class MeishiRequestFilter
    {
        // フィルタのプロパティ名
        public string TargetField { get; set; }
        // フィルタの比較対象
        public string TargetValue { get; set; }
    }

}
