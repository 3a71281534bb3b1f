/*
 * Turns plugin documents into flat AggregationData rows, then groups, summarises and sorts them by
 * building Dynamic LINQ expression strings from the settings objects. It also creates aggregator
 * instances, writes rows to CSV, and turns relative date spans into concrete ranges and query
 * strings. Rows usually flow from GetGroupingBaseData to GetGroupingData, then optionally to
 * GetSortedData and ExportAggregatedDataToCSV. The static constructor sets a process-wide Dynamic
 * LINQ option before any expression here is parsed. Two separate locks serialize the two row
 * builders independently, so one call of each may run at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using AboutPlugin;
using System.Reflection;
using System.Xml.Serialization;
using System.Linq.Expressions;
using System.IO;
using System.Text;
using AboutAggregator.Sort;

namespace AboutAggregator
{
    /// <summary>
    /// Aggregatorプラグイン用関数クラス
    /// </summary>
    public static class AggregationFunction
    {
        /// <summary>
        /// Guards GetGroupingBaseData only; GetGroupingData takes the other lock, so the two do not
        /// block each other.
        /// </summary>
        private static object m_lockObjectForGetGroupingBaseData = new object();
        private static object m_lockObjectForGetGroupingData = new object();

        /// <summary>
        /// Runs once before the first use of any member, and changes ParsingConfig.Default, so
        /// every Dynamic LINQ parse that uses the default config in the process is affected too.
        /// </summary>
        static AggregationFunction()
        {
            // The grouping expressions call ToString() on the rows' object values, which Dynamic LINQ refuses unless allowed.
            ParsingConfig.Default.AllowEqualsAndToStringMethodsOnObject = true;
        }

        /// <summary>
        /// GroupAggregatorの前方集計データを生成する
        /// </summary>
        /// <param name="docs">Aboutデータ</param>
        /// <param name="setting">Aggregator用設定</param>
        /// <returns>前方集計用データ</returns>
        public static List<AboutPlugin.AggregationData> GetGroupingBaseData(List<AboutPlugin.IAboutDocument> docs, GroupingAggregatorSetting setting)
        {
            // Each row gets one entry per group field, then one per aggregation field, keyed by
            // field name.
            lock (m_lockObjectForGetGroupingBaseData)
            {
                List<AboutPlugin.AggregationData> baseData = new List<AboutPlugin.AggregationData>();

                foreach (IAboutDocument doc in docs)
                {
                    AboutPlugin.AggregationData newAggregationData = new AboutPlugin.AggregationData();

                    //Add Group Field
                    foreach (GroupFieldInfo group in setting.GroupFields)
                    {
                        // Missing or empty document values become string.Empty, so every row has a
                        // non-null value for each group field.
                        string value = doc.Get(group.Field);
                        if (string.IsNullOrEmpty(value)) value = string.Empty;

                        // DateTime group fields are stored already formatted by the
                        // GroupFieldInfo, so rows whose formatted values match fall into the same
                        // group later.
                        if (group.FieldType == GroupFieldType.DateTime)
                            value = group.GetFormattedValue(value);

                        newAggregationData.Add(group.Field, value);
                    }

                    //Add Aggregation Field
                    foreach (AggregationInfo aggregationField in setting.Aggregations)
                    {
                        // Aggregation values are stored as read, possibly null; the grouping
                        // expressions treat null or empty as 0.
                        newAggregationData.Add(aggregationField.Field, doc.Get(aggregationField.Field));
                    }

                    //リストに追加
                    baseData.Add(newAggregationData);
                }

                return baseData;
            }
        }

        /// <summary>
        /// Rewrites every DateTime group field of each row in place with its formatted value, using
        /// AddOrUpdate because the key normally exists already; a null value is formatted as an
        /// empty string. Returns without touching any row when no group field is DateTime.
        /// </summary>
        public static void AdjustGroupingBaseData(GroupingAggregatorSetting setting, ref List<AboutPlugin.AggregationData> baseData)
        {
            List<GroupFieldInfo> dateGroups = setting.GroupFields.FindAll(s => s.FieldType == GroupFieldType.DateTime);
            if (dateGroups == null || dateGroups.Count <= 0)
                return;

            foreach (AboutPlugin.AggregationData item in baseData)
            {
                foreach (GroupFieldInfo dateGroup in dateGroups)
                {
                    if (dateGroup != null)
                    {
                        item.AddOrUpdate(dateGroup.Field, dateGroup.GetFormattedValue(item[dateGroup.Field] == null ? string.Empty : item[dateGroup.Field].ToString()));
                    }
                }
            }
        }

        /// <summary>
        /// GroupAggregatorの転置集計データを生成する
        /// </summary>
        /// <param name="baseData">前方集計用データ</param>
        /// <param name="setting">Aggregator用設定</param>
        /// <returns>転置用データ</returns>
        public static List<AboutPlugin.AggregationData> GetGroupingData(List<AboutPlugin.AggregationData> baseData, GroupingAggregatorSetting setting)
        {
            // Builds one output row per distinct group key, holding the group values and one value
            // per configured summary.
            lock (m_lockObjectForGetGroupingData)
            {
                List<AboutPlugin.AggregationData> resultData = new List<AboutPlugin.AggregationData>();

                // A null input yields an empty list; an empty list yields no groups and so also an
                // empty result.
                if (baseData == null)
                    return resultData;

                // Mutates the caller's row objects before the expressions are built, so the caller
                // sees the reformatted date values afterwards.
                AdjustGroupingBaseData(setting, ref baseData);

                string grpExpression = string.Empty;
                string selExpresion = string.Empty;

                string grpfield = string.Empty;
                string aggfield = string.Empty;

                // Example: group field Dept and a Sum named Total on Price give "new (it["Dept"]
                // as Dept)" for the key and "new (Key.Dept as Dept,Sum(...) as Total)" for the
                // projection. Field and summary names are inserted as identifiers, so they must
                // parse as Dynamic LINQ identifiers.
                foreach (GroupFieldInfo group in setting.GroupFields)
                {
                    // An empty field name is left out of both expressions; the result loop still
                    // adds it, and GetKeyValue returns null for it.
                    if (group.Field.Length > 0)
                    {
                        grpfield += string.Format("it[\"{0}\"] as {0},", group.Field);
                        aggfield += string.Format("Key.{0} as {0},", group.Field);
                    }
                }

                foreach (AggregationInfo aggregationField in setting.Aggregations)
                {
                    foreach (AggregationField field in aggregationField.AggregationFields)
                    {
                        // Summary types not listed here add nothing to the projection, and the
                        // result loop then gets null for their names.
                        switch (field.Type)
                        {
                            case AggregationField.SummaryType.Min:
                                aggfield += string.Format("Min(Convert.ToDouble((it[\"{0}\"] ?? \"\").ToString().Length <= 0 ? 0 : it[\"{0}\"])) as {1},", aggregationField.Field, field.Name);
                                break;
                            case AggregationField.SummaryType.Max:
                                aggfield += string.Format("Max(Convert.ToDouble((it[\"{0}\"] ?? \"\").ToString().Length <= 0 ? 0 : it[\"{0}\"])) as {1},", aggregationField.Field, field.Name);
                                break;
                            case AggregationField.SummaryType.Average:
                                aggfield += string.Format("Convert.ToDouble(Average(Convert.ToDouble((it[\"{0}\"] ?? \"\").ToString().Length <= 0 ? 0 : it[\"{0}\"]))) as {1},", aggregationField.Field, field.Name);
                                break;
                            case AggregationField.SummaryType.Sum:
                                aggfield += string.Format("Sum(Convert.ToDouble((it[\"{0}\"] ?? \"\").ToString().Length <= 0 ? 0 : it[\"{0}\"])) as {1},", aggregationField.Field, field.Name);
                                break;
                            case AggregationField.SummaryType.Count:
                                // Counts every row in the group, whatever its value.
                                aggfield += string.Format("Count() as {0},", field.Name);
                                break;
                        }
                    }
                }

                // Both lists end with a comma, which is trimmed here before the list is wrapped in
                // new (...).
                if (grpfield.Length > 0)
                    grpExpression = string.Format("new ({0})", grpfield.Substring(0, grpfield.Length - 1));

                if (aggfield.Length > 0)
                    selExpresion = string.Format("new ({0})", aggfield.Substring(0, aggfield.Length - 1));

                //グループ化
                IQueryable grouped = baseData.AsQueryable().GroupBy(grpExpression, "it").Select(selExpresion);
                // Enumeration runs the grouping and the conversions, so conversion errors surface
                // inside this loop.
                foreach (object item in grouped)
                {
                    AboutPlugin.AggregationData newAggregationData = new AboutPlugin.AggregationData();

                    //Group Field
                    foreach (GroupFieldInfo group in setting.GroupFields)
                    {
                        //グループフィールドの値をセット
                        object resultvalue = GetKeyValue(item as DynamicClass, group.Field);
                        newAggregationData.Add(group.Field, resultvalue);
                    }

                    //集計操作を行う項目ループ（数値以外はここでは集計操作できません）
                    foreach (AggregationInfo aggregationField in setting.Aggregations)
                    {
                        //集計フィールドループ
                        foreach (AggregationField field in aggregationField.AggregationFields)
                        {
                            // Each summary is stored under its Name, the alias used in the
                            // projection.
                            object resultvalue = GetKeyValue(item as DynamicClass, field.Name);
                            newAggregationData.Add(field.Name, resultvalue);
                        }
                    }

                    resultData.Add(newAggregationData);
                }

                return resultData;
            }
        }

        /// <summary>
        /// Finds the public property named key on the projected object by reflection and returns
        /// its value, or null when no property has that name. A null item throws here.
        /// </summary>
        public static object GetKeyValue(DynamicClass dynamicItem, string key)
        {
            if (dynamicItem.GetType().GetProperties().Any(s => s.Name == key))
            {
                PropertyInfo property = dynamicItem.GetType().GetProperties().First(s => s.Name == key);
                if (property != null)
                    return property.GetValue(dynamicItem, null);
            }

            return null;
        }

        /// <summary>
        /// IAbout用Aggregatorインスタンスの生成
        /// </summary>
        /// <param name="setting">Aggregator用設定</param>
        /// <returns>生成したIAboutAggregatorインスタンス</returns>
        public static AboutPlugin.IAboutAggregator CreateAggregatorInstance(AboutPlugin.AggregatorSetting setting)
        {
            // Every listed type sets a namespace, so the instances made directly for Grouping and
            // Sort are replaced by the reflective result below. An unlisted type leaves the
            // namespace empty and returns null.
            string nameSpace = string.Empty;
            AboutPlugin.IAboutAggregator instance = null;

            switch (setting.Type)
            {
                case AboutPlugin.AggregationType.Grouping:
                    nameSpace = "AboutAggregator.Group";
                    instance = new AboutAggregator.Group.GroupingAggregator();
                    break;
                case AboutPlugin.AggregationType.Join:
                    nameSpace = "AboutAggregator.Join";
                    break;
                case AboutPlugin.AggregationType.NarrowDown:
                    nameSpace = "AboutAggregator.NarrowDown";
                    break;
                case AboutPlugin.AggregationType.Sort:
                    nameSpace = "AboutAggregator.Sort";
                    instance = new AboutAggregator.Sort.SortAggregator();
                    break;
                case AboutPlugin.AggregationType.Custom:
                    nameSpace = "AboutAggregator.Custom";
                    break;
                case AboutPlugin.AggregationType.Statistics:
                    nameSpace = "AboutAggregator.Statistics";
                    break;
                default:
                    break;
            }

            if (nameSpace.Length > 0)
            {
                try
                {
                    Assembly asm = Assembly.GetExecutingAssembly();
                    // Looks up "{namespace}.{setting.Name}" in this assembly, case-sensitively and
                    // with no constructor arguments; for example, Grouping with Name
                    // "GroupingAggregator" gives AboutAggregator.Group.GroupingAggregator.
                    object o = asm.CreateInstance(string.Format("{0}.{1}", nameSpace, setting.Name), false, BindingFlags.CreateInstance, null, new object[] { }, null, null);

                    // A type name that is not found gives null here, and the exception thrown for
                    // it is wrapped again by the catch below.
                    if (o == null)
                        throw new Exception(string.Format("{0}がインスタンス化できません。設定を確認してください。", string.Format("{0}.{1}", nameSpace, setting.Name)));

                    //Setting設定
                    instance = o as IAboutAggregator;
                }
                catch (Exception ex)
                {
                    throw new Exception(string.Format("{0}がインスタンス化できません。設定を確認してください。Error:{1}", string.Format("{0}.{1}", nameSpace, setting.Name), ex.Message));
                }
            }

            return instance;
        }

        /// <summary>
        /// ソート済みデータを作成する
        /// </summary>
        public static List<AggregationData> GetSortedData(List<AggregationData> baseData, SortAggregatorSetting setting)
        {
            // Returns the input list itself, unsorted, when there are no sort settings or no rows
            // (including null).
            if (setting == null || setting.SortSettings == null || setting.SortSettings.Count <= 0)
                return baseData;

            if (baseData == null || baseData.Count <= 0)
                return baseData;

            string expression = string.Empty;

            foreach (AggregationSortInfo item in setting.SortSettings)
            {
                // Example: Date ascending then Amount descending gives "it["Date"]
                // ascending,it["Amount"] descending" after the trailing comma is trimmed.
                expression += string.Format("it[\"{0}\"] {1},", item.Field, item.Direction == AggregationSortType.Ascending ? "ascending" : "descending");
            }
            expression = expression.Substring(0, expression.Length - 1);

            // Every sort key is compared with NumberOrTextComparer, and the result is a new list
            // holding the same row objects.
            return baseData.AsQueryable().OrderBy(expression, new NumberOrTextComparer()).ToList();
        }

        /// <summary>
        /// Values that both read as numbers compare as numbers ("50" before "100"), others as before.
        /// Public: Dynamic LINQ's generated comparer wrapper creates it.
        /// </summary>
        public class NumberOrTextComparer : System.Collections.IComparer
        {
            /// <summary>
            /// Compares numerically only when both values are non-null and parse as double in the
            /// current culture; "50" against "100" returns -1, where plain text order would put
            /// "100" first. Otherwise Comparer.Default decides.
            /// </summary>
            public int Compare(object x, object y)
            {
                double dx, dy;
                if (x != null && y != null && double.TryParse(x.ToString(), out dx) && double.TryParse(y.ToString(), out dy))
                    return dx.CompareTo(dy);
                return System.Collections.Comparer.Default.Compare(x, y);
            }
        }

        /// <summary>
        /// AggregationWorkerに設定するためのAggregatorSettingを生成する
        /// </summary>
        public static AboutPlugin.AggregationWorkerSetting CreateAggregationWorkerSetting(string name, List<AboutPlugin.AggregatorSetting> aggregatorSetting)
        {
            // Wraps the aggregator settings list, as given, with a worker name.
            AboutPlugin.AggregationWorkerSetting result = new AboutPlugin.AggregationWorkerSetting();
            result.Name = name;
            result.AggregationSettings = aggregatorSetting;
            return result;
        }

        /// <summary>
        /// GroupingAggragetor用のAggregationSettingを生成する
        /// </summary>
        public static AboutPlugin.AggregatorSetting CreateAggregatorSetting(List<GroupFieldInfo> groupFields, List<AggregationInfo> aggregations)
        {
            AboutPlugin.AggregatorSetting aggregatorSetting = new AboutPlugin.AggregatorSetting();
            aggregatorSetting.Type = AboutPlugin.AggregationType.Grouping;
            // With the Grouping type, this name makes CreateAggregatorInstance resolve
            // AboutAggregator.Group.GroupingAggregator.
            aggregatorSetting.Name = "GroupingAggregator";
            aggregatorSetting.Config = new AboutPlugin.AggregatorsConfig();
            aggregatorSetting.Config.ConfigObject = CreateGroupingSetting(groupFields, aggregations);

            return aggregatorSetting;
        }

        /// <summary>
        /// GroupingAggregator用のSettingを生成する
        /// </summary>
        private static GroupingAggregatorSetting CreateGroupingSetting(List<GroupFieldInfo> groupFields, List<AggregationInfo> aggregations)
        {
            GroupingAggregatorSetting setting = new GroupingAggregatorSetting();
            setting.GroupFields = groupFields;
            setting.Aggregations = aggregations;
            return setting;
        }

        /// <summary>
        /// CSVファイルを出力する
        /// </summary>
        public static void ExportAggregatedDataToCSV(string outputFilePath, List<AboutPlugin.AggregationData> dataList, List<string> headers)
        {
            // Overwrites any existing file at the path rather than appending to it.
            using (StreamWriter writer = new StreamWriter(outputFilePath, false, Encoding.GetEncoding("UTF-8")))
            {
                //タイトル出力
                if (headers != null)
                {
                    string strHeader = string.Empty;
                    foreach (string item in headers)
                    {
                        strHeader += AddDoubleQuotation(item);
                        strHeader += ",";
                    }
                    if (strHeader.Length > 0)
                        strHeader = strHeader.Substring(0, strHeader.Length - 1);

                    writer.WriteLine(strHeader);
                }

                //本文出力
                StringBuilder sb = new StringBuilder();
                foreach (AggregationData item in dataList)
                {
                    // One builder is reused, so it is cleared for each row.
                    sb.Length = 0;
                    Dictionary<string, object> dic = item.GetDictionary();
                    // Values are written in the order the row's dictionary enumerates them, not
                    // matched to headers by name, so headers must follow the order in which fields
                    // were added to the rows.
                    foreach (object value in dic.Values)
                    {
                        // Null becomes an empty, unquoted field; every other value is quoted.
                        sb.Append(value == null ? "" : AddDoubleQuotation(value.ToString()));
                        sb.Append(",");
                    }

                    string result = sb.ToString();
                    if (result.Length > 0)
                        result = result.Substring(0, result.Length - 1);

                    writer.WriteLine(result);
                }

                writer.Close();
            }
        }
        private static string AddDoubleQuotation(string baseStr)
        {
            // Wraps the text in quotes and doubles inner quotes, so a"b becomes "a""b"; null
            // becomes "".
            return string.Format("\"{0}\"", (baseStr ?? string.Empty).Replace("\"", "\"\""));
        }

        /// <summary>
        /// Start and end of a resolved date range.
        /// </summary>
        public class SpanDateValue
        {
            public DateTime From { get; set; }
            public DateTime To { get; set; }
        }
        /// <summary>
        /// Uses the span's own Unit to choose the pattern.
        /// </summary>
        public static SpanDateValue GetDatePattern(QuerySpan span)
        {
            return GetDatePattern(span, span.Unit);
        }
        /// <summary>
        /// Numeric units add span.From and span.To to the current time, keeping the time of day;
        /// for example, Days with From -7 and To 0 gives a week ago up to now. Named periods ignore
        /// From and To, and an unknown unit returns null.
        /// </summary>
        public static SpanDateValue GetDatePattern(QuerySpan span, string spanUnit)
        {
            DateTime now = DateTime.Now;
            DateTime from = DateTime.Now;
            DateTime to = DateTime.Now;
            switch (spanUnit)
            {
                case "Years":
                    from = now.AddYears(span.From);
                    to = now.AddYears(span.To);
                    break;
                case "Months":
                    from = now.AddMonths(span.From);
                    to = now.AddMonths(span.To);
                    break;
                case "Days":
                    from = now.AddDays(span.From);
                    to = now.AddDays(span.To);
                    break;
                case "Hours":
                    to = now.AddHours(span.To);
                    from = now.AddHours(span.From);
                    break;
                case "Minutes":
                    to = now.AddMinutes(span.To);
                    from = now.AddMinutes(span.From);
                    break;
                case "Seconds":
                    to = now.AddSeconds(span.To);
                    from = now.AddSeconds(span.From);
                    break;
                case "CurrentWeekFromSunday": //今週の日曜日 ～ now
                    to = now;
                    // DayOfWeek counts Sunday as 0, so on a Wednesday (3) this goes back 3 days,
                    // to Sunday.
                    from = now.AddDays(0 - (int)now.DayOfWeek);
                    break;
                case "LastWeekFromSunday": //先週の日曜日 ～ 先週の土曜日
                    // On a Wednesday, to is 4 days back, the previous Saturday, and from is the
                    // Sunday 6 days before that; on a Sunday, to is yesterday.
                    to = now.AddDays(0 - (int)now.DayOfWeek - 1);
                    from = to.AddDays(0 - (int)to.DayOfWeek);
                    break;
                case "CurrentWeekFromMonday":
                    // Monday (1) minus today gives the days back to Monday; on a Sunday the result
                    // 1 becomes -6, so Sunday ends a Monday-based week.
                    int cNum = (int)DayOfWeek.Monday - (int)now.DayOfWeek;
                    if (cNum > 0) cNum -= 7;

                    to = now;
                    from = now.AddDays(cNum);
                    break;
                case "LastWeekFromMonday":
                    int lNum = (int)DayOfWeek.Monday - (int)now.DayOfWeek;
                    if (lNum > 0) lNum -= 7;

                    // On a Wednesday the offset is -2, so to is the Sunday 3 days back and from is
                    // the Monday 6 days before it.
                    to = now.AddDays(lNum - 1);
                    from = to.AddDays(-6);
                    break;
                case "CurrentMonth":
                    to = now;
                    // On day 15 this goes back 14 days, to the 1st, keeping the current time.
                    from = now.AddDays(0 - now.Day + 1);
                    break;
                case "LastMonth":
                    // Stepping back by today's day number gives the last day of the previous
                    // month, for example March 15 to February's last day; from then steps back to
                    // that month's 1st.
                    to = now.AddDays(0 - now.Day);
                    from = to.AddDays(0 - to.Day + 1);
                    break;
                case "CurrentYear":
                    to = now;
                    from = new DateTime(now.Year, 1, 1);
                    break;
                case "LastYear":
                    // Both ends fall at midnight of the previous year's first and last days.
                    to = new DateTime(now.AddYears(-1).Year, 12, 31);
                    from = new DateTime(now.AddYears(-1).Year, 1, 1);
                    break;
                default:
                    return null;
            }

            return new SpanDateValue() { From = from, To = to };
        }

        /// <summary>
        /// Span情報から検索クエリと表示tipsを取得する
        /// </summary>
        /// <param name="span">Span情報</param>
        /// <param name="query">変換した検索式</param>
        /// <param name="tips">変換した表示tips</param>
        public static void GetQueryBySpan(QuerySpan span, out string query, out string tips)
        {
            // A null span, a bad format string or any other exception leaves both outputs empty,
            // which differs from the match-all query below.
            try
            {
                SpanDateValue dt = GetDatePattern(span);
                if (dt != null)
                {
                    // Builds a range query such as Field:["from" TO "to"] using the span's own
                    // formats; the tips text always uses yyyy/MM/dd.
                    query = string.Format("{0}:[\"{1}\" TO \"{2}\"]", span.Field, dt.From.ToString(span.FormatFrom), dt.To.ToString(span.FormatTo));
                    tips = string.Format("期間：{0}～{1}", dt.From.ToString("yyyy/MM/dd"), dt.To.ToString("yyyy/MM/dd"));
                }
                else if (string.IsNullOrEmpty(span.Field))
                {
                    // With no resolvable range and no field, the Lucene-style match-all query is
                    // used.
                    query = "*:*";
                    tips = string.Empty;
                }
                else
                {
                    // An unknown unit with a field falls back to matching the field against
                    // span.From directly.
                    query = string.Format("{0}:{1}", span.Field, span.From);
                    tips = string.Format("検索条件：{0}", query);
                }
            }
            catch
            {
                query = string.Empty;
                tips = string.Empty;
            }
        }
    }
}
