/*
 * Turns the raw values of a SugarCrmEntry into display text, using the field configuration held by
 * one ViewModule. ConvertFieldValue does the per-field work and picks a formatter by the
 * configured field type. The array and dictionary methods run it over the view module's
 * SelectFields. Date values go through ParseDateTime, which uses the shortened form from
 * ConvertDateTime when elision is set, and multi-select values go through ParseMultiSelect. These
 * three helpers are virtual and protected, so a subclass can replace any of them.
 */
using AboutWpfControl.Workers;
using AboutSugarCrm;
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;

namespace RenroVan.Lib
{
    /// <summary>
    /// SugarCrmEntryのフィールド値を表示用に変換する
    /// </summary>
    public class FieldValueConverter
    {
        /// <summary>
        /// Supplies SelectFields and the per-field configuration for every conversion.
        /// </summary>
        private readonly ViewModule m_viewModule;

        /// <summary>
        /// 新規生成
        /// </summary>
        /// <param name="applicationsLoader">アプリケーションローダー</param>
        /// <param name="viewModule">ビューモジュール</param>
        public FieldValueConverter(ApplicationsLoader applicationsLoader, ViewModule viewModule)
        {
            if (applicationsLoader == null) throw new ArgumentNullException("applicationsLoader");
            // The module must carry a non-empty Id, not just exist.
            if (viewModule == null || string.IsNullOrEmpty(viewModule.Id)) throw new ArgumentNullException("viewModule");
            m_viewModule = viewModule;
        }

        /// <summary>
        /// フィールド値を表示用に整形する
        /// </summary>
        /// <param name="entry">フィールド値</param>
        /// <param name="fieldName">フィールド名</param>
        /// <param name="elision">省略するか</param>
        /// <returns>整形したフィールド値</returns>
        public string ConvertFieldValue(SugarCrmEntry entry, string fieldName, bool elision)
        {
            // An empty field name, a missing value or an empty value all give an empty string
            // rather than an exception.
            string result = "";
            if (string.IsNullOrEmpty(fieldName))
            {
                return result; 
            }

            var entryValue = entry.Get(fieldName);
            if (entryValue == null || string.IsNullOrEmpty(entryValue.ToString()))
            {
                return result;
            }

            var value = entryValue.ToString();
            result = value;
            // A field with no configuration keeps its raw text.
            var field = m_viewModule.GetFieldConfig(fieldName);
            if (field == null)
            {
                return result;
            }

            switch (field.Type)
            {
                case "date":
                case "datetime":
                case "datetimecombo":
                    // The field's edit format is used both to parse and to print, and a value that
                    // does not parse becomes empty rather than staying raw.
                    result = ParseDateTime(value, field.EditConfig.DateFormats, elision);
                    break;
                case "enum":
                case "parent_type":
                    if (field.Options != null)
                    {
                        // A code missing from the option list is shown unchanged, so a code of 'x'
                        // with no 'x' key stays 'x'.
                        result = field.Options.ContainsKey(value) ? field.Options[value] : value;
                    }
                    break;
                case "currency":
                    double num = double.MinValue;
                    // The value is parsed with the invariant culture, so '1234.5' reads the same
                    // on every machine, and then printed with the current culture's currency
                    // format; text that fails to parse stays as it was.
                    if (double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out num))
                    {
                        result = num.ToString("C");
                    }
                    break;
                case "multienum":
                    result = ParseMultiSelect(value, field);
                    break;
            }

            return result;
        }

        /// <summary>
        /// フィールド値を表示用に整形する
        /// </summary>
        /// <param name="entry">フィールド値</param>
        /// <param name="elision">省略するか</param>
        /// <returns>フィールド値配列</returns>
        public string[] ConvertFieldValusArrary(SugarCrmEntry entry, bool elision)
        {
            List<string> result = new List<string>();
            if (m_viewModule.SelectFields == null || entry == null)
            {
                return result.ToArray();
            }

            // Empty names are not skipped here, because ConvertFieldValue returns "" for them, so
            // the array keeps one slot per selected field in the same order.
            foreach (string fieldName in m_viewModule.SelectFields)
            {
                string entryValue = ConvertFieldValue(entry, fieldName, elision);
                result.Add(entryValue);
            }

            return result.ToArray();
        }

        /// <summary>
        /// フィールド値を表示用に整形する
        /// </summary>
        /// <param name="entry">フィールド値</param>
        /// <param name="elision">省略するか</param>
        /// <returns>フィールド値辞書</returns>
        public Dictionary<string, object> ConvertFieldValusDictionary(SugarCrmEntry entry, bool elision)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            if (m_viewModule.SelectFields == null || entry == null)
            {
                return result;
            }

            foreach (string fieldName in m_viewModule.SelectFields)
            {
                if (string.IsNullOrEmpty(fieldName))
                {
                    continue;//フィールド名が無い場合、異常値が入っているので、return; ではない
                }

                string entryValue = ConvertFieldValue(entry, fieldName, elision);
                // A repeated field name overwrites its earlier value, leaving one key per name.
                result[fieldName] = entryValue;
            }

            return result;
        }

        /// <summary>
        /// 日時文字列をパースする
        /// </summary>
        /// <param name="dateTime">日時</param>
        /// <param name="format">書式</param>
        /// <param name="elision">省略するか</param>
        /// <returns>フォーマットされた日時</returns>
        virtual protected string ParseDateTime(string dateTime, string format, bool elision)
        {
            DateTime d = DateTime.MinValue;
            CultureInfo culture = new CultureInfo("ja-JP");
            // AssumeUniversal reads the stored text as UTC and the result is shown in local time,
            // so with a UTC+9 clock a stored 00:00 displays as 09:00.
            if (!DateTime.TryParseExact(dateTime, format, culture, DateTimeStyles.AssumeUniversal, out d))
            {
                return string.Empty;
            }

            if (elision)
            {
                return this.ConvertDateTime(d.ToLocalTime());
            }

            return d.ToLocalTime().ToString(format);
        }
        /// <summary>
        /// 日時を省略して表示する
        /// </summary>
        /// <param name="dateTime">日時</param>
        /// <returns>変換したテキスト</returns>
        virtual protected string ConvertDateTime(DateTime dateTime)
        {
            // Only a year earlier than the current one collapses to the year alone; this year and
            // any later year show month and day.
            if (dateTime.Year < DateTime.Now.Year)
            {
                return dateTime.ToString("yyyy年");
            }

            return dateTime.ToString("MM月dd日");
        }

        /// <summary>
        /// 複数選択リストをパースする
        /// </summary>
        /// <param name="values">名前リスト（Sugar上の値、例："^value1^,^value2^,^value3^"）</param>
        /// <param name="fieldConfig">SugarCrmField</param>
        /// <returns>選択リスト表示名（本アプリ上の値、例："list1,list2,list3"）</returns>
        virtual protected string ParseMultiSelect(string values, SugarCrmField fieldConfig)
        {
            var result = new StringBuilder();
            // 値を","で分割
            foreach (string splitValue in values.Split(new char[] { ',' }))
            {
                // The comma goes in only after something has been written, so the result never
                // starts with one.
                if (result.Length > 0)
                {
                    result.Append(',');
                }

                // The greedy lookarounds take the text between the first and last caret, so
                // '^value1^' yields 'value1'. An item with no pair of carets yields an empty
                // string, which is then looked up as a key.
                var match = Regex.Match(splitValue, "(?<=\\^).+(?=\\^)");
                // 分割した値を表示名に変換し、新しい配列に入れる
                string changeValue = fieldConfig.Options.ContainsKey(match.Value) ? fieldConfig.Options[match.Value] : match.Value;
                result.Append(changeValue);
            }

            return result.ToString();
        }
    }
}
