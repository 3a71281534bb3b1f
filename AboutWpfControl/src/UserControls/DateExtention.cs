/*
 * Extension methods that snap a DateTime to the first or last day of its month or year. Each
 * result is built from year, month and day alone, so the time of day is dropped and Kind is
 * Unspecified.
 */
using System;

namespace AboutWpfControl.UserControls
{
    public static class DateExtention
    {
        /// <summary>
        /// 指定した日付の月初の日付を取得します。
        /// </summary>
        public static DateTime BeginOfMonth(this DateTime source)
        {
            return new DateTime(source.Year, source.Month, 1);
        }

        /// <summary>
        /// 指定した日付の月末の日付を取得します。
        /// </summary>
        public static DateTime EndOfMonth(this DateTime source)
        {
            // DaysInMonth accounts for month length and leap years; for example, February 2024
            // gives 29.
            var day = DateTime.DaysInMonth(source.Year, source.Month);
            return new DateTime(source.Year, source.Month, day);
        }

        /// <summary>
        /// 指定した日付の年初の日付を取得します。
        /// </summary>
        public static DateTime BeginOfYear(this DateTime source)
        {
            return new DateTime(source.Year, 1, 1);
        }

        /// <summary>
        /// 指定した日付の年末の日付を取得します。
        /// </summary>
        public static DateTime EndOfYear(this DateTime source)
        {
            return new DateTime(source.Year, 12, 31);
        }
    }
}
