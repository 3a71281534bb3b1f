/*
 * Wraps a column for display, taking its text and name from the ColumnItem when one is given and
 * otherwise from the DocumentField's name, and keeps both source objects.
 */
using AboutPlugin;

namespace AboutWpfControl
{
    public class ColumnItemData
    {
        public string Text { get; private set; }
        public string Name { get; private set; }
        public ColumnItem Item { get; private set; }
        public DocumentField DocField { get; private set; }
        
        public ColumnItemData(ColumnItem item, DocumentField documentField)
        {
            // With no item, Text and Name both fall back to the field's name, so documentField
            // must be non-null in that case.
            if (item == null)
            {
                Text = documentField.Name;
                Name = documentField.Name;
            }
            else
            {
                Text = item.Text;
                Name = item.Name;
            }
            Item = item;
            this.DocField = documentField;

        }

        /// <summary>
        /// Text-only entry: Name and DocField stay null.
        /// </summary>
        public ColumnItemData(string text)
        {
            Text = text;
            Item = null;
        }
    }
}
