/*
 * View shown while tags load. Once its busy indicator has loaded, it reaches into the indicator's
 * template to size the busy content and progress bar to this control's width, remove the outer
 * border and reuse this control's background.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AboutWpfControl;
using Hammock.TransferTool.ViewModel;

namespace Hammock.TransferTool.UserControls.States
{
    public partial class LoadingTags : UserControl
    {
        public LoadingTags()
        {
            InitializeComponent();
        }
        
        private void BusyIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            var busyIndicator = (Xceed.Wpf.Toolkit.BusyIndicator)sender;
            // The template walk expects busycontent's first child to be a Border whose own first
            // child is another Border.
            var busycontent = (FrameworkElement)VisualTreeHelper.GetChild(
                busyIndicator.FindDescendant(new NameMatchUIElementRule("busycontent")), 0);
            var border1 = (Border)VisualTreeHelper.GetChild(busycontent, 0);
            var border2 = (Border)VisualTreeHelper.GetChild(border1, 0);
            busycontent.Width = ActualWidth;
            border1.BorderThickness = new Thickness(0);
            border2.Background = Background;
            ((ProgressBar) border2.FindDescendant(new TypeMatchUIElementRule(typeof (ProgressBar)))).Width = ActualWidth;
        }

    }
}
