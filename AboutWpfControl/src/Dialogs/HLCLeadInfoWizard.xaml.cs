/*
 * Hosts a wizard in a navigation window that starts at LeadNaviStartPage, which gets a reference
 * to this window. Either constructor creates the start page and navigates to it; only the
 * constructor that takes an application hands it to the page. On closing, the user is asked to
 * confirm unless the window or the start page has ForceClosedFlag set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using AboutPlugin;
using AboutWpfControl.Dialogs.HLCNavigationPages;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// データの購入ウィザードウィンドウ。
    /// </summary>
    public partial class HLCLeadInfoWizard : NavigationWindow
    {
        internal string HomePath { get; set; }

        public bool ForceClosedFlag { get; set; }

        /// <summary>
        /// スタートページオブジェクト。
        /// </summary>
        private LeadNaviStartPage m_startPage;

        public HLCLeadInfoWizard(IAboutPlugin app)
        {
            InitializeComponent();

            this.m_startPage = new LeadNaviStartPage(this);
            this.m_startPage.Application = app;
            this.Navigate(this.m_startPage);
        }

        /// <summary>
        /// The start page built here gets no Application value.
        /// </summary>
        public HLCLeadInfoWizard()
        {
            InitializeComponent();

            this.m_startPage = new LeadNaviStartPage(this);
            this.Navigate(this.m_startPage);
        }

        /// <summary>
        /// ウィンドウクラスを閉じるときの処理です。
        /// </summary>
        private void NavigationWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var title = this.Title;

            // && binds tighter than ||, so this reads (page exists and its flag is set) or the
            // window's flag is set; either one closes without a prompt.
            if (this.m_startPage != null && this.m_startPage.ForceClosedFlag || this.ForceClosedFlag)
            {
                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.NOTICE, title + "ウィザードを終了します。", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                return;
            }

            // Answering No cancels the close; Yes falls through to the log entry and the window
            // closes.
            if (WPFCustomMessageBox.CustomMessageBox.Show("データの購入を終了します。よろしいですか？", title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                e.Cancel = true;
                return;
            }

            AboutUtil.LogWriter.Write(AboutUtil.LogLevel.NOTICE, title + "ウィザードを終了します。", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
        }
    }
}
