/*
 * Wraps a WPF calendar as a control that exposes one selected date and raises CalenderSelected
 * whenever the calendar's selection changes. On load it caps the displayed range at the current
 * moment.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RenroVan.UserControls
{
	public partial class CalenderControlMUI : UserControl
	{
        public event EventHandler CalenderSelected;
        /// <summary>
        /// Raised with empty args, and does nothing when no handler is subscribed.
        /// </summary>
        private void OnCalenderSelected()
        {
            if (CalenderSelected != null)
            {
                CalenderSelected(this, EventArgs.Empty);
            }
        }

        public DateTime SelectedDate 
        {
            // With nothing selected, this returns the current time rather than a date at midnight.
            get { return GetCalenderDate(); }            
            set { SetCalenderDate(value); }
        }

		public CalenderControlMUI()
		{
			InitializeComponent();
        }

        private DateTime GetCalenderDate()
        {
            if (calendar.SelectedDate.HasValue)
            {                
                return calendar.SelectedDate.Value;                
            }
            return DateTime.Now;
        }

        /// <summary>
        /// Fires for picks made by the user and also when the SelectedDate setter assigns a
        /// different date.
        /// </summary>
        private void Calendar_OnSelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            OnCalenderSelected();
        }

        private void SetCalenderDate(DateTime dateTime)
        {
            calendar.SelectedDate = dateTime;
        }

        private void CalenderControlMUI_OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception from setting the limit is swallowed so that loading continues.
                this.calendar.DisplayDateEnd = DateTime.Now;
            }
            catch (Exception)
            {
            }
        }
	}
}
