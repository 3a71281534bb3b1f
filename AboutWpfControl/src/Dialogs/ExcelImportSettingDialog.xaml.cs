/*
 * Collects how an Excel sheet should be picked, either by name or by a 1-based number, and hands
 * the choice back through ReaderConfig. The OK handler builds the config by calling both sheet
 * getters. Each getter reads its text box only when its radio button is checked, and otherwise
 * returns a default: an empty name or index 0. A validation failure is thrown as an exception,
 * then logged and shown in a message box while the dialog stays open. Errors from cancel, close
 * and header dragging are swallowed.
 */
using System;
using System.Reflection;
using System.Windows;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// ExcelImportSettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class ExcelImportSettingDialog : Window
    {
        /// <summary>
        /// Null until OK is pressed; after a true result it holds the sheet name, the zero-based
        /// sheet index and the EXCEL type.
        /// </summary>
        public AboutWpfControl.Workers.FlatFileReaderConfig ReaderConfig { get; private set; }

        public ExcelImportSettingDialog()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ReaderConfig = new Workers.FlatFileReaderConfig();
                this.ReaderConfig.SheetName = this.GetSheetName();
                this.ReaderConfig.SheetID = this.GetSheetID();
                this.ReaderConfig.Type = Workers.FlatFileType.EXCEL;
                // Reached only when both getters succeed; in WPF a true DialogResult closes a
                // window opened with ShowDialog.
                this.DialogResult = true;
            }
            catch (Exception exception)
            {
                // No DialogResult is set on this path, so the dialog remains open for the user to
                // correct the input.
                AboutUtil.LogWriter.WriteException(
                    "ファイルの読込みを中断しました。",
                    exception,
                    $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");

                this.ShowErrorMessage("ファイルの読込みを中断しました。", exception);
            }
        }

        private string GetSheetName()
        {
            string sheetName = string.Empty;

            if (this.radioName.IsChecked == true)
            {
                // Surrounding whitespace is removed, so a name made only of spaces counts as empty
                // and is rejected.
                sheetName = this.textBoxSheetName.Text.Trim();
                if (string.IsNullOrEmpty(sheetName))
                {
                    throw new Exception("シート名を設定してください。");
                }
            }

            return sheetName;
        }

        private int GetSheetID()
        {
            int sheetID = 0;

            if (this.radioID.IsChecked == true)
            {
                string sheetNumberText = this.textBoxSheetID.Text;
                if (string.IsNullOrEmpty(sheetNumberText))
                {
                    throw new Exception("シート番号を設定してください。");
                }

                int sheetNumber;
                if (int.TryParse(sheetNumberText, out sheetNumber))
                {
                    // The box takes a 1-based number, which is stored 0-based: entering 3 gives
                    // index 2.
                    sheetID = sheetNumber - 1;
                }
                else
                {
                    throw new Exception("シート番号は数字を設定してください。");
                }

                // Entering 0 or a negative number gives an index below zero, which is rejected
                // here.
                if (sheetID < 0)
                {
                    throw new Exception("シート番号は1より大きい数字を設定してください。");
                }
            }

            return sheetID;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog; that
                // error is ignored.
                this.DialogResult = false;
            }
            catch { }
        }

        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch { }
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left mouse button is down; that error is ignored.
                this.DragMove();
            }
            catch { }
        }

        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                // A blank line separates the caller's message from the exception text.
                AboutWpfControl.Dialogs.WPFCustomMessageBox.CustomMessageBox.Show(
                    $"{message}\r\n\r\n{ex.Message}",
                    AboutUtil.CommonVariables.MessageTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Exclamation);
            }
            catch (Exception exception)
            {
                // A failure to show the box is only logged, so the click handler never receives
                // it.
                AboutUtil.LogWriter.WriteException(
                    "メッセージ表示エラー",
                    exception,
                    $"{MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}");
            }
        }
    }
}
