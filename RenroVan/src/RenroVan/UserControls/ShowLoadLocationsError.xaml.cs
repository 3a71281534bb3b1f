/*
 * Shows a failed location load; on loading with a LoadLocationsFailedState whose exception is a
 * DisconnectedException, it opens a warning box with that exception's message.
 */
namespace RenroVan.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using RenroVan.ViewModel;
    using AboutUtil;
    using AboutWpfControl.Dialogs.WPFCustomMessageBox;

    /// <summary>
    /// ShowLoadLocationsError.xaml の相互作用ロジック
    /// </summary>
    public partial class ShowLoadLocationsError : UserControl
    {
        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public ShowLoadLocationsError()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 表示完了
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベント データ</param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadLocationsFailedState state = this.DataContext as LoadLocationsFailedState;
            if (state != null)
            {
                // Other exception types and other DataContext values show no box; Loaded can fire
                // again when the control re-enters the visual tree, so the box can appear more
                // than once.
                if (state.Exception is About.Exceptions.DisconnectedException)
                {
                    CustomMessageBox.Show(state.Exception.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }
    }
}
