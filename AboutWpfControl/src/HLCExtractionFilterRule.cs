/*
 * Matching options for a filter rule; by default matching ignores case and uses the Str_Regular
 * condition type.
 */
using static AboutWpf.AlertRule;

namespace AboutWpfControl
{
    public class HLCExtractionFilterRule
    {
        public HLCExtractionFilterRule()
        {
            IgnoreCase = true;
            MatchType = AlertConditionType.Str_Regular;
        }

        public AlertConditionType MatchType { get; set; }
        public bool IgnoreCase { get; set; }
    }
}
