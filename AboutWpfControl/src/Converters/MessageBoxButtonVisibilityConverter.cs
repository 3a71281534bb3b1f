/*
 * Decides whether one dialog button is shown. The bound value is the MessageBoxButton set, and the
 * converter parameter names the button as a lowercase string such as "yes". The result is Visible
 * only when that button belongs to the set. Any other case gives Collapsed, including a missing or
 * non-string parameter. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace AboutWpfControl.Converters {
    [ValueConversion(typeof(MessageBoxButton), typeof(Visibility))]
    public class MessageBoxButtonVisibilityConverter : IValueConverter {
        private const string Cancel = "cancel";
        private const string No = "no";
        private const string Yes = "yes";
        private const string Ok = "ok";

        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture) {
            var visibility = Visibility.Collapsed;
            if (value is MessageBoxButton messageBoxButton &&
                parameter is string parameterControl) {
                // Example: YesNo with "cancel" gives Collapsed, while YesNoCancel with "cancel"
                // gives Visible. OK and any unlisted value fall to the default arm, which shows
                // only "ok". Matching is case-sensitive.
                visibility = messageBoxButton switch {
                    MessageBoxButton.OKCancel =>
                        (parameterControl == Ok || parameterControl == Cancel) ?
                        Visibility.Visible : Visibility.Collapsed,
                    MessageBoxButton.YesNo =>
                        (parameterControl == Yes || parameterControl == No) ?
                        Visibility.Visible : Visibility.Collapsed,
                    MessageBoxButton.YesNoCancel =>
                        (parameterControl == Yes || parameterControl == No || parameterControl == Cancel) ?
                        Visibility.Visible : Visibility.Collapsed,
                    _ => (parameterControl == Ok) ?
                        Visibility.Visible : Visibility.Collapsed
                };
            }
            return visibility;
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
