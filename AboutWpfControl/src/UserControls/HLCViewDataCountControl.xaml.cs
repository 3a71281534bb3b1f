/*
 * Shows a data count view whose three stack panels are shown or hidden together by one call.
 */
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// HLCViewDataCountControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HLCViewDataCountControl : UserControl
    {
        #region "コンストラクタ"

        public HLCViewDataCountControl()
        {
            // 初期化
            InitializeComponent();
        }

        #endregion

        /// <summary>
        /// 表示切替
        /// </summary>
        /// <param name="show"></param>
        public void SetHotImageVisiblity(bool show)
        {
            // Collapsed also removes the panels from layout, so the hidden panels take up no
            // space.
            stackHot1.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            stackHot2.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            stackHot3.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
