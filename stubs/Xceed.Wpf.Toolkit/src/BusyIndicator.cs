// Stand-in for the Extended WPF Toolkit's BusyIndicator (Xceed.Wpf.Toolkit), which no registry here serves. It is the
// only type of the toolkit that 004 uses (LoadLocationsControl, LoadingTags), mapped to the toolkit's XAML namespace.
// Its template (Themes/Generic.xaml) keeps the parts that 004's Loaded handlers walk: an element named "busycontent"
// whose first child holds a Border, in it a Border, in that a ProgressBar.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Shows its content, and over it an indeterminate progress bar while IsBusy.</summary>
    public class BusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty =
            DependencyProperty.Register(nameof(IsBusy), typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

        static BusyIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BusyIndicator), new FrameworkPropertyMetadata(typeof(BusyIndicator)));
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
    }
}
