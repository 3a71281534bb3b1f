/*
 * Settings for a date-based extraction rule: optional before and after dates, each with a
 * description type, a range and an enable flag, plus parse expressions and a position
 * configuration for each side. Both sides start enabled, and the nullable dates let either side be
 * left unset.
 */
using AboutWpf;
using System;
using System.Collections.Generic;

namespace AboutWpfControl
{
    public class HLCExtractionDateRule
    {
        public HLCExtractionDateRule()
        {
            IsEnableBefore = true;
            IsEnableAfter = true;
        }

        public DateTime? BeforeDate { get; set; }
        public DateTime? AfterDate { get; set; }

        public NPDateField.DateDescriptionType BeforeDateType { get; set; }

        public NPDateField.DateDescriptionType AfterDateType { get; set; }

        public int BeforeRange { get; set; }
        public int AfterRange { get; set; }

        public bool IsEnableBefore { get; set; }
        public bool IsEnableAfter { get; set; }

        public List<string> ParseExpressions { get; set; }

        /// <summary>
        /// Position settings for one side: whether the range counts from the beginning or the end,
        /// with a description type and a range.
        /// </summary>
        public class DatePotisionConfig
        {
            public enum DateRangeType
            {
                Begin,
                End,
                /// <summary>
                /// First is an alias sharing Begin's value, so the two compare equal.
                /// </summary>
                First = Begin,
            }

            public DateRangeType RangeType { get; set; }

            public NPDateField.DateDescriptionType DateType { get; set; }
            public int Range { get; set; }
        }

        public DatePotisionConfig BeforePotisionConfig { get; set; }

        public DatePotisionConfig AfterPotisionConfig { get; set; }
    }
}
