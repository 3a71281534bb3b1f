/*
 * Title and Value pass straight through to two text elements. Setting Value also reveals the
 * separator, and SetThemeColor recolors the border line only for the red theme.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// InputTitleControl.xaml の相互作用ロジック
    /// </summary>
    public partial class InputTitleControl : UserControl
    {
        public string Title
        {
            get { return textTitle.Text; }
            set { textTitle.Text = value; }
        }

        public string Value
        {
            get { return textValue.Text; }
            set 
            { 
                textValue.Text = value;
                // Any assignment, even an empty string, makes a collapsed separator visible.
                // Nothing shown here collapses it again.
                if (textSeparator.Visibility == Visibility.Collapsed)
                {
                    textSeparator.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InputTitleControl()
        {
            InitializeComponent();
        }

        public void SetThemeColor(MeishiRequestThemeColors color)
        {
            // Only Red changes the border, to RGB 187, 18, 36. Other colors keep the current
            // brush.
            if (color == MeishiRequestThemeColors.Red)
                this.borderLine.Background = new SolidColorBrush(Color.FromRgb(187, 18, 36));
        }
    }
}
