/*
 * Collects one line of text and one checkbox state. Callers set the labels, the length limit and
 * IsCheckEmptyInput through write-only properties before ShowDialog, then read InputString and
 * IsChecked afterwards. OK closes with DialogResult true only after the empty-input check passes,
 * and Cancel closes with false.
 */
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System.Windows;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// テキスト入力とチェックボックスひとつのダイアログ (SimpleTextDialog にチェックボックスを加えたもの)
    /// </summary>
    public partial class SimpleTextAndCheckDialog : Window
    {
        /// <summary>
        /// ウィンドウタイトル
        /// </summary>
        public string WindowTitle
        {
            set { this.Title = value; }
        }

        /// <summary>
        /// 入力欄説明テキスト
        /// </summary>
        public string InputTitle
        {
            set { this.textInputTitle.Text = value; }
        }

        /// <summary>
        /// 説明テキスト
        /// </summary>
        public string Description
        {
            set { this.textDescription.Text = value; }
        }

        /// <summary>
        /// チェックボックスのテキスト
        /// </summary>
        public string CheckTitle
        {
            set { this.checkBox.Content = value; }
        }

        /// <summary>
        /// チェックボックスの状態
        /// </summary>
        public bool IsChecked
        {
            // An unchecked or indeterminate (null) box reads as false.
            get { return this.checkBox.IsChecked == true; }
            set { this.checkBox.IsChecked = value; }
        }

        /// <summary>
        /// 入力できる最大文字数
        /// </summary>
        public int MaxLength
        {
            // Zero, the TextBox default, means no limit.
            set { this.textBoxInput.MaxLength = value; }
        }

        /// <summary>
        /// 入力文字列
        /// </summary>
        public string InputString
        {
            get { return this.textBoxInput.Text; }
        }

        /// <summary>
        /// 空行入力チェック
        /// </summary>
        public bool IsCheckEmptyInput { get; set; } = true;

        public SimpleTextAndCheckDialog()
        {
            this.InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // With IsCheckEmptyInput true (the default), an empty box shows a message built from
            // the input label, e.g. label 氏名 gives 氏名を入力してください。, and the dialog stays open; text
            // of only spaces still passes.
            if (this.IsCheckEmptyInput && string.IsNullOrEmpty(this.textBoxInput.Text))
            {
                CustomMessageBox.Show(string.Format("{0}を入力してください。", this.textInputTitle.Text), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // Setting DialogResult closes the modal dialog and makes ShowDialog return true.
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
