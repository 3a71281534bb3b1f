/*
 * Shows one configured setting as a text box, password box or combo box, chosen from its
 * BlockItem's ItemType, and moves the value between the screen and that BlockItem. LoadSetting has
 * to run first: it picks the visible input, fills the combo box and then shows the default through
 * SetInputValue without decryption. FieldValue reads the current input and encrypts password text,
 * HasFailure checks mandatory items against it, and StockValue writes the value back into
 * BlockItem.FieldValue. Password values leave this control encrypted and are decrypted only for
 * display.
 */
using AboutPlugin;
using AboutUtil;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace GlueSetting.UserControls
{
    /// <summary>
    /// BlockItemControl.xaml の相互作用ロジック
    /// </summary>
    public partial class BlockItemControl : UserControl
    {
        #region Public Property

        /// <summary>
        /// Must be set before any other member is used: FieldValue and HasFailure throw
        /// InvalidOperationException and LoadSetting throws Exception when it is null, while
        /// StockValue and SetInputValue read it without a check.
        /// </summary>
        public BlockItem BlockItem { get; set; }

        /// <summary>
        /// 値を取得
        /// </summary>
        public string FieldValue
        {
            get
            {
                if (BlockItem == null) throw new InvalidOperationException("BlockItemが設定されていません。");

                // TEXT_BOX and PASSWORD_BOX are tested first and every other type is read from the
                // combo box, where SelectedValue comes first so that with value/text pairs the
                // stored Value is returned rather than the shown Text; with no selection, such as
                // typed text in an editable combo, the combo's Text is used.
                if (BlockItem.ItemType == BlockItemType.TEXT_BOX)
                    return valueTextBox.Text;
                else if (BlockItem.ItemType == BlockItemType.PASSWORD_BOX)
                    return TextEncrypter.EncryptString(valuePasswordBox.Password);
                else
                    return valueComboBox.SelectedValue != null ? valueComboBox.SelectedValue.ToString() : valueComboBox.Text;
            }
        }

        public bool HasFailure
        {
            get
            {
                if (BlockItem == null) throw new InvalidOperationException("BlockItemが設定されていません。");

                // Only mandatory items can fail, and both null and an empty string count as
                // missing.
                if (BlockItem.IsMandatory)
                {
                    if (FieldValue == null || FieldValue.Length < 1) return true;
                }
                return false;
            }
        }

        #endregion -- Public Property --

        #region Constructor

        public BlockItemControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Method

        /// <summary>
        /// 値を保持
        /// </summary>
        public void StockValue()
        {
            LogWriter.Write(LogLevel.TRACE, "設定値の取得 Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            // The text and password branches repeat FieldValue's logic, and the last branch reuses
            // FieldValue so the combo box value is picked the same way.
            if (BlockItem.ItemType == BlockItemType.TEXT_BOX)
            {
                BlockItem.FieldValue = valueTextBox.Text;
            }
            else if (BlockItem.ItemType == BlockItemType.PASSWORD_BOX)
            {
                BlockItem.FieldValue = TextEncrypter.EncryptString(valuePasswordBox.Password);
            }
            else
            {
                BlockItem.FieldValue = FieldValue;
            }

            LogWriter.Write(LogLevel.TRACE, "設定値の取得 End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 値を現在の値にセットする
        /// </summary>
        /// <param name="text"></param>
        public void SetInputValue(string text)
        {
            // Treats the text as encrypted, so a password value is decrypted before it is shown.
            SetInputValue(text, true);
        }

        /// <summary>
        /// 値を現在の値にセットする
        /// </summary>
        /// <param name="text"></param>
        /// <param name="withEncrypt"></param>
        public void SetInputValue(string text, bool withEncrypt)
        {
            LogWriter.Write(LogLevel.TRACE, "設定値の表示 Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            if (BlockItem.ItemType == BlockItemType.TEXT_BOX)
            {
                valueTextBox.Text = text;
            }
            else if (BlockItem.ItemType == BlockItemType.PASSWORD_BOX)
            {
                // When decryption throws, for example because the text was never encrypted, the
                // failure is logged and the raw text is shown as the password.
                var decryptValue = text;
                try
                {
                    if (withEncrypt) decryptValue = TextEncrypter.DecryptString(text);
                }
                catch (Exception ex)
                {
                    LogWriter.WriteException("復号に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                    decryptValue = text;
                }

                valuePasswordBox.Password = decryptValue;
            }
            else
            {

                // Any exception while setting the combo box is swallowed, leaving its previous
                // selection in place.
                try
                {
                    // For SELECT items the text is applied only if it is one of the allowed
                    // choices: a Value in SelectionValueTextItems when that list has entries,
                    // otherwise an entry of SelectionItems, and nothing is set when neither list
                    // has entries. For example, a pair with Value "1" and Text "Yes" accepts "1"
                    // but not "Yes". Editable combo types skip this check.
                    var setValueResult = true;
                    if (BlockItem.ItemType == BlockItemType.SELECT)
                    {
                        // Selectされていない場合はnull check 処理なし

                        if (BlockItem.SelectionValueTextItems == null || BlockItem.SelectionValueTextItems.Count < 1)
                        {
                            if (BlockItem.SelectionItems == null || BlockItem.SelectionItems.Count < 1)
                                setValueResult = false;
                            else
                            {
                                if (!BlockItem.SelectionItems.Contains(text)) setValueResult = false;
                            }
                        }
                        else
                        {
                            if (!BlockItem.SelectionValueTextItems.Exists(s => s.Value == text)) setValueResult = false;

                        }

                    }

                    if (setValueResult) valueComboBox.SelectedValue = text;
                    // For an editable combo, a text that matched no item is still shown as typed
                    // text.
                    if (setValueResult && valueComboBox.IsEditable && valueComboBox.SelectedItem == null) valueComboBox.Text = text;
                }
                catch
                {
                    // 何もしない
                }
            }

            LogWriter.Write(LogLevel.TRACE, "設定値の表示 End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// 値をSettingのDefaultValueにセットする
        /// </summary>
        public void SetDefaultValue()
        {
            // Passes false, so a password default is taken as plain text and not decrypted.
            SetInputValue(BlockItem.DefaultValue, false);
        }

        /// <summary>
        /// 設定読込み時
        /// </summary>
        public void LoadSetting()
        {
            LogWriter.Write(LogLevel.TRACE, "BlockItemの読込み Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            if (BlockItem == null) throw new Exception("BlockItemが設定されていません。");

            fieldTextBlock.Text = BlockItem.Text;

            // Exactly one of the three inputs is made visible, and the item's Comment becomes that
            // input's tooltip.
            if (BlockItem.ItemType == BlockItemType.TEXT_BOX)
            {
                valueTextBox.Visibility = Visibility.Visible;
                valueComboBox.Visibility = Visibility.Collapsed;
                valuePasswordBox.Visibility = Visibility.Collapsed;
                valueTextBox.ToolTip = BlockItem.Comment;
            }
            else if (BlockItem.ItemType == BlockItemType.PASSWORD_BOX)
            {
                valueTextBox.Visibility = Visibility.Collapsed;
                valueComboBox.Visibility = Visibility.Collapsed;
                valuePasswordBox.Visibility = Visibility.Visible;
                valuePasswordBox.ToolTip = BlockItem.Comment;
            }
            else // combox
            {
                valueTextBox.Visibility = Visibility.Collapsed;
                valueComboBox.Visibility = Visibility.Visible;
                valuePasswordBox.Visibility = Visibility.Collapsed;
                // SELECT gives a drop-down that cannot be typed into, while any other type that is
                // not a text or password box gives a combo that accepts free text.
                if (BlockItem.ItemType == BlockItemType.SELECT)
                {
                    valueComboBox.IsReadOnly = true;
                    valueComboBox.IsEditable = false;
                }
                else // editable
                {
                    valueComboBox.IsEditable = true;
                    valueComboBox.IsReadOnly = false;
                }

                // Without value/text pairs, the plain SelectionItems are listed. With pairs, Text
                // is displayed and Value is what SelectedValue returns, which FieldValue and the
                // SELECT check in SetInputValue depend on.
                if (BlockItem.SelectionValueTextItems == null || BlockItem.SelectionValueTextItems.Count < 1)
                {
                    valueComboBox.ItemsSource = BlockItem.SelectionItems;
                }
                else
                {
                    valueComboBox.DisplayMemberPath = "Text";
                    valueComboBox.SelectedValuePath = "Value";
                    valueComboBox.ItemsSource = BlockItem.SelectionValueTextItems;
                }

                valueComboBox.ToolTip = BlockItem.Comment;
            }

            // Runs after ItemsSource is set, so a default can match an existing entry.
            SetDefaultValue();

            LogWriter.Write(LogLevel.TRACE, "BlockItemの読込み End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        #endregion -- Public Method --
    }
}
