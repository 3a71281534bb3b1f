/*
 * Describes one extraction rule: its key, title, type, target field, ordering, number ranges,
 * separator and manual selections, with optional date and filter rules. A new rule starts with all
 * values selected and with OR combination.
 */
using AboutWpf;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutWpfControl
{
    public class HLCExtractionRule
    {
        /// <summary>
        /// Placeholder in Title that SetTitle replaces with the target field's display name.
        /// </summary>
        public static readonly string TitleValueFieldName = "{FieldName}";

        public HLCExtractionRule()
        {
            IsAllSelect = true;
            Operand = ManualSelection.OperandType.OR;
        }

        /// <summary>
        /// Not serialized; SetTitle looks up the target field in this list.
        /// </summary>
        [XmlIgnore]
        public List<NPFieldInfo> FormatFields { get; set; }

        public string RuleKey { get; set; }
        public string Title { get; set; }
        public HLCExtractionType Type { get; set; }
        public string TargetField { get; set; }
        public HLCExtractionOrderType OrderType { get; set; }
        public List<HLCNumberRange> NumberRanges { get; set; }
        public ManualSelection.OperandType Operand { get; set; }

        /// <summary>
        /// Example: TargetField "Date" gives "Date_Value"; a null or empty TargetField gives the
        /// empty string.
        /// </summary>
        public string ImageSubstituteTargetField
        {
            get
            {
                if (string.IsNullOrEmpty(TargetField))
                {
                    return string.Empty;
                }
                else
                {
                    return string.Format("{0}_Value", TargetField);
                }
            }
        }
        public string SeparatorOption { get; set; }
        public List<ManualSelection> ManualSelections { get; set; }

        public HLCExtractionDateRule DateRule { get; set; }

        public bool IsAllSelect { get; set; }

        public HLCExtractionFilterRule FilterRule { get; set; }
    }
}
