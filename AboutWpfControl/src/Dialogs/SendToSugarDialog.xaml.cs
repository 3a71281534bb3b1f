/*
 * Asks the user for a title, with caller-set texts for the heading, description and content label,
 * and accepts only when the title is not empty.
 */
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace AboutWpfControl.Dialogs
{
	/// <summary>
	/// SendToSugarDialog.xaml の相互作用ロジック
	/// </summary>
	public partial class SendToSugarDialog : Window
	{
		/// <summary>
		/// タイトル
		/// </summary>
		public string Subject
		{
			// Reads the title box directly, so after OK it holds the entered title.
			get { return this.textTitle.Text; }
			set { this.textTitle.Text = value; }
		}

		public string DialogTitle
		{
			set { this.textAppName.Text = value; }
		}

		public string Description
		{
			set { this.textDescription.Text = value; }
		}

		public string ContentLabel
		{
			set { this.textContent.Text = value; }
		}

		public SendToSugarDialog()
		{
			InitializeComponent();
		}

		private void buttonOK_Click(object sender, RoutedEventArgs e)
		{
            try
            {
                if (this.textTitle.Text == null) return;
                // An empty title shows a message and keeps the dialog open.
                if (string.IsNullOrEmpty(this.textTitle.Text))
                {
                    CustomMessageBox.Show("タイトルを入力してください。", AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                this.DialogResult = true;
            }
            catch { }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
		{
            // Setting DialogResult throws when the window was not shown with ShowDialog; the catch
            // swallows that and any other error.
            try { this.DialogResult = false; } catch { }
        }

        /// <summary>
        /// ウィンドウをドラッグ操作で移動する
        /// </summary>
        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left mouse button is down, hence the empty catch.
            try { this.DragMove(); } catch { }
        }

        private void buttonWindowClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try { this.Close(); } catch { }
        }
    }
}
