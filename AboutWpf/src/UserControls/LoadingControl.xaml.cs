using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace AboutWpf.UserControls
{
    /// <summary>
    /// LoadingControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LoadingControl : UserControl
    {
        #region メンバ变数

        /// <summary>
        /// Taken from the control's resources once in the constructor, so Begin and Stop act on the
        /// same storyboard and Stop ends a forever-repeating rotation.
        /// </summary>
        private Storyboard m_storyboard;

        #endregion

        #region コンストラクタ

        public LoadingControl()
        {
            InitializeComponent();
            m_storyboard = (Storyboard)Resources["rotateStoryboard"];
        }

        #endregion

        #region メソッド

        /// <summary>
        /// アニメーションを開始します。
        /// </summary>
        public void StartAnimation()
        {
            // The storyboard repeats forever, so the spinner keeps turning until StopAnimation is
            // called. Begun on this control (controllable) so TargetName resolves in its name scope.
            m_storyboard.Begin(this, true);
        }

        /// <summary>
        /// アニメーションを停止します。
        /// </summary>
        public void StopAnimation()
        {
            m_storyboard.Stop(this);
        }

        #endregion

    }
}
