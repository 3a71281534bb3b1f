using System;
using System.Text.RegularExpressions;
using static AboutWpf.AlertRule;

namespace AboutWpf.Utilities
{
    /// <summary>
    /// Matching of a value against the target of an alert rule or a filter, by condition type.
    /// No WPF type here, so it loads under Mono too.
    /// </summary>
    public static class AlertRuleExtension
    {
        /// <summary>
        /// Str_Normal: equal text; Str_Regular: the target is a regular expression found in the
        /// value (an invalid pattern matches nothing); Num_*: both texts read as numbers, else no
        /// match.
        /// </summary>
        public static bool IsMatchedAlertRuleParticularly(this string value, string target, AlertConditionType type)
        {
            value = value ?? string.Empty;
            target = target ?? string.Empty;
            switch (type)
            {
                case AlertConditionType.Str_Normal:
                    return value == target;
                case AlertConditionType.Str_Regular:
                    try
                    {
                        return Regex.IsMatch(value, target);
                    }
                    catch (ArgumentException)
                    {
                        return false;
                    }
                default:
                    double doubleValue, doubleTarget;
                    if (!double.TryParse(value, out doubleValue) || !double.TryParse(target, out doubleTarget))
                        return false;
                    return IsMatchedAlertRuleParticularly(doubleValue, doubleTarget, type);
            }
        }

        /// <summary>
        /// Compares two numbers by a Num_* condition; the Str_* conditions compare their texts.
        /// </summary>
        public static bool IsMatchedAlertRuleParticularly(double value, double target, AlertConditionType type)
        {
            switch (type)
            {
                case AlertConditionType.Num_Equal:
                    return value == target;
                case AlertConditionType.Num_NotEqual:
                    return value != target;
                case AlertConditionType.Num_Greater:
                    return value > target;
                case AlertConditionType.Num_GreaterEqual:
                    return value >= target;
                case AlertConditionType.Num_Less:
                    return value < target;
                case AlertConditionType.Num_LessEqual:
                    return value <= target;
                case AlertConditionType.Str_Normal:
                case AlertConditionType.Str_Regular:
                    return IsMatchedAlertRuleParticularly(value.ToString(), target.ToString(), type);
                default:
                    return false;
            }
        }
    }
}
