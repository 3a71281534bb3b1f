/*
 * Converts a string to Visible when it has at least one character, and to Collapsed when it is
 * null, empty or not a string; converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AboutWpfControl.Converters {
    [ValueConversion(typeof(string), typeof(Visibility))]
    public class ContentVisibilityConverter : IValueConverter {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture) {
            // Whitespace-only text counts as content, so it stays Visible.
            if (value is string content)
                return string.IsNullOrEmpty(content)
                    ? Visibility.Collapsed : Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
