/*
 * Keeps the radio buttons and the view model's ShareType in step by hand: when the DataContext
 * changes the radios are set from the model, and when a radio is checked its value goes back to
 * the model.
 */
using System.Windows;
using Hammock.TransferTool.ViewModel;

namespace Hammock.TransferTool.Dialogs
{
    /// <summary>
    /// 新規タグの作成ウィンドウ (DataContext は CreateMyTagWindowViewModel)
    /// </summary>
    public partial class CreateMyTagWindow : Window
    {
        public CreateMyTagWindow()
        {
            InitializeComponent();
            DataContextChanged += (sender, e) =>
            {
                var viewModel = DataContext as CreateMyTagWindowViewModel;
                if (viewModel != null)
                {
                    radioPublish.IsChecked = viewModel.ShareType == ShareType.Publish;
                    radioPrivate.IsChecked = viewModel.ShareType == ShareType.Private;
                }
            };
        }

        private void RadioShareType_Checked(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as CreateMyTagWindowViewModel;
            if (viewModel != null)
            {
                // Any sender other than radioPrivate counts as Publish.
                viewModel.ShareType = sender == radioPrivate ? ShareType.Private : ShareType.Publish;
            }
        }
    }
}
