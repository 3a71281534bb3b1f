/*
 * Ties the window to its view model: the constructor hands the view model a closer for this window
 * and sets it as DataContext, and loading the tags starts once the window has loaded.
 */
using System.Windows;
using Hammock.TransferTool.ViewModel;

namespace Hammock.TransferTool.Dialogs
{
    /// <summary>
    /// タグの編集ウィンドウ (DataContext は EditTabWindowViewModel): 開くとタグを読み込み、
    /// 状態 (読み込み中、失敗、共有タグ・マイタグのツリーと選択したタグ) を表示する。OK / キャンセルで閉じる
    /// </summary>
    public partial class EditTagWindow : Window
    {
        public EditTagWindow(EditTabWindowViewModel viewModel)
        {
            InitializeComponent();
            // Set before the DataContext, so the view model can close this window.
            viewModel.WinodwCloser = new WindowCloser { Window = this };
            DataContext = viewModel;
        }

        /// <summary>
        /// The cast throws if the DataContext has been replaced by another type.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ((EditTabWindowViewModel)DataContext).LoadTagsCommand.Execute(null);
        }
    }
}
