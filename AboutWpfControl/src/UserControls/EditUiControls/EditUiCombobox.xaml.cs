/*
 * Shows a field's choices from its edit config in a drop-down and returns the chosen entry as a
 * string. The constructor stores the field, builds the XAML controls, and then loads the config,
 * which fills the label and items and picks a first selection. GetValue enforces the Required
 * flag, and GetText returns the shown text.
 */
using System.Windows.Controls;
using AboutWpfControl.Workers;

namespace AboutWpfControl.UserControls.EditUiControls
{
    /// <summary>
    /// EditUiCombobox.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUiCombobox : UserControl, IEditUi
    {
        private readonly SugarCrmField m_field;
        /// <summary>
        /// Kept from LoadConfig so that GetValue can check Required later.
        /// </summary>
        private SugarCrmEditConfig m_config;

        public EditUiCombobox(SugarCrmField field)
        {
            m_field = field;
            InitializeComponent();
            LoadConfig(field.EditConfig);
        }

        private void LoadConfig(SugarCrmEditConfig config)
        {
            m_config = config;
            fieldTextBlock.Text = config.Label;
            comboBox.ItemsSource = config.Definition;
            try
            {
                // With no default, a required field with at least one item starts on the first
                // item, and an optional field starts with nothing selected. Any exception raised
                // while selecting is swallowed, so the list simply has no preset choice.
                if (string.IsNullOrEmpty(config.DefaultValue))
                {
                    if (config.Definition.Count > 0 && config.Required)
                        comboBox.SelectedIndex = 0;
                }
                else
                {
                    comboBox.SelectedValue = config.DefaultValue;
                }
            }
            catch { }
        }

        public SugarCrmField EditField => m_field;

        public string GetValue()
        {
            if (m_config.Required && comboBox.SelectedIndex < 0)
            {
                throw new AboutWpfControl.Workers.EditUiException(
                    AboutWpfControl.Workers.EditUiException.EditUiErrorType.InputRequired, EditField.Label + "を入力してください。");
            }
            if (comboBox.SelectedValue == null)
                return string.Empty;

            return comboBox.SelectedValue.ToString();
        }

        public string GetText()
        {
            if (comboBox.SelectedValue != null)
                return comboBox.Text;

            return string.Empty;
        }
    }
}
