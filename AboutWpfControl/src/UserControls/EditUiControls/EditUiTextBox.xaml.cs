/*
 * Edits a field as a single-line text box, filled from the edit config's label and default value.
 * GetValue and GetText both return the typed text after the Required check.
 */
using System.Windows.Controls;
using AboutWpfControl.Workers;

namespace AboutWpfControl.UserControls.EditUiControls
{
    /// <summary>
    /// EditUiTextBox.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUiTextBox : UserControl, IEditUi
    {
        private readonly SugarCrmField m_field;
        private SugarCrmEditConfig m_config;

        public EditUiTextBox(SugarCrmField field)
        {
            m_field = field;
            InitializeComponent();
            LoadConfig(field.EditConfig);

            // note 欄は入力項目を広げる
            if (field.Name == "note")
            {
                // This runs after LoadConfig. Only a field named exactly "note" (case-sensitive)
                // gets the wider 300-unit box; every other field keeps the width set in XAML.
                textBox.Width = 300;
            }
        }

        private void LoadConfig(SugarCrmEditConfig config)
        {
            m_config = config;
            fieldTextBlock.Text = config.Label;
            textBox.Text = config.DefaultValue;
        }

        public SugarCrmField EditField => m_field;

        public string GetValue()
        {
            var result = textBox.Text;
            // Null or empty text fails a Required field with InputRequired and a message built
            // from the label. Spaces alone count as input.
            if (m_config.Required && string.IsNullOrEmpty(result))
            {
                throw new AboutWpfControl.Workers.EditUiException(
                    AboutWpfControl.Workers.EditUiException.EditUiErrorType.InputRequired, EditField.Label + "を入力してください。");
            }
            return result;
        }

        public string GetText()
        {
            return GetValue();
        }
    }
}
