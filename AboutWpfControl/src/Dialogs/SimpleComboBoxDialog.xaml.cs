/*
 * A modal dialog that lets the user pick one entry from a dictionary shown in a combo box, and
 * returns that entry's value. Setting SelectionsDicitionary binds the key/value pairs, shows each
 * Key, exposes each Value through SelectedValue, and preselects the first entry. OK closes with a
 * true result unless the empty-input check is on and the combo shows no text, in which case a
 * message built from the input label is shown instead.
 */
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System.Collections.Generic;
using System.Windows;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// 単純なドロップダウンリストを選択するダイアログ
    /// </summary>
    public partial class SimpleComboBoxDialog : Window
    {
        #region セッター
        /// <summary>
        /// ウィンドウタイトル
        /// </summary>
        public string WindowTitle
        {
            set
            {
                // Sets the Window's own Title property.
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
        
        /// <summary>
        /// ドロップダウンリストの値
        /// </summary>
        public Dictionary<string, object> SelectionsDicitionary
        {
            set
            {
                // The items are KeyValuePair entries, which is why the paths below are "Value" and
                // "Key".
                this.comboBoxInput.ItemsSource = value;
                this.comboBoxInput.SelectedValuePath = "Value";
                this.comboBoxInput.DisplayMemberPath = "Key";
                if (value != null && value.Keys.Count > 0)
                {
                    // Preselecting the first entry means OK passes the empty check by default; a
                    // null or empty dictionary leaves nothing selected.
                    this.comboBoxInput.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// ドロップダウンリストの選択値
        /// </summary>
        public object SelectedValue
        {
            get
            {
                // With no selection the caller gets null.
                if (this.comboBoxInput.SelectedIndex < 0) return null;
                return this.comboBoxInput.SelectedValue;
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
        /// 単純ドロップダウンリスト選択ダイアログ
        /// </summary>
        public SimpleComboBoxDialog()
        {
            this.InitializeComponent();
        }
        #endregion

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The check reads the combo's displayed text, which is the selected Key, so an entry
            // whose key is empty counts as no input.
            if (this.m_isCheckEmptyInput && string.IsNullOrEmpty(this.comboBoxInput.Text))
            {
                CustomMessageBox.Show(string.Format("{0}を入力してください。", this.textInputTitle.Text), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            // A true result closes the modal dialog, after which the caller reads SelectedValue.
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
