/*
 * A named choice that expands to a list of values, compared using MatchType and combined with
 * Operand (OR or AND); XmlSerializer writes each value as a Value element.
 */
using AboutWpf;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AboutWpfControl
{
    public class ManualSelection
    {
        public enum OperandType
        {
            OR,
            AND
        }

        public string Text { get; set; }

        [XmlArrayItem("Value")]
        public List<string> Values { get; set; }

        public AlertRule.AlertConditionType MatchType { get; set; }

        public OperandType Operand { get; set; }
    }
}
