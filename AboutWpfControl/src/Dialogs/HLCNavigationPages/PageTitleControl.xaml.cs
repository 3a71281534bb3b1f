/*
 * Shows a page header by passing a title, description and image into named elements that
 * InitializeComponent connects. All three properties have only setters.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace AboutWpfControl.Dialogs.HLCNavigationPages
{
    /// <summary>
    /// Interaction logic for PageTitleControl.xaml
    /// </summary>
    public partial class PageTitleControl : UserControl
    {
        public string Title
        {
            set { textTitle.Text = value; }
        }
        public string Description
        {
            set { textDescription.Text = value; }
        }
        /// <summary>
        /// Setting null clears the image shown.
        /// </summary>
        public BitmapImage Image
        {
            set { imageTitle.Source = value; }
        }

        public PageTitleControl()
        {
            InitializeComponent();
        }
    }
}
