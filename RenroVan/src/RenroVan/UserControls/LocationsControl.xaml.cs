namespace RenroVan.UserControls
{
    using System.Windows.Controls;

    /// <summary>
    /// LocationsControl.xaml の相互作用ロジック
    /// </summary>
    public partial class LocationsControl : UserControl
    {
        /// <summary>
        /// コントロールコンストラクタ
        /// </summary>
        public LocationsControl()
        {
            // Only loads its XAML; it has no logic of its own.
            InitializeComponent();
        }
    }
}
