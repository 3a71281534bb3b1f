/*
 * Helpers for the message box. One wraps a Win32 icon's handle as a WPF ImageSource at the icon's
 * native size. The other adds a leading underscore access key to a caption that has none.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace AboutWpfControl.Dialogs.WPFCustomMessageBox {
    internal static class Util {
        internal static ImageSource ToImageSource(this Icon icon) {
            ImageSource imageSource = Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            return imageSource;
        }

        internal static string TryAddKeyboardAccellerator(this string input) {
            if (input.Contains("_")) return input;
            return "_" + input;
        }
    }
}
