/*
 * A modal dialog that asks for a text entry under a caller-supplied title, label and description,
 * and exposes the result as InputString. OK closes with a true result; while the empty-input check
 * is on (the default), an empty text box instead shows a message built from the label, and the
 * dialog stays open.
 */
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System.Windows;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// 単純なテキスト入力を求めるダイアログ
    /// </summary>
    public partial class SimpleTextDialog : Window
    {
        #region セッター
        /// <summary>
        /// ウィンドウタイトル
        /// </summary>
        public string WindowTitle
        {
            set
            {
                this.Title = value;
            }
        }

        /// <summary>
        /// 入力欄説明テキスト
        /// </summary>
        public string InputTitle
        {
            set
            {
                this.textInputTitle.Text = value;
            }
        }

        /// <summary>
        /// 説明テキスト
        /// </summary>
        public string Description
        {
            set
            {
                this.textDescription.Text = value;
            }
        }

        /// <summary>
        /// 入力文字列
        /// </summary>
        public string InputString
        {
            get
            {
                // The text is returned as typed, with no trimming.
                return this.textBoxInput.Text;
            }
        }
        /// <summary>
        /// 空行入力チェック 
        /// </summary>
        public bool IsCheckEmptyInput 
        {
            get
            {
                return this.m_isCheckEmptyInput;
            }
            set
            {
                this.m_isCheckEmptyInput = value;
            }
        }
        #endregion

        #region フィールド
        /// <summary>
        /// 空行入力チェック
        /// </summary>
        public bool m_isCheckEmptyInput = true;
        #endregion

        #region コンストラクタ
        /// <summary>
        /// 単純テキスト入力ダイアログ
        /// </summary>
        public SimpleTextDialog()
        {
            this.InitializeComponent();
        }
        #endregion

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // IsNullOrEmpty lets text made only of spaces pass the check.
            if (this.m_isCheckEmptyInput && string.IsNullOrEmpty(this.textBoxInput.Text))
            {
                CustomMessageBox.Show(string.Format("{0}を入力してください。", this.textInputTitle.Text), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // A true result closes the modal dialog, after which the caller reads InputString.
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result closes the dialog; the caller should then ignore InputString.
            this.DialogResult = false;
        }
    }
}
