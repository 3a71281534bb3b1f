/*
 * Formats a TimeSpan for countdown text by choosing one of three resource formats by its length.
 */
using System;
using AboutTouchContainerUpdate.Properties;

namespace AboutTouchContainerUpdate.ViewModel
{
    public static class TimeSpanExtensions
    {
        /// <summary>
        /// The remaining time as the countdown messages show it: h:mm:ss, mm:ss or ss.
        /// </summary>
        public static string ToFriendlyString(this TimeSpan timeSpan)
        {
            if (timeSpan.TotalHours >= 1)
            {
                // TotalHours keeps hours beyond a day, so 1 day 2 h 3 m 4 s gives 26, 3, 4.
                return string.Format(Resources.TimeSpanFormatHours, (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
            }
            if (timeSpan.TotalMinutes >= 1)
            {
                // Under an hour Minutes holds all the whole minutes, so 90 s gives 1 and 30.
                return string.Format(Resources.TimeSpanFormatMinutes, timeSpan.Minutes, timeSpan.Seconds);
            }
            return string.Format(Resources.TimeSpanFormatSeconds, timeSpan.Seconds);
        }
    }
}
