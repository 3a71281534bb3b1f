using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

// The HotList settings classes, read and written by XmlSerializer. Their fields hold no WPF type,
// so they load under Mono; the two WPF-typed properties are non-virtual and XmlIgnore'd.
namespace AboutWpf
{
    /// <summary>
    /// An alert rule: the target field's value compared with the condition value, further rules
    /// coupled by And/Or; the rule with the highest priority number wins.
    /// </summary>
    public class AlertRule
    {
        public enum AlertConditionType
        {
            /// <summary>文字列: 一致</summary>
            Str_Normal,
            /// <summary>文字列: 正規表現</summary>
            Str_Regular,
            /// <summary>数値: =</summary>
            Num_Equal,
            /// <summary>数値: ≠</summary>
            Num_NotEqual,
            /// <summary>数値: &gt;</summary>
            Num_Greater,
            /// <summary>数値: &gt;=</summary>
            Num_GreaterEqual,
            /// <summary>数値: &lt;</summary>
            Num_Less,
            /// <summary>数値: &lt;=</summary>
            Num_LessEqual,
        }

        public string TargetField { get; set; }
        public AlertConditionType ConditionType { get; set; }
        public AlertConditionValue ConditionValue { get; set; }
        public List<AlertCouplingCondition> CouplingConditions { get; set; } = new List<AlertCouplingCondition>();
        public string MatchedValue { get; set; }
        public int PriorityNumber { get; set; }

        private object m_alertImage = null;
        /// <summary>
        /// The image shown for a row that the rule matches.
        /// </summary>
        [XmlIgnore]
        public BitmapImage AlertImage
        {
            get { return m_alertImage as BitmapImage; }
            set { m_alertImage = value; }
        }
    }

    /// <summary>
    /// The value a rule compares with: the text itself, or the name of a column of the same row.
    /// </summary>
    public class AlertConditionValue
    {
        public enum ValueType
        {
            Constant,
            FromDataTable,
        }

        public ValueType Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A further condition coupled to an alert rule by And or Or.
    /// </summary>
    public class AlertCouplingCondition
    {
        public enum AlertCouplingConditionType
        {
            And,
            Or,
        }

        public AlertCouplingConditionType CouplingConditionType { get; set; }
        public string TargetField { get; set; }
        public AlertRule.AlertConditionType ConditionType { get; set; }
        public AlertConditionValue ConditionValue { get; set; }
    }

    /// <summary>
    /// A field shown in a list: name, title, type, alignment, visibility and width.
    /// </summary>
    public class NPFieldInfo
    {
        public enum NPFieldType
        {
            String,
            Number,
            Numeric = Number,
        }

        public string Field { get; set; }
        public string FieldName { get; set; }
        public NPFieldType FieldType { get; set; }

        [XmlIgnore]
        public HorizontalAlignment? Align
        {
            get { return AlignValue == null ? (HorizontalAlignment?)null : (HorizontalAlignment)Enum.Parse(typeof(HorizontalAlignment), AlignValue); }
            set { AlignValue = value?.ToString(); }
        }
        /// <summary>
        /// Align as written in the settings (Left, Center, Right, Stretch).
        /// </summary>
        [XmlElement("Align")]
        public string AlignValue { get; set; }

        public bool IsVisible { get; set; } = true;
        public int? Width { get; set; }
    }

    /// <summary>
    /// A field the list is grouped by.
    /// </summary>
    public class NPGroupField : NPFieldInfo
    {
    }

    /// <summary>
    /// Date fields: the unit of a relative date.
    /// </summary>
    public class NPDateField
    {
        public enum DateDescriptionType
        {
            Day,
            Month,
            Year,
        }
    }

    /// <summary>
    /// Merged lists: the order the merged rows are taken in (Customer: descending).
    /// </summary>
    public class MergedListConfigure
    {
        public enum MergeOrderType
        {
            Customer,
            Normal,
        }
    }

    /// <summary>
    /// A sort rule of a list; the settings carry a list of them, no member is read.
    /// </summary>
    public class FieldSortRule
    {
    }
}
