using System.Windows;
using System.Windows.Media;

namespace AboutWpf
{
    /// <summary>
    /// The look every window of the programs shares.
    /// </summary>
    public static class WpfConstants
    {
        /// <summary>
        /// The font the windows use (the first one installed).
        /// </summary>
        public const string DefaultFontFamily = "Meiryo UI, Yu Gothic UI, MS UI Gothic";

        /// <summary>
        /// Sets the default font, sharp text and pixel-aligned layout on a window.
        /// </summary>
        public static void SetDefault(Window window)
        {
            window.FontFamily = new FontFamily(DefaultFontFamily);
            window.UseLayoutRounding = true;
            TextOptions.SetTextFormattingMode(window, TextFormattingMode.Display);
        }
    }
}
