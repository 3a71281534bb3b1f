/*
 * Code-behind for a list box of selected tags. It stops the list box from scrolling on the mouse
 * wheel and raises a copy of the wheel event on the list box's parent, so an enclosing scroll area
 * scrolls instead.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Hammock.TransferTool.UserControls
{
    public partial class SelectedTags : UserControl
    {
        public SelectedTags()
        {
            InitializeComponent();
        }

        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled)
            {
                return;
            }
            // Marking the original event handled keeps the list box from scrolling itself. The
            // copy keeps the original device, timestamp and delta.
            e.Handled = true;
            var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
            eventArg.RoutedEvent = MouseWheelEvent;
            eventArg.Source = sender;
            var parent = ((Control)sender).Parent as UIElement;
            parent.RaiseEvent(eventArg);
        }
    }
}
