/*
 * Wraps one text element so its text can be read and set through Value.
 */
namespace RenroVan.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// InputValueControl.xaml の相互作用ロジック
    /// </summary>
    public partial class InputValueControl : UserControl
    {
        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public InputValueControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 値
        /// </summary>
        /// <value>値</value>
        public string Value
        {
            get
            {
                return textValue.Text;
            }

            set
            {
                // The value goes straight to textValue with no checks or change notification.
                textValue.Text = value;
            }
        }
    }
}
