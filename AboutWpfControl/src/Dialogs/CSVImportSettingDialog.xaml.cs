/*
 * Lets the user pick tab or comma separation and a text encoding; OK builds ReaderConfig and
 * closes with DialogResult true, so callers read ReaderConfig only after ShowDialog returns true.
 */
using System.Windows;
using System.Windows.Controls;
using AboutWpfControl.Workers;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// テキスト・CSVファイルの読込設定 (区切り文字と文字コード) を選ぶダイアログ。
    /// ExcelImportSettingDialog と同じく、OK で ReaderConfig を返す。
    /// </summary>
    public partial class CSVImportSettingDialog : Window
    {
        /// <summary>
        /// OK で閉じたときの読込設定 (カンマ区切りは CSV、タブ区切りは TSV)
        /// </summary>
        public FlatFileReaderConfig ReaderConfig { get; private set; }

        public CSVImportSettingDialog()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // The encoding name is the selected item's Content text, so the combo needs a
            // selection whose content is a string.
            string encode = (string)((ComboBoxItem)this.comboEncoding.SelectedItem).Content;
            // IsChecked is a bool?, so an unset (null) tab radio falls to the comma branch.
            if (this.radioTab.IsChecked == true)
            {
                this.ReaderConfig = new FlatFileReaderConfig("\t", encode) { Type = FlatFileType.TSV };
            }
            else
            {
                this.ReaderConfig = FlatFileReader.CreateCSVReaderConfig(",", encode);
            }
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer down, so the empty catch keeps
                // a quick click from failing.
                this.DragMove();
            }
            catch { }
        }
    }
}
