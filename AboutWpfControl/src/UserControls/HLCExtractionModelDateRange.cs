/*
 * View model for a date-range rule. At construction and on clear, Initialize derives a start and
 * end from the current time, using the rule's relative offsets and optional snapping to month or
 * year boundaries, unless the rule carries explicit dates. DateStart and DateEnd keep the start no
 * later than the end, pin the end to the last millisecond of its day and mirror each date as
 * yyyy/MM/dd text, which the getters re-read. IsMatched parses a candidate string with the rule's
 * formats and tests it against the range, and either bound can be switched off.
 */
using AboutWpf;
using AboutWpfLibrary;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace AboutWpfControl.UserControls
{
    public class HLCExtractionModelDateRange : HLCExtractionModelBase
    {
        private DateTime m_dateStart;
        private DateTime m_dateEnd;

        private string m_textDateStart;
        private string m_textDateEnd;

        private bool m_isEnableBefore;
        private bool m_isEnableAfter;

        public HLCExtractionModelDateRange(HLCExtractionRule rule)
            : base(rule)
        {
            Initialize(rule);
        }

        private void Initialize(HLCExtractionRule rule)
        {
            var today = DateTime.Now;
            var extractionDateRule = rule.DateRule;

            var dateStart = GetCalculatedDate(
                today,
                extractionDateRule.BeforeDateType,
                extractionDateRule.BeforeRange,
                extractionDateRule.BeforePotisionConfig,
                true);

            var dateEnd = GetCalculatedDate(
                today,
                extractionDateRule.AfterDateType,
                extractionDateRule.AfterRange,
                extractionDateRule.AfterPotisionConfig,
                false);

            if (extractionDateRule.BeforeDate != null)
            {
                dateStart = extractionDateRule.BeforeDate.Value;
            }

            if (extractionDateRule.AfterDate != null)
            {
                dateEnd = extractionDateRule.AfterDate.Value;
            }

            // DateEnd is set first, so it is clamped against the start already held
            // (DateTime.MinValue on the first call, since nothing is set yet). The DateStart
            // setter then moves the end up if the new start is later.
            this.DateEnd = dateEnd;
            this.IsEnableAfter = extractionDateRule.IsEnableAfter;

            this.DateStart = dateStart;
            this.IsEnableBefore = extractionDateRule.IsEnableBefore;
        }

        /// <summary>
        /// 相対的な日付に変更する
        /// </summary>
        /// <param name="dateType">対象とする日付のタイプ</param>
        /// <param name="calcValue">日数</param>
        /// <param name="isBefore">過去向けの値であるか(期首の場合はtrue)</param>
        /// <returns></returns>
        private DateTime GetCalculatedDate(DateTime date, NPDateField.DateDescriptionType dateType, int calcValue, HLCExtractionDateRule.DatePotisionConfig config, bool isBefore)
        {
            // Example: from 2024/05/15 with Month and 3, the start (negated) is 2024/02/15 and the
            // end is 2024/08/15. A date type other than Year, Month or Day leaves the date
            // unmoved.
            var result = date;

            // 過去向けの値であるならば値を反転
            if (isBefore)
            {
                calcValue = -calcValue;
            }

            if (dateType == NPDateField.DateDescriptionType.Year)
            {
                result = result.AddYears(calcValue);
            }
            else if (dateType == NPDateField.DateDescriptionType.Month)
            {
                result = result.AddMonths(calcValue);
            }
            else if (dateType == NPDateField.DateDescriptionType.Day)
            {
                result = result.AddDays(calcValue);
            }

            if (config == null)
            {
                return result;
            }
            else
            {
                return GetPotisionizeDate(result, config);
            }
        }

        private DateTime GetPotisionizeDate(DateTime time, HLCExtractionDateRule.DatePotisionConfig config)
        {
            // First snaps to January 1 or the first of the month, and End to December 31 or the
            // month's last day. Range is then added in months for Year or in days for Month, and
            // any other combination returns time unchanged. Example: End with Month, 2024/02/10
            // and Range 0 gives 2024/02/29.
            DateTime result = time;

            if (config.RangeType == HLCExtractionDateRule.DatePotisionConfig.DateRangeType.First)
            {
                if (config.DateType == NPDateField.DateDescriptionType.Year)
                {
                    result = DateExtention.BeginOfYear(time);
                    result = result.AddMonths(config.Range);
                }
                else if (config.DateType == NPDateField.DateDescriptionType.Month)
                {
                    result = DateExtention.BeginOfMonth(time);
                    result = result.AddDays(config.Range);
                }
            }
            else if (config.RangeType == HLCExtractionDateRule.DatePotisionConfig.DateRangeType.End)
            {
                if (config.DateType == NPDateField.DateDescriptionType.Year)
                {
                    result = DateExtention.EndOfYear(time);
                    result = result.AddMonths(config.Range);
                }
                else if (config.DateType == NPDateField.DateDescriptionType.Month)
                {
                    result = DateExtention.EndOfMonth(time);
                    result = result.AddDays(config.Range);
                }
            }

            return result;
        }

        public DateTime DateStart
        {
            get
            {
                DateTime dt;
                // The text takes precedence: whenever it parses, the cached date is replaced by
                // it.
                if (DateTime.TryParse(TextDateStart, out dt))
                {
                    m_dateStart = dt;
                }
                return m_dateStart;
            }
            set
            {
                var d = value;

                // Moving the start past the end drags the end along to the same day.
                if (d > this.DateEnd)
                {
                    DateEnd = d;
                }

                // Time of day is dropped so the start covers its whole day.
                m_dateStart = new DateTime(d.Year, d.Month, d.Day);
                m_textDateStart = m_dateStart.ToString("yyyy/MM/dd");
                RaisePropertyChanged("DateStart");
            }
        }

        public DateTime DateEnd
        {
            get
            {
                DateTime dt;

                if (DateTime.TryParse(TextDateEnd, out dt))
                {
                    // The end is pinned to 23:59:59.999 so that IsMatched's inclusive check admits
                    // every time on that day.
                    m_dateEnd = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, 999);
                }

                return m_dateEnd;
            }
            set
            {
                var d = value;

                // Example: with the start at 2024/03/10, setting the end to 2024/03/01 gives an
                // end of 2024/03/10 23:59:59.999.
                if (d < DateStart)
                {
                    d = DateStart;
                }

                m_dateEnd = new DateTime(d.Year, d.Month, d.Day, 23, 59, 59, 999);
                m_textDateEnd = m_dateEnd.ToString("yyyy/MM/dd");
                RaisePropertyChanged("DateEnd");
            }
        }

        public string TextDateStart
        {
            get { return m_textDateStart; }
            set
            {
                DateTime val = m_dateStart;

                // Unparsable text is ignored and keeps the previous text and date; parsed text is
                // stored in yyyy/MM/dd form.
                if (DateTime.TryParse(value, out val))
                {
                    m_textDateStart = val.ToString("yyyy/MM/dd");
                    m_dateStart = val;
                    RaisePropertyChanged("TextDateStart");
                }
            }
        }

        public string TextDateEnd
        {
            get { return m_textDateEnd; }
            set
            {
                DateTime val = m_dateEnd;

                // Only the text is updated here; m_dateEnd catches up the next time DateEnd is
                // read.
                if (DateTime.TryParse(value, out val))
                {
                    this.m_textDateEnd = val.ToString("yyyy/MM/dd");
                    RaisePropertyChanged("TextDateEnd");
                }
            }
        }

        public bool IsEnableBefore
        {
            get { return m_isEnableBefore; }
            set
            {
                m_isEnableBefore = value;
                RaisePropertyChanged("IsEnableBefore");
            }
        }

        public bool IsEnableAfter
        {
            get { return m_isEnableAfter; }
            set
            {
                m_isEnableAfter = value;
                RaisePropertyChanged("IsEnableAfter");
            }
        }

        protected override void ClearOverride()
        {
            // Dropping the explicit dates makes Initialize fall back to the offsets, computed from
            // the current time.
            Rule.DateRule.BeforeDate = null;
            Rule.DateRule.AfterDate = null;
            Initialize(Rule);
        }

        protected override HLCExtractionRuleResult GetResultOverride()
        {
            // The result starts empty; GetResult in the base fills in the predicate and the rule.
            var result = new HLCExtractionRuleResult();
            return result;
        }

        protected override HLCExtractionRule UpdateRule(HLCExtractionRule rule)
        {
            if (rule.DateRule != null)
            {
                // Writing the range back means a later Initialize on the same rule, which prefers
                // BeforeDate and AfterDate, restores these dates.
                rule.DateRule.BeforeDate = this.DateStart;
                rule.DateRule.AfterDate = this.DateEnd;
            }
            return rule;
        }

        protected override void SetValueOverride(List<String> values)
        {
            if (values == null) return;

            DateTime v;
            // values[0] is the start and values[1] the end; a missing or unparsable entry leaves
            // that date as it is.
            if (values.Count > 0 && DateTime.TryParse(values[0], out v))
            {
                DateStart = v;
            }

            if (values.Count > 1 && DateTime.TryParse(values[1], out v))
            {
                DateEnd = v;
            }
        }

        protected override bool IsMatched(string str)
        {
            DateTime dt = DateTime.MinValue;
            // Only the rule's exact formats are accepted, read with invariant culture, so a string
            // matching none of them is not a match.
            var result = DateTime.TryParseExact(str,
                Rule.DateRule.ParseExpressions.ToArray(),
                DateTimeFormatInfo.InvariantInfo,
                DateTimeStyles.AdjustToUniversal, out dt);

            if (result == false)
            {
                return false;
            }

            // 検査する日付のレンジを取得
            DateTime start = this.DateStart;
            // A disabled bound is widened to the extreme DateTime so it excludes nothing.
            if (this.IsEnableBefore == false)
            {
                start = DateTime.MinValue;
            }

            DateTime end = this.DateEnd;
            if (this.IsEnableAfter == false)
            {
                end = DateTime.MaxValue;
            }

            // Both ends of the range are inclusive.
            return start <= dt && dt <= end;
        }
    }
}
