/*
 * Draws a tab header made of a title and an optional icon. Both properties only have setters,
 * which write straight into the named XAML elements.
 */
using System.Drawing;
using System.Windows;
using System.Windows.Controls;

namespace GlueSetting.UserControls
{
    /// <summary>
    /// TabItemHeaderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TabItemHeaderControl : UserControl
    {
        public TabItemHeaderControl()
        {
            InitializeComponent();
        }

        #region プロパティ
        public string HeaderTitle
        {
            set
            {
                headerText.Text = value;
            }
        }

        public System.Drawing.Image HeaderImage
        {
            set
            {
                // A null image collapses the icon so only the title takes space. Otherwise the
                // System.Drawing image is converted with ConvertImageToWpfBitmap.
                if (value == null)
                {
                    headerImage.Visibility = Visibility.Collapsed;
                }
                else
                {
                    headerImage.Visibility = Visibility.Visible;
                    headerImage.Source = AboutUtil.GlueUtility.ConvertImageToWpfBitmap(value);
                }
            }
        }
        #endregion
    }
}
