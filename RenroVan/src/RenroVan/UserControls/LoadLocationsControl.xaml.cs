/*
 * Reshapes a busy indicator's template once it loads, so the busy content spans this control's
 * full width with no border and this control's background.
 */
namespace RenroVan.UserControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using AboutWpfControl;
    using Xceed.Wpf.Toolkit;

    /// <summary>
    /// LoadLocationsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LoadLocationsControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public LoadLocationsControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// BusyIndicator.Loaded イベント処理
        /// </summary>
        /// <param name="sender">イベント送信者</param>
        /// <param name="e">イベント</param>
        private void BusyIndicator_Loaded(object sender, RoutedEventArgs e)
        {
            // Walks the template: the element named busycontent, its first visual child, that
            // child's first Border and that Border's first Border; the casts expect exactly this
            // shape and fail otherwise.
            var busyIndicator = (BusyIndicator)sender;
            // 表示中のコンテナ取得
            FrameworkElement busyContent = (FrameworkElement)VisualTreeHelper.GetChild(
                UIChildFinder.FindDescendant(busyIndicator, new NameMatchUIElementRule("busycontent")),
                0);
            Border busyContentBorder = (Border)VisualTreeHelper.GetChild(busyContent, 0);
            Border busyContentBackBorder = (Border)VisualTreeHelper.GetChild(busyContentBorder, 0);

            // サイズを親コンテナに合わせて調節
            busyContent.Width = this.ActualWidth;
            busyContentBorder.BorderThickness = new Thickness(0);
            busyContentBackBorder.Background = this.Background;
            ProgressBar bar = (ProgressBar)UIChildFinder.FindDescendant(busyContentBackBorder, new TypeMatchUIElementRule(typeof(ProgressBar)));
            // The progress bar under the inner border gets the same width, read once at load time,
            // so later resizing of this control does not change it.
            bar.Width = this.ActualWidth;
        }
    }
}
