/*
 * Sets a control's title from its rule, replacing the "{FieldName}" placeholder in the rule title
 * with the FieldName of the format field whose Field equals the rule's target field.
 */
using AboutWpf;
using AboutWpf.Utilities;
using System;
using System.Linq;

namespace AboutWpfControl
{
    public static class IHLCExtractionControlExtension
    {
        public static void SetTitle(this IHLCExtractionControl cnt)
        {
            var formatFields = cnt.Rule.FormatFields;
            var targetField = formatFields.FirstOrDefault(f => f.Field == cnt.Rule.TargetField);
            // If no format field matches, the title is left unchanged; FormatFields and Title must
            // be non-null.
            if (targetField == null)
            {
                return;
            }
            cnt.Title = cnt.Rule.Title.Replace(HLCExtractionRule.TitleValueFieldName, targetField.FieldName);
        }
    }
}
