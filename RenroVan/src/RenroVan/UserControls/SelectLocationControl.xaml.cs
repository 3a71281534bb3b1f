/*
 * Displays a location selection view and holds no logic beyond loading its markup.
 */
namespace RenroVan.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// SelectLocationControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectLocationControl : UserControl
    {
        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public SelectLocationControl()
        {
            InitializeComponent();
        }
    }
}
