/*
 * Forwards clicks on the control's two navigation buttons to its NextButtonClicked and
 * PrevButtonClicked events, with this control as sender and empty args. Write-only properties set
 * each button's text and enabled state.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.Dialogs.HLCNavigationPages
{
    /// <summary>
    /// Interaction logic for PagePrevOrBackButtonControl.xaml
    /// </summary>
    public partial class PagePrevOrBackButtonControl : UserControl
    {
        /// <summary>
        /// This property has only a setter, so the caption cannot be read back through it.
        /// </summary>
        public string NextButtonText
        {
            set { textNextButton.Text = value; }
        }

        public string PrevButtonText
        {
            set { textPrevButton.Text = value; }
        }

        public bool NextButtonIsEnabled
        {
            set { buttonNext.IsEnabled = value; }
        }

        public bool PrevButtonIsEnabled
        {
            set { buttonPrev.IsEnabled = value; }
        }

        private void OnNextButtonClicked()
        {
            // Without subscribers the event field is null, and invoking it would throw, so the
            // click is ignored.
            if (NextButtonClicked != null)
            {
                NextButtonClicked(this, EventArgs.Empty);
            }
        }

        private void OnPrevButtonClicked()
        {
            if (PrevButtonClicked != null)
            {
                PrevButtonClicked(this, EventArgs.Empty);
            }
        }



        public PagePrevOrBackButtonControl()
        {
            // This must run before any property setter is used, because it assigns the named
            // elements those setters write to.
            InitializeComponent();
        }
        private void buttonPrev_Click(object sender, RoutedEventArgs e)
        {
            OnPrevButtonClicked();
        }

        private void buttonNext_Click(object sender, RoutedEventArgs e)
        {
            OnNextButtonClicked();
        }



        public event EventHandler NextButtonClicked;
        public event EventHandler PrevButtonClicked;
    }
}
