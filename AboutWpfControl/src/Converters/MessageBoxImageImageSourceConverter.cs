/*
 * Turns a MessageBoxImage into an ImageSource for the matching Windows system icon, using the
 * ToImageSource extension. Any value without its own arm, or an input that is not a
 * MessageBoxImage, gives the information icon. ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using DrawingIcon = System.Drawing.Icon;
using DrawingIconSystem = System.Drawing.SystemIcons;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;

namespace AboutWpfControl.Converters {
    [ValueConversion(typeof(MessageBoxImage), typeof(ImageSource))]
    public class MessageBoxImageImageSourceConverter : IValueConverter {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture) {
            // MessageBoxImage members share values (Warning equals Exclamation, and Error equals
            // Hand and Stop), so those aliases land in the same arms; None falls to the default.
            var drawingIcon = value is MessageBoxImage messageBoxImage ? messageBoxImage switch
            {
                MessageBoxImage.Warning => DrawingIconSystem.Exclamation,
                MessageBoxImage.Error => DrawingIconSystem.Hand,
                MessageBoxImage.Information => DrawingIconSystem.Information,
                MessageBoxImage.Question => DrawingIconSystem.Question,
                _ => DrawingIconSystem.Information,
            } : DrawingIconSystem.Information;
            return drawingIcon.ToImageSource();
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
