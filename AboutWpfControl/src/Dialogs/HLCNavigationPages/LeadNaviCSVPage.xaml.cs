/*
 * A wizard page where the leads to fetch are registered from a CSV or Excel file. It sets the page
 * texts, initializes the embedded import control with no plugin or settings and with column
 * selection off, and wires the back and next buttons to the page's NavigationService.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace AboutWpfControl.Dialogs.HLCNavigationPages
{
    /// <summary>
    /// Interaction logic for LeadNaviCSVPage.xaml
    /// </summary>
    public partial class LeadNaviCSVPage : Page
    {
        public LeadNaviCSVPage()
        {
            InitializeComponent();
            InitializePage();
        }

        private void InitializePage()
        {
            pagePrevOrBackButtonControl.PrevButtonClicked += pagePrevOrBackButtonControl_PrevButtonClicked;
            pagePrevOrBackButtonControl.NextButtonClicked += pagePrevOrBackButtonControl_NextButtonClicked;

            pagePrevOrBackButtonControl.NextButtonText = "リード情報の問い合わせ";
            pageTitleControl.Title = "取得するリードの登録";
            pageTitleControl.Description = "追加するリードをCSV,EXCELファイルから登録してください。";

            // With null plugin and settings, the control works without archive data or import
            // limits here.
            fileImportControl.Initialize(null, false/* 変更不可*/, null);
        }

        private void pagePrevOrBackButtonControl_PrevButtonClicked(object sender, EventArgs e)
        {
            if (this.NavigationService.CanGoBack)
                this.NavigationService.GoBack();
        }

        private void pagePrevOrBackButtonControl_NextButtonClicked(object sender, EventArgs e)
        {
            if (this.NavigationService.CanGoForward)
                this.NavigationService.GoForward();
            else
            {
                // A new download page is built only when the journal has no forward entry, so Back
                // followed by Next returns to the existing page.
                var par = new LeadNaviDownloadPage();
                this.NavigationService.Navigate(par);
            }
        }

    }
}
