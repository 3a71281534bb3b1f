using System;
using System.Windows;
using System.Windows.Media;
using AboutPlugin;
using AboutUtil;
using AboutWpf;

namespace AboutContainer.Dialog
{
    /// <summary>
    /// Asks for user name and password and logs in through the login manager; closes with true
    /// once the login succeeds, with false on cancel.
    /// </summary>
    public partial class WpfLoginDialog : Window
    {
        public WpfLoginDialog()
        {
            InitializeComponent();
            WpfConstants.SetDefault(this);
        }

        /// <summary>
        /// The logo above the inputs (none when null).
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

        public IAboutLoginManager LoginManager { get; set; }

        /// <summary>
        /// A login the manager refuses (it throws) is shown, and the dialog stays open.
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.LoginManager.LoginUser(this.textUser.Text, this.passwordBox.Password);
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("ログインに失敗しました。", ex, typeof(WpfLoginDialog).FullName + ".buttonOK_Click");
                this.textMessage.Text = "ログインできませんでした。" + ex.Message;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
