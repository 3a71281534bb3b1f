using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace AboutWpf.Styles
{
    /// <summary>
    /// A flat title-bar button (close, minimize ...) that lights up under the mouse. Its look is
    /// the style in SlickToggleButton.xaml (set here rather than through a theme dictionary, whose
    /// assembly attribute Mono cannot read); AboutContainer.Styles.SlickToggleButton derives from it.
    /// </summary>
    public class SlickToggleButton : ToggleButton
    {
        private static ResourceDictionary s_resources = null;

        public SlickToggleButton()
        {
            if (s_resources == null)
                s_resources = new ResourceDictionary { Source = new Uri("/AboutWpf;component/Styles/SlickToggleButton.xaml", UriKind.Relative) };
            this.Style = (Style)s_resources["SlickToggleButtonStyle"];
        }

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register("CornerRadius", typeof(string), typeof(SlickToggleButton), new PropertyMetadata("0"));

        /// <summary>
        /// The corners as text, as a CornerRadius is written: "2" or "0, 1, 0, 0"
        /// (top left, top right, bottom right, bottom left).
        /// </summary>
        public string CornerRadius
        {
            get { return (string)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
    }
}
