/*
 * Lets the user pick one probed scanner in a modal dialog and exposes the choice.
 */
using System.Windows;
using AboutWpf;
using RenroVan.Dialogs;
using RenroVan.Model.CanonScanner;

namespace RenroVan.ViewModel
{
    /// <summary>
    /// Canon スキャナーの選択: 認識しているスキャナーを一覧にし、ダブルクリックした 1 台を選ぶ。選ばずに閉じれば Cancel
    /// </summary>
    public class CanonScannerSelecterDialogViewModel
    {
        /// <summary>
        /// Stays Cancel unless a double-click picks an item, so closing the window any other way
        /// reports Cancel and leaves SelectedScanner unchanged.
        /// </summary>
        public AboutWindow.Result Result { get; private set; } = AboutWindow.Result.Cancel;

        public string SelectedScanner { get; private set; }

        public void ShowDialog(Window owner)
        {
            var dialog = new CanonScannerSelecterDialog { Owner = owner };
            dialog.ScannerListBox.ItemsSource = CanonScannerController.Current.GetListProbedDevice();
            dialog.ScannerListBox.MouseDoubleClick += (sender, e) =>
            {
                // Double-clicking with nothing selected, or on a non-string item, does nothing and
                // keeps the dialog open.
                if (dialog.ScannerListBox.SelectedItem is string scanner)
                {
                    SelectedScanner = scanner;
                    Result = AboutWindow.Result.OK;
                    dialog.Close();
                }
            };
            dialog.ShowDialog();
        }
    }
}
