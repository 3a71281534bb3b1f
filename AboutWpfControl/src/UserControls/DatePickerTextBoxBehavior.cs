/*
 * Restricts typing and pasting into a DatePickerTextBox to date-like text once the attached IsDate
 * property is set to true. The property-changed callback subscribes key, text-input and paste
 * handlers. The key handlers drop keys other than digits and a few editing keys, and the
 * text-input handler checks the text as it would look after insertion. The paste handler writes
 * pasted text only when the result parses as a date.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AboutWpfControl.UserControls
{
    public class DatePickerTextBoxBehavior
    {
        /// <summary>
        /// Defaults to false, and every change runs IsNumericChanged, which acts only when the
        /// target is a DatePickerTextBox.
        /// </summary>
        public static readonly DependencyProperty IsDateProperty =
            DependencyProperty.RegisterAttached("IsDate", typeof(bool), typeof(DatePickerTextBoxBehavior), new UIPropertyMetadata(false, IsNumericChanged));

        [AttachedPropertyBrowsableForType(typeof(DatePickerTextBox))]
        public static bool GetIsDate(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsDateProperty);
        }
        [AttachedPropertyBrowsableForType(typeof(DatePickerTextBox))]
        public static void SetIsDate(DependencyObject obj, bool value)
        {
            obj.SetValue(IsDateProperty, value);
        }

        private static void IsNumericChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DatePickerTextBox numericTextbox = sender as DatePickerTextBox;
            if (null != numericTextbox)
            {
                // Detaching first means that setting the value to false leaves these handlers off,
                // and setting it back to true adds them once rather than twice.
                numericTextbox.KeyDown -= OnKeyDown;
                numericTextbox.LostFocus -= OnLostFocus;
                numericTextbox.TextChanged -= OnTextChanged;
                TextCompositionManager.RemovePreviewTextInputHandler(numericTextbox, OnPreviewTextInput);

                bool isNumeric = (bool)e.NewValue;
                if (isNumeric)
                {
                    numericTextbox.KeyDown += new KeyEventHandler(OnKeyDown);
                    numericTextbox.PreviewKeyDown += new KeyEventHandler(textBox_PreviewKeyDown);
                    numericTextbox.LostFocus += new RoutedEventHandler(OnLostFocus);
                    numericTextbox.TextChanged += new TextChangedEventHandler(OnTextChanged);
                    DataObject.AddPastingHandler(numericTextbox, TextBoxPastingEventHandler);
                    TextCompositionManager.AddPreviewTextInputHandler(numericTextbox, OnPreviewTextInput);
                }
            }
        }

        // 半角スペースの場合に何もしない。
        private static void textBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            DatePickerTextBox text = sender as DatePickerTextBox;
            // Marking Space handled in the preview phase stops the TextBox from ever receiving it,
            // so no space can be typed.
            if (text != null && Key.Space == e.Key)
            {
                e.Handled = true;
            }
        }

        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            DatePickerTextBox textbox = sender as DatePickerTextBox;
            if (null != textbox)
            {
                // Top-row and numpad digits, Delete, Backspace, Tab and Oem2 pass; every other key
                // is marked handled so it goes no further.
                if (((int)Key.D0 <= (int)e.Key && (int)e.Key <= (int)Key.D9) ||
                    ((int)Key.NumPad0 <= (int)e.Key && (int)e.Key <= (int)Key.NumPad9) ||
                    Key.Delete == e.Key || Key.Back == e.Key || Key.Tab == e.Key ||
                    Key.Oem2 == e.Key)
                {
                    e.Handled = false;
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// TextBoxに日付の文字が入力可能かどうかを判定します
        /// </summary>
        private static void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //暫定パッチで、IMEで入力される半角英数文字を除く処理を追加する
            DatePickerTextBox textbox = sender as DatePickerTextBox;
            // The check works on the current text stripped of non-date characters, not on the raw
            // text.
            var oldtext = RemoveNotDate(textbox.Text);
            string orgtext = oldtext;
            string pasteText = e.Text;

            if (string.IsNullOrEmpty(oldtext))
            {
                // 空の場合は何もしない
                return;
            }

            DateTime valueInt;
            int caretIndex = textbox.CaretIndex;
            // The caret can sit past the end of the stripped text when characters were removed, so
            // it is clamped before the insert.
            if (caretIndex > oldtext.Length) { caretIndex = oldtext.Length; }
            // Example: with stripped text "2024/01", the caret at 7 and "a" typed, the result is
            // "2024/01a". That text neither parses nor matches digits and slashes, so the input is
            // refused. Typing "5" gives "2024/015", which matches and is accepted.
            string inputAftertext = oldtext.Insert(caretIndex, pasteText);
            // Input is refused unless the text with the typed characters inserted parses as a
            // date or is still made of digits and slashes, so a date can be typed a character at
            // a time.
            if (!DateTime.TryParse(inputAftertext, out valueInt) && !IsDatePattern(inputAftertext))
            {
                textbox.Text = orgtext;
                e.Handled = true;
                return;
            }

            // On acceptance the box text is replaced by the stripped text, and the typed
            // characters are then inserted by the TextBox because the event is left unhandled.
            textbox.Text = oldtext;
        }

        /// <summary>
        /// 日付以外の文字を削除
        /// </summary>
        private static string RemoveNotDate(string target)
        {
            // A character is kept only if it is a digit or slash and encodes to at most one byte
            // in Shift_JIS. Full-width digits match \d but take two bytes there, so they are
            // dropped.
            string result = "";
            for (int i = 0; i < target.Length; i++)
            {
                string str = target[i].ToString();
                if (System.Text.Encoding.GetEncoding("Shift_JIS").GetByteCount(str) <= 1 && IsDatePattern(str))
                {
                    result += str;
                }
            }
            return result;
        }

        private static void OnLostFocus(object sender, RoutedEventArgs e)
        {
            DatePickerTextBox textbox = sender as DatePickerTextBox;
        }

        private static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            DatePickerTextBox textbox = sender as DatePickerTextBox;
        }

        private static bool IsDatePattern(string str)
        {
            // The pattern requires one or more digits or slashes and nothing else, so an empty
            // string does not match.
            var pattern = new Regex(@"^[\d/]+$");
            return pattern.IsMatch(str);
        }

        /// <summary>
        /// 日付のコピー＆ペーストを可能にする。
        /// </summary>
        private static void TextBoxPastingEventHandler(object sender, DataObjectPastingEventArgs e)
        {
            // Handle only plain text
            DatePickerTextBox textbox = sender as DatePickerTextBox;
            string text = e.DataObject.GetData(typeof(string)) as string;

            if (textbox != null && text != null)
            {
                // 日付文字列を入力した時点でTextBoxへ格納
                string afterText = textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength).Insert(textbox.SelectionStart, text);
                DateTime target;
                if (DateTime.TryParse(afterText, out target))
                {
                    textbox.Text = afterText;
                }
            }

            // The default paste is always cancelled, so the TextBox's own paste never runs; only
            // the date-text case above changes the box.
            e.CancelCommand();
            e.Handled = true;
        }
    }
}
