/*
 * Holds the selection made for one extraction rule and tests document values against it. The
 * selection is Value for a Combobox rule, or Values for MultiCombo and FilterMultiCombo; any other
 * type yields no selection. When the rule has no manual selections, the selected strings are
 * compared literally. Otherwise each selected string names a ManualSelection whose values, match
 * type and operand are used instead. IsMatchingValues splits the target by a separator and accepts
 * it when any piece matches, while MatchingValues lists the concrete values the selection expands
 * to.
 */
using AboutWpf.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AboutWpfControl
{
    public class HLCExtractionRuleResult
    {
        public HLCExtractionRuleResult()
        {
            // The default predicate rejects every string, so the property is not null unless a
            // caller sets it to null.
            this.FuncIsMatchedRule = (string str) =>
            {
                return false;
            };
        }

        public HLCExtractionRule Rule { get; set; }
        public string Value { get; set; }
        public List<string> Values { get; set; }

        public bool IsMatchingValues(string targetValue, string separator)
        {
            if (this.Rule == null)
            {
                return false;
            }

            // Only Combobox and the two multi types produce a selection; any other type, or a null
            // selection, returns false.
            HashSet<string> selectionValues = null;

            if (this.Rule.Type == HLCExtractionType.Combobox)
            {
                if (Value != null)
                {
                    selectionValues = new HashSet<string>();
                    selectionValues.Add(this.Value);
                }
            }
            else if (this.Rule.Type == HLCExtractionType.MultiCombo
                || this.Rule.Type == HLCExtractionType.FilterMultiCombo)
            {
                if (this.Values != null)
                {
                    selectionValues = new HashSet<string>(this.Values);
                }
            }

            if (selectionValues == null)
            {
                return false;
            }

            bool result = false;
            // With no manual selections the selected strings themselves are compared exactly,
            // combined with OR.
            if (this.Rule.ManualSelections == null || this.Rule.ManualSelections.Count <= 0)
            {
                result = IsMatchedSelectedValue(targetValue, selectionValues, separator, AboutWpf.AlertRule.AlertConditionType.Str_Normal, ManualSelection.OperandType.OR);
            }
            else
            {
                // The result is that of the last manual selection evaluated, stopping at the first
                // match; if no selected string names a ManualSelection with values, it stays true.
                result = true;
                foreach (var selectionValue in selectionValues)
                {
                    var ms = this.Rule.ManualSelections.Find(s => s.Text == selectionValue);
                    if (ms != null && ms.Values != null)
                    {
                        var values = new HashSet<string>(ms.Values);
                        result = IsMatchedSelectedValue(targetValue, values, separator, ms.MatchType, ms.Operand);
                        if (result)
                        {
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public HashSet<string> MatchingValues
        {
            get
            {
                List<string> matchingValues = null;
                // A null selection becomes an empty list, giving an empty set; Rule must be
                // non-null here because its ManualSelections is read directly.
                var selectionValues = this.GetCosmeticSelectionValues() ?? new List<string>();

                if (this.Rule.ManualSelections == null || this.Rule.ManualSelections.Count <= 0)
                {
                    matchingValues = selectionValues;
                }
                else
                {
                    matchingValues = new List<string>();
                    foreach (var selectionValue in selectionValues)
                    {
                        var ms = this.Rule.ManualSelections.Find(s => s.Text == selectionValue);
                        if (ms != null && ms.Values != null)
                        {
                            // Example: selecting "Red" whose manual selection holds "#f00" and
                            // "red" adds those two values; selected strings with no manual
                            // selection add nothing, and the HashSet drops duplicates across
                            // selections.
                            matchingValues.AddRange(ms.Values);
                        }
                    }
                }
                return new HashSet<string>(matchingValues);
            }
        }

        /// <summary>
        /// Same type-based choice as IsMatchingValues, but as a list; for the multi types it
        /// returns the Values list itself.
        /// </summary>
        List<string> GetCosmeticSelectionValues()
        {
            if (this.Rule == null)
            {
                return null;
            }

            List<string> selectionValues = null;

            if (this.Rule.Type == HLCExtractionType.Combobox)
            {
                if (Value != null)
                {
                    selectionValues = new List<string>();
                    selectionValues.Add(this.Value);
                }
            }
            else if (this.Rule.Type == HLCExtractionType.MultiCombo
                || this.Rule.Type == HLCExtractionType.FilterMultiCombo)
            {
                if (this.Values != null)
                {
                    selectionValues = this.Values;
                }
            }
            return selectionValues;
        }

        bool IsMatchedSelectedValue(string targetValue, HashSet<string> values, string separator,
            AboutWpf.AlertRule.AlertConditionType type, ManualSelection.OperandType opr)
        {
            var result = false;

            // Without a target or a separator the whole target is tested as one value.
            if (string.IsNullOrEmpty(targetValue)
                || string.IsNullOrEmpty(separator))
            {
                return IsContainsValue(targetValue, values, type, opr);
            }

            // Example: "a;b" with separator ";" tests "a" and then "b", stopping at the first
            // match; StringSplitOptions.None keeps empty pieces, so "a;;b" also tests an empty
            // string.
            var strs = targetValue.Split(new string[] { separator }, StringSplitOptions.None);
            if (strs == null || strs.Length == 0)
            {
                return false;
            }

            foreach (var str in strs)
            {
                result = IsContainsValue(str, values, type, opr);
                if (result)
                {
                    break;
                }
            }
            return result;
        }

        bool IsContainsValue(string targetValue, HashSet<string> values,
            AboutWpf.AlertRule.AlertConditionType type, ManualSelection.OperandType opr)
        {
            // An empty value set matches only a null or empty target.
            if (values == null || values.Count <= 0)
            {
                return string.IsNullOrEmpty(targetValue);
            }
            // Str_Normal is exact, case-sensitive membership in the set; the operand is ignored.
            if (type == AboutWpf.AlertRule.AlertConditionType.Str_Normal)
            {
                return values.Contains(targetValue);
            }
            else
            {
                // The first comparison seeds matched, and combining it with itself leaves it
                // unchanged; AND then stops at the first false and OR at the first true, so AND
                // needs every value to match and OR needs any one.
                bool? matched = null;
                foreach (var value in values)
                {
                    var b = AboutWpf.Utilities.AlertRuleExtension.IsMatchedAlertRuleParticularly(targetValue, value, type);
                    if (!matched.HasValue)
                    {
                        matched = b;
                    }
                    if (opr == ManualSelection.OperandType.AND)
                    {
                        matched = matched.Value & b;
                        if (matched == false)
                        {
                            break;
                        }
                    }
                    else if (opr == ManualSelection.OperandType.OR)
                    {
                        matched = matched.Value | b;
                        if (matched == true)
                        {
                            break;
                        }
                    }
                }
                return matched.Value;
            }
        }

        public HLCNumberRange NumberRange { get; set; }

        public bool IsSelectedAllValue { get; set; }

        public Func<string, bool> FuncIsMatchedRule { get; set; }
    }

    /// <summary>
    /// Defaults span the whole int range, from int.MinValue to int.MaxValue.
    /// </summary>
    public class HLCNumberRange
    {
        public HLCNumberRange()
        {
            this.StartValue = int.MinValue;
            this.EndValue = int.MaxValue;
        }

        public int StartValue { get; set; }
        public int EndValue { get; set; }
    }
}
