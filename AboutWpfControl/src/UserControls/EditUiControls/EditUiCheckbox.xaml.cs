/*
 * Shows one field's edit settings as a single check box and reports its state through the IEditUi
 * members. The constructor stores the field and loads its label and default, and GetValue and
 * GetText then read the check box.
 */
using System;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls.EditUiControls
{
    /// <summary>
    /// EditUiCheckbox.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUiCheckbox : UserControl, AboutWpfControl.Workers.IEditUi
    {
        #region "プライベート変数"
        private readonly AboutWpfControl.Workers.SugarCrmField m_field;
        #endregion

        #region "コンストラクタ"
        /// <summary>
        /// InitializeComponent must run before LoadConfig, because LoadConfig writes to checkBox,
        /// which the XAML creates.
        /// </summary>
        public EditUiCheckbox(AboutWpfControl.Workers.SugarCrmField field)
        {
            this.m_field = field;
            InitializeComponent();

            this.LoadConfig(field.EditConfig);
        }

        private void LoadConfig(Workers.SugarCrmEditConfig config)
        {
            this.checkBox.Content = config.Label;

            // Only a default of exactly "1" checks the box, so null, empty, "0" or "true" all
            // leave it unchecked.
            this.checkBox.IsChecked = !string.IsNullOrEmpty(config.DefaultValue) && config.DefaultValue.Equals("1", StringComparison.CurrentCultureIgnoreCase);
        }
        #endregion

        #region "IEditUiのメンバ"

        public AboutWpfControl.Workers.SugarCrmField EditField
        {
            get { return m_field; }
        }
        public string GetValue()
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state counts as unchecked
            // here and in GetText.
            if (this.checkBox.IsChecked != true)
            {
                return "0";
            }

            return "1";
        }

        public string GetText()
        {
            if (this.checkBox.IsChecked != true)
            {
                return string.Empty;
            }

            return this.checkBox.Content.ToString();
        }

        #endregion
    }
}
