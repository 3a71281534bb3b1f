/*
 * Scanner selection window, draggable by its title area, that clears any application-wide override
 * cursor while open and restores the saved cursor when it closes.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using AboutWpf;

namespace RenroVan.Dialogs
{
    /// <summary>
    /// CanonScannerSelecterDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CanonScannerSelecterDialog : Window
    {
        private Cursor m_cacheCursor;

        public CanonScannerSelecterDialog()
        {
            InitializeComponent();
            WpfConstants.SetDefault(this);
        }

        private void InputTitleControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount <= 1)
            {
                DragMove();
            }
        }

        private void RootWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Saved so Closing can put back whatever override cursor, such as a wait cursor, was
            // active when the window opened.
            m_cacheCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = null;
        }

        private void RootWindow_Closing(object sender, CancelEventArgs e)
        {
            Mouse.OverrideCursor = m_cacheCursor;
        }
    }
}
