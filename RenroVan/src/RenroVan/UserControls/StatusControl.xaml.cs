/*
 * Shows a status line and a loading animation that callers switch on and off through IsLoading.
 */
namespace RenroVan.UserControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// StatusControl.xaml の相互作用ロジック
    /// </summary>
    public partial class StatusControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public StatusControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ステータス テキスト
        /// </summary>
        /// <value>ステータス テキスト</value>
        public string StatusText
        {
            // Reads and writes textStatus directly, with no change notification.
            get { return textStatus.Text; }
            set { textStatus.Text = value; }
        }

        /// <summary>
        /// ローディング状態
        /// </summary>
        /// <value>ローディング状態</value>
        public bool IsLoading
        {
            set
            {
                // The indicator is made visible before its animation starts and the animation is
                // stopped before it is collapsed; IsLoading is write-only, so the state cannot be
                // read back.
                if (value)
                {
                    this.loadingControl.Visibility = Visibility.Visible;
                    this.loadingControl.StartAnimation();
                }
                else
                {
                    this.loadingControl.StopAnimation();
                    this.loadingControl.Visibility = Visibility.Collapsed;
                }
            }
        }
    }
}
