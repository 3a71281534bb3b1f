/*
 * Wraps a calendar element and passes its selection through SelectedDate. Reading SelectedDate
 * gets the calendar's date, and setting it writes the date straight to the calendar. Each
 * selection change is raised again as CalenderSelected, with empty arguments.
 */
using System;
using System.Windows.Controls;

namespace RenroVan.UserControls
{
    /// <summary>
    /// CalenderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class CalenderControl
    {
        public event EventHandler CalenderSelected;

        private void OnCalenderSelected()
        {
            if (CalenderSelected != null)
                CalenderSelected(this, EventArgs.Empty);
        }

        public DateTime SelectedDate
        {
            get
            {
                return GetCalenderDate();
            }
            set
            {
                SetCalenderDate(value);
            }
        }

        public CalenderControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When nothing is selected, this falls back to the current local date and time, so callers
        /// never receive a null date.
        /// </summary>
        private DateTime GetCalenderDate()
        {
            if (calendar.SelectedDate.HasValue)
                return calendar.SelectedDate.Value;

            return DateTime.Now;
        }

        private void Calendar_OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            OnCalenderSelected();
        }

        private void SetCalenderDate(DateTime dateTime)
        {
            calendar.SelectedDate = dateTime;
        }
    }
}
