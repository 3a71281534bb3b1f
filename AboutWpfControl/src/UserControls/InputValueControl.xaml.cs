/*
 * Exposes the text of its textValue element as the string property Value, with no conversion or
 * validation. The layout comes from InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace AboutWpfControl.UserControls
{
    /// <summary>
    /// InputValueControl.xaml の相互作用ロジック
    /// </summary>
    public partial class InputValueControl : UserControl
    {
        public string Value
        {
            get { return textValue.Text; }
            set { textValue.Text = value; }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public InputValueControl()
        {
            InitializeComponent();
        }
    }
}
