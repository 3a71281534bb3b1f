/*
 * Shows a caption from the Title dependency property beside a value text, with a separator and a
 * line whose colour is set through Brush. The separator becomes visible the first time Value is
 * set and nothing here collapses it again.
 */
namespace RenroVan.UserControls
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// InputTitleControl.xaml の相互作用ロジック
    /// </summary>
    public partial class InputTitleControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// タイトル設定
        /// </summary>
        /// <value>タイトル設定値</value>
        [System.ComponentModel.Bindable(true)]
        public string Title
        {
            get
            {
                // Null only when the stored value is null; an unset property returns the
                // registered default "Title".
                object value = GetValue(TitleProperty);
                return value == null ? null : value.ToString();
            }

            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// 設定値
        /// </summary>
        /// <value>設定値</value>
        public string Value
        {
            get
            {
                return textValue.Text;
            }

            set
            {
                textValue.Text = value;
                // Any assigned value, even null or empty, makes the separator visible.
                if (textSeparator.Visibility == System.Windows.Visibility.Collapsed)
                {
                    textSeparator.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// 線の色
        /// </summary>
        /// <value>線の色</value>
        public SolidColorBrush Brush
        {
            set
            {
                // Write-only: the brush becomes the background of borderLine, which draws the
                // line.
                borderLine.Background = value;
            }
        }

        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public InputTitleControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// DependencyPropertyを登録する
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(InputTitleControl),
            new UIPropertyMetadata("Title"));
    }
}
