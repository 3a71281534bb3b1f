/*
 * A modal window that gathers a field choice from a combo box bound to a dictionary, free text,
 * and a choice between two radio buttons, and hands them back through read-only properties. The
 * caller fills Docs, SelectionsDicitionary and the label texts before showing it. On OK, the typed
 * text is compared against the values of the chosen field in every document in Docs, and a match
 * asks the user to confirm before the dialog closes with DialogResult true. Docs must therefore be
 * set before OK is pressed, since the duplicate check walks that list.
 */
using AboutPlugin;
using AboutUtil;
using AboutWpf;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// BlaynMailRecordingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BlaynMailRecordingDialog : Window
    {
        //  フィールド

        /// <summary>
        /// ドキュメント
        /// </summary>
        private List<IAboutDocument> m_docs;

        // プロパティ

        public BlaynMailRecordingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ドキュメント
        /// </summary>
        public List<IAboutDocument> Docs
        {
            set
            {
                // Kept only for the duplicate check run from the OK button; there is no getter, so
                // the list is read only inside this window.
                m_docs = value;
            }
        }

        /// <summary>
        /// 選択肢
        /// </summary>
        public Dictionary<string, object> SelectionsDicitionary
        {
            set
            {
                // フィールドの選択肢
                comboFieldSelection.ItemsSource = value;
                // Binding a dictionary makes each item a KeyValuePair, so the key becomes
                // SelectedValue while the value is the text the user sees.
                comboFieldSelection.SelectedValuePath = "Key";
                comboFieldSelection.DisplayMemberPath = "Value";

                if (value != null && value.Keys.Count >= 0)
                {
                    // Preselects the first entry so a key is chosen without any user action.
                    comboFieldSelection.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// 選択中の値
        /// </summary>
        public object SelectedValue
        {
            get
            {
                // A negative index means nothing is chosen; Duplication treats that null, or a key
                // that renders as an empty string, as an error.
                if (comboFieldSelection.SelectedIndex < 0)
                {
                    return null;
                }
                return comboFieldSelection.SelectedValue;
            }
        }

        /// <summary>
        /// 入力値
        /// </summary>
        public string InputValue
        {
            get
            {
                return textBoxInput.Text;
            }
        }

        /// <summary>
        /// Blaynメール用ラジオボタンテキスト
        /// </summary>
        public string RadioBlaynMailText
        {
            set
            {
                radioBlayn.Content = value;
            }
        }

        /// <summary>
        /// CSV用ラジオボタンテキスト
        /// </summary>
        public string RadioCsvText
        {
            set
            {
                radioCSV.Content = value;
            }
        }

        /// <summary>
        /// ダイアログの説明テキスト
        /// </summary>
        public string DialogDescription
        {
            set
            {
                textDescription.Text = value;
            }
        }

        /// <summary>
        /// SelectionTitle
        /// </summary>
        public string SelectionTitle
        {
            set
            {
                textSelectionTitle.Text = value;
            }
        }

        /// <summary>
        /// InputTitle
        /// </summary>
        public string InputTitle
        {
            set
            {
                textInputTitle.Text = value;
            }
        }
	#region イベント処理部

	    /// <summary>
        /// 「閉じる」ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult closes a window shown with ShowDialog; any exception from
                // doing so is ignored.
                DialogResult = false;
            }
            catch { }
        }

        /// <summary>
        /// 「OK」ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 検査(重複チェック)
                if (Duplication(textBoxInput.Text))
                {
                    // For example, input title "Code" and input "A1" give a line quoting "A1" as
                    // already used, then the confirmation question on a new line.
                    var message = string.Format("{0} \"{1}\" は既に使用されています。\nそのまま登録してよろしいですか？", textInputTitle.Text, textBoxInput.Text);
                    if (CustomMessageBox.Show(message, CommonVariables.MessageTitle, MessageBoxButton.OKCancel, MessageBoxImage.Question) 
                        == MessageBoxResult.Cancel)
                    {
                        // Cancel leaves the dialog open so the user can change the input.
                        return;
                    }
                }
                // Reached when no duplicate was found or the user accepted the duplicate.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                // Errors from Duplication, including the no-selection case, are shown here and the
                // dialog stays open.
                CustomMessageBox.Show(ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the header drag the window; DragMove throws if the left button is no longer
                // down, and that is ignored.
                DragMove();
            }
            catch { }
        }

        /// <summary>
        /// 「閉じる」ボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closes without setting DialogResult, unlike the cancel button.
                this.Close();
            }
            catch { }
        }

        /// <summary>
        /// 重複チェック
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool Duplication(string value)
        {
            // Returns true at the first match. For example, with key "group" and documents whose
            // "group" fields hold "A" and "B", input "B" returns true and "C" returns false.
            var result = false;
            if (SelectedValue == null || string.IsNullOrEmpty(SelectedValue.ToString()))
            {
                // Thrown before the try block, so it reaches the OK handler with its own message
                // rather than wrapped.
                throw new Exception("重複チェックに失敗しました。\nグループ設定項目を選択してください。");
            }
            try
            {
                // すべてのドキュメントをチェック
                for (int i = 0; i < m_docs.Count; i++)
                {
                    // グループ値を取得
                    var fields = m_docs[i].GetFields(SelectedValue.ToString());
                    // Documents without values for the chosen key are skipped.
                    if (fields != null)
                    {
                        for (int j = 0; j < fields.Count; j++)
                        {
                            // 文字列比較
                            if (string.Compare(value, fields[j].Value) == 0)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while reading documents is wrapped, keeping the cause as the inner
                // exception.
                throw new Exception("重複チェックに失敗しました。", ex);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// ラジオ選択済
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioBlayn_Checked(object sender, RoutedEventArgs e)
        {
            // Checking one radio button clears the other by hand; the null check covers Checked
            // firing during InitializeComponent before the other field is set.
            if (radioCSV != null)
            {
                radioCSV.IsChecked = false;
            }
        }

        /// <summary>
        /// ラジオ選択済
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void radioCSV_Checked(object sender, RoutedEventArgs e)
        {
            if (radioBlayn != null)
            {
                radioBlayn.IsChecked = false;
            }
        }

        /// <summary>
        /// 選択中の値
        /// </summary>
        public string Selected
        {
            get
            {
                // The Blayn button is tested first; null is returned when neither is checked.
                if (radioBlayn.IsChecked.Value)
                {
                    return "BlaynMail";
                }
                else if (radioCSV.IsChecked.Value)
                {
                    return "CSV";
                }
                return null;
            }
        }
    }
}
