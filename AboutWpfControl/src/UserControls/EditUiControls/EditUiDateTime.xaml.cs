/*
 * Edits a date-and-time field through a date picker plus hour, minute and second boxes, and
 * returns the combined value formatted with the field's DateFormats. LoadConfig presets today's
 * date and replaces all four parts when the default parses as a date. GetText returns the same
 * string as GetValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AboutWpfControl.Workers;

namespace AboutWpfControl.UserControls.EditUiControls
{
    /// <summary>
    /// EditUiDateTime.xaml の相互作用ロジック
    /// </summary>
    public partial class EditUiDateTime : UserControl, IEditUi
    {
        private readonly SugarCrmField m_field;

        public EditUiDateTime(SugarCrmField field)
        {
            m_field = field;
            InitializeComponent();
            LoadConfig(field.EditConfig);
        }

        private void LoadConfig(SugarCrmEditConfig config)
        {
            fieldTextBlock.Text = config.Label;
            // Only the date is preset here; the time boxes keep their XAML contents unless a
            // default parses. For example, a default whose time of day is 3:04:05 puts 03, 04 and
            // 05 into the boxes.
            datePicker.SelectedDate = DateTime.Now;
            
            if (!string.IsNullOrEmpty(config.DefaultValue) && DateTime.TryParse(config.DefaultValue, out var defaultDate))
            {
                datePicker.SelectedDate = defaultDate;
                comboHour.Text = defaultDate.Hour.ToString("00");
                comboMinute.Text = defaultDate.Minute.ToString("00");
                comboSecond.Text = defaultDate.Second.ToString("00");
            }
        }

        public SugarCrmField EditField => m_field;

        public string GetValue()
        {
            // If no date is selected, this returns null rather than an empty string. Otherwise the
            // picker's time of day is dropped and the three box values are used in its place.
            if (!datePicker.SelectedDate.HasValue)
                return null;

            var date = datePicker.SelectedDate.Value;
            var hour = int.Parse(comboHour.Text);
            var minute = int.Parse(comboMinute.Text);
            var second = int.Parse(comboSecond.Text);

            var result = new DateTime(date.Year, date.Month, date.Day, hour, minute, second);
            return result.ToString(m_field.EditConfig.DateFormats);
        }

        public string GetText()
        {
            return GetValue();
        }
    }
}
