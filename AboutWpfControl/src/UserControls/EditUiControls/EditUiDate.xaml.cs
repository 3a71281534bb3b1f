/*
 * Shows one field's edit settings as a labelled date picker and returns the chosen date as text,
 * formatted with the field's DateFormats. The constructor stores the field, builds the visual tree
 * and then loads the label and the default date.
 */
using System;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls.EditUiControls
{
    /// <summary>
    /// EditUiDate.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUiDate : UserControl, AboutWpfControl.Workers.IEditUi
    {
        #region "プライベート変数"
        private readonly AboutWpfControl.Workers.SugarCrmField m_field;
        #endregion

        #region "コンストラクタ"
        public EditUiDate(AboutWpfControl.Workers.SugarCrmField field)
        {
            this.m_field = field;
            InitializeComponent();

            this.LoadConfig(field.EditConfig);
        }

        private void LoadConfig(Workers.SugarCrmEditConfig config)
        {
            this.fieldTextBlock.Text = config.Label;

            // Today's date is set first so that a missing or unparsable default still leaves a
            // date selected. For example, a DefaultValue of "abc" keeps the current date.
            this.datePicker.SelectedDate = DateTime.Now;

            DateTime date;
            // TryParse follows the current culture, so the same default string can parse
            // differently on machines with other culture settings.
            if (!string.IsNullOrEmpty(config.DefaultValue) && DateTime.TryParse(config.DefaultValue, out date))
            {
                this.datePicker.SelectedDate = date;
            }
        }
        #endregion

        #region "IEditUiのメンバ"

        public AboutWpfControl.Workers.SugarCrmField EditField
        {
            get { return m_field; }
        }
        public string GetValue()
        {
            if (this.datePicker.SelectedDate != null)
            {
                // Null is returned only when the user has cleared the picker.
                return this.datePicker.SelectedDate.Value.ToString(this.m_field.EditConfig.DateFormats);
            }

            return null;
        }

        /// <summary>
        /// The display text and the stored value are the same formatted string.
        /// </summary>
        public string GetText()
        {
            return this.GetValue();
        }

        #endregion
    }
}
