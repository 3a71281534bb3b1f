/*
 * Closes a dialog by setting DialogResult on the assigned Window: true for Ok, false for Cancel.
 * Window must be set first.
 */
using System.Windows;

namespace Hammock.TransferTool.ViewModel
{
    internal class WindowCloser : IWindowCloser
    {
        public void Ok()
        {
            Window.DialogResult = true;
        }

        public void Cancel()
        {
            Window.DialogResult = false;
        }

        public Window Window
        {
            get;
            set;
        }
    }
}
