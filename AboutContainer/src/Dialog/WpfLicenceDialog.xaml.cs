using System.Windows;
using System.Windows.Media;
using AboutWpf;

namespace AboutContainer.Dialog
{
    /// <summary>
    /// Lets the user type a licence key. It only hands the text back (LicenceKey after OK): the
    /// caller gives it to its install manager, which decides whether it is valid.
    /// </summary>
    public partial class WpfLicenceDialog : Window
    {
        public WpfLicenceDialog()
        {
            InitializeComponent();
            WpfConstants.SetDefault(this);
        }

        /// <summary>
        /// The logo above the input (none when null).
        /// </summary>
        public ImageSource LogoImage
        {
            get { return this.imageLogo.Source; }
            set
            {
                this.imageLogo.Source = value;
                this.imageLogo.Visibility = value == null ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// The key as typed (trimmed); null until OK.
        /// </summary>
        public string LicenceKey { get; private set; }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            this.LicenceKey = this.textLicenceKey.Text.Trim();
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
