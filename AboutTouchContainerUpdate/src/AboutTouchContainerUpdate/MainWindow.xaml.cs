/*
 * Binds the window to the MainWindowViewModel that App assigns as DataContext, and ViewModel casts
 * it, so any other DataContext throws. Loading subscribes to WindowClosed before running
 * LoadedCommand, so a close requested during that command is still seen.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using AboutTouchContainerUpdate.Properties;
using AboutTouchContainerUpdate.ViewModel;

namespace AboutTouchContainerUpdate
{
    /// <summary>
    /// Shows the state of MainWindowViewModel; it closes when WindowClosed turns true and not before CanClose.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Title = MainWindowResource.WindowTitle;
            // new Uri throws if ReleaseNoteAddress is not an absolute URI, which fails the
            // window's construction.
            releaseNoteLink.NavigateUri = new Uri(Settings.Default.ReleaseNoteAddress);
        }

        private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == nameof(MainWindowViewModel.WindowClosed) && ViewModel.WindowClosed)
                {
                    // Invoke runs Close on the window's own thread, whichever thread raised
                    // PropertyChanged.
                    Dispatcher.Invoke(Close);
                }
            };
            ViewModel.LoadedCommand.Execute(null);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // The Close above also passes through here, so the window stays open while CanClose is
            // false.
            e.Cancel = !ViewModel.CanClose;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.AbsoluteUri);
            e.Handled = true;
        }
    }
}
