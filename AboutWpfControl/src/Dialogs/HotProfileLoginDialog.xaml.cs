/*
 * Drives a login dialog. Assigning History fills the server list from saved connection records and
 * selects the first one, which raises ComboServer_OnSelectionChanged to restore that record's code
 * and, when remembered, its user and password. The login button passes the entered values to
 * LoginFunction and closes with a true result only when it returns true. Callers must assign
 * LoginFunction before the user clicks login.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;

namespace AboutWpfControl.Dialogs
{

    /// <summary>
    /// HotProfileLoginDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class HotProfileLoginDialog
    {
        /// <summary>
        /// Arguments are server text, code, user, password and the remember-password flag, in that
        /// order; a true result counts as a successful login.
        /// </summary>
        public Func<string, string, string, string, bool, bool> LoginFunction { get; set; } = null;

        public System.Windows.Media.Imaging.BitmapImage Logo
        {
            set
            {
                // Logo is write-only: the image is stored in the dialog's resources under this key
                // rather than in a field.
                Resources["imageIcon"] = value;
            }
        }

        public HotProfileSavedConnection History {
            set {
                // A null history is ignored, so the combo keeps whatever items it already had.
                if (value == null) return;
                comboServer.ItemsSource = value.ConnectionRecords;
                try
                {
                    if (0 < value.ConnectionRecords.Count)
                    {
                        // Changing the selection raises ComboServer_OnSelectionChanged, which
                        // fills the other fields before the check below.
                        comboServer.SelectedIndex = 0;
                        // The checkbox was just set from the first record, so focus goes to the
                        // user box only when that record's credentials were not restored.
                        if (checkRememberPassword.IsChecked != true)
                        {
                            textBoxUser.Focus();
                        }
                    }
                }
                catch
                {
                    // 何でもすくってスルー
                }
            }
        }

        public HotProfileLoginDialog()
        {
            InitializeComponent();
        }

        #region イベントハンドラ

        /// <summary>
        /// Loginボタンをクリックしたときのアクション
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonLoginOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a login function the click does nothing and the dialog stays open.
                if (LoginFunction == null) return;

                Mouse.OverrideCursor = Cursors.Wait;
                // A false result returns here, leaving the dialog open with no message.
                if (!LoginFunction(comboServer.Text, textBoxCode.Text, textBoxUser.Text, passwordBoxPassword.Password, checkRememberPassword.IsChecked == true)) return;
            }
            catch (Exception ex)
            {
                // Any exception from the login function is shown to the user, and the dialog stays
                // open for another attempt.
                CustomMessageBox.Show(ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            finally
            {
                // Runs on every path, including the early returns, so the wait cursor never stays
                // set.
                Mouse.OverrideCursor = null;
            }
            // Only reached when LoginFunction returned true.
            DialogResult = true;      // this will close the window, true: login succeeded
        }

        /// <summary>
        /// Cancelボタンをクリックしたときのアクション
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonLoginCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;      // this will close the window, false: user cancels the login
        }

        /// <summary>
        /// ウインドウ"閉じる"ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, the same as
            // Cancel.
            Close();
        }

        /// <summary>
        /// タイトルバークリックすると、メニューを掴んで移動できる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; that is logged rather
                // than allowed to crash the dialog.
                DragMove();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("HeaderBorder_MouseLeftButtonDown", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
            }
        }

        private void ComboServer_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (comboServer.SelectedItem == null) return;
                // Selected items that are not connection records are ignored.
                if (!(comboServer.SelectedItem is HotProfileConnectionRecord con)) return;

                textBoxCode.Text = con.Code;
                if (con.RememberMe)
                {
                    textBoxUser.Text = con.User;
                    passwordBoxPassword.Password = con.Password;
                    checkRememberPassword.IsChecked = con.RememberMe;
                }
                else
                {
                    // Clears the fields so credentials from a previously selected record do not
                    // carry over.
                    textBoxUser.Text = string.Empty;
                    passwordBoxPassword.Password = string.Empty;
                    checkRememberPassword.IsChecked = false;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("接続情報の復元に失敗しました。", ex, $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
            }
        }
        #endregion
    }
}
