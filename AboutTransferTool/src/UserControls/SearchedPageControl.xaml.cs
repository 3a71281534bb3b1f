/*
 * Hosts one search-results viewer at a time, taken from a menu item, in gridContent. Each viewer
 * runs its first query only once and is then recorded in a history list. Returning to that viewer
 * later shows it without querying again, unless the reload button forces a new query. ViewerLoaded
 * fires right after the query, or later from the viewer's SearchCompleted callback for viewers
 * that implement IViewerSearchCompleted. The return, reload, clear and save buttons act on the
 * last menu item passed in.
 */
using System;
using AboutPlugin;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using AboutWpf;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AboutTouchContainer;
using System.Windows.Threading;
using AboutContainer;

namespace AboutTransferTool.UserControls
{
    /// <summary>
    /// SearchedPageControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchedPageControl : UserControl
    {

        #region イベント

        /// <summary>戻るボタンが押されたイベント</summary>
        public event EventHandler ReturnClicked;

        /// <summary>ビューアが読み込まれたイベント</summary>
        public event EventHandler ViewerLoaded;

        #endregion

        #region プロパティ

        /// <summary>読み込んだメニュー項目</summary>
        public TouchMenuItem LastLoadedMenuItem
        {
            // This is set on every non-null load, even when its viewer could not be shown.
            get { return m_lastLoadedMenuItem; }
        }

        /// <summary>現在表示しているビューア</summary>
        public IAboutSearchedDocumentsViewer ActiveViewer { get; private set; }

        #endregion

        #region メンバ変数

        /// <summary>読み込んだビューアの履歴</summary>
        private List<IAboutSearchedDocumentsViewer> m_viewerLoadedHistory = new List<IAboutSearchedDocumentsViewer>();

        /// <summary>最後に読み込んだ際のメニュー項目</summary>
        private TouchMenuItem m_lastLoadedMenuItem;

        /// <summary>最後に読み込んた際のコマンドライン</summary>
        private string m_lastLoadedCommandline;

        #endregion

        #region イベント

        /// <summary>ビューアが読み込まれたイベントを発生させます。</summary>
        private void OnViewerLoaded()
        {
            // ViewerLoaded is raised only when someone has subscribed to it.
            if (ViewerLoaded != null)
                ViewerLoaded(this, EventArgs.Empty);
        }

        /// <summary>戻るボタンが押されたイベントを発生させます。</summary>
        private void OnReturnClicked()
        {
            if (ReturnClicked != null)
                ReturnClicked(this, EventArgs.Empty);
        }

        #endregion

        #region ファンクション

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SearchedPageControl()
        {
            InitializeComponent();
        }

        #endregion

        #region メソッド

        public void ClearLoadedHistory()
        {
            // After clearing, the next LoadContents for any viewer runs its query again.
            m_viewerLoadedHistory.Clear();
        }

        /// <summary>
        /// メニュー項目に登録されたビューアの検索結果一覧を表示します。
        /// ビューアが未登録であれば取得してから表示し、
        /// ビューアが登録済みであれば登録されたビューアに設定されている検索結果一覧を表示します。
        /// </summary>
        /// <param name="menuItem">所属メニュー項目</param>
        /// <param name="commandline">コマンドライン</param>
        public void LoadContents(TouchMenuItem menuItem,String commandline)
        {
            // This is a normal load: a viewer already in the history is shown again without a new
            // query.
            this.LoadMenuContents(menuItem, commandline, false);
        }

        /// <summary>
        /// メニュー項目の内容をビュアーに読み込む
        /// </summary>
        /// <param name="menuItem">メニュー項目</param>
        /// <param name="commandline">コマンドライン</param>
        /// <param name="forceLoad">再読み込みの場合</param>
        private void LoadMenuContents(TouchMenuItem menuItem, String commandline,Boolean forceLoad)
        {
            // A null item returns before any state changes, so the previous content stays on
            // screen.
            if (menuItem == null)
                return;

            // These are stored before the viewer type is checked. For a viewer that is not a
            // UserControl, gridContent is left empty and ActiveViewer is unchanged, yet the
            // buttons and reload still target this item.
            m_lastLoadedMenuItem = menuItem;
            m_lastLoadedCommandline = commandline;
            
            IAboutPlugin application = menuItem.Application;
            IAboutSearchedDocumentsViewer viewer = menuItem.SearchedViewer;

            // 現在表示している箇所をクリア
            gridContent.Children.Clear();

            // UserControlでない場合は読み込まない
            if ((viewer is UserControl) == false) 
                return;

            // 次の箇所を表示する
            gridContent.Children.Add(viewer as UserControl);
            // ActiveViewer changes only when the viewer is actually placed in the grid.
            ActiveViewer = viewer;

            // 再読み込みでなく、履歴に登録済みの場合は検索しません
            if (forceLoad == false && m_viewerLoadedHistory.Contains(viewer))
                return;

            // 履歴に登録されていない場合は履歴に追加します
            if (m_viewerLoadedHistory.Contains(viewer) == false)
                m_viewerLoadedHistory.Add(viewer);

            // コマンドライン指定があればコマンドラインを渡します
            if (viewer is IViewerSearchOption)
            {
                // The command line is handed over before the query runs, so the search can use it.
                IViewerSearchOption optionViewer = viewer as IViewerSearchOption;
                optionViewer.SearchOption = commandline;
            }

            String queryOption;
            // A null or empty QueryOption falls back to "*:*". Otherwise the menu setting's string
            // is passed through as given.
            if (String.IsNullOrEmpty(menuItem.MenuSetting.QueryOption))
                queryOption = "*:*";
            else
                queryOption = menuItem.MenuSetting.QueryOption;

            // 検索を実行します。
            // 通常の検索として実行します。
            // 第１引数には全件を表すクエリを設定
            viewer.QueryDocuments3(queryOption, null, null, false, null,application);
            
            // 検索完了が設定されている箇所の場合は、検索するまで読み込み完了時間を遅らせます
            if (viewer is IViewerSearchCompleted)
            {
                IViewerSearchCompleted searchedViewer = viewer as IViewerSearchCompleted;
                // For these viewers, ViewerLoaded fires when the viewer invokes this callback, not
                // here.
                searchedViewer.SearchCompleted = (stet) => { this.OnViewerLoaded(); };
            }
            else
            {
                // Viewers without a completion callback are reported as loaded right after
                // QueryDocuments3 returns.
                this.OnViewerLoaded();
            }
        }

        #endregion


        #region ボタンクリックイベントハンドラ

        /// <summary>
        /// 戻るボタンが押された際に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベント引数</param>
        /// <remarks>戻るボタンが押された際に呼ばれるメソッド</remarks>
        private void ButtonReturn_OnClick(object sender, RoutedEventArgs e)
        {
            OnReturnClicked();
        }

        /// <summary>
        /// 再読込ボタンが押された際に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベント引数</param>
        /// <remarks>再読込ボタンが押された際に呼ばれるメソッド</remarks>
        private void ButtonReload_OnClick(object sender, RoutedEventArgs e)
        {
            // Any exception from the forced reload is logged with this method's full name and
            // shown as a warning, so it does not propagate out of the click handler.
            try
            {
                // Reload does nothing until some item has been loaded.
                if (m_lastLoadedMenuItem == null)
                    return;

                // 最後に読み込んだメニュー項目を強制的に最新化させます
                this.LoadMenuContents(m_lastLoadedMenuItem, m_lastLoadedCommandline, true);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("再読み込みに失敗しました。", ex, String.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                CustomMessageBox.Show("再読み込みに失敗しました。" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// クリアボタンが押された際に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベント引数</param>
        /// <remarks>クリアボタンが押された際に呼ばれるメソッド</remarks>
        private void ButtonClear_OnClick(object sender, RoutedEventArgs e)
        {
            if (m_lastLoadedMenuItem == null)
                return;

            // This targets the last loaded item's viewer, which can differ from ActiveViewer when
            // that viewer was not a UserControl.
            m_lastLoadedMenuItem.SearchedViewer.ClearDisplay();
        }

        /// <summary>
        /// 保存ボタンが押された際に呼ばれるメソッド
        /// </summary>
        /// <param name="sender">ボタン</param>
        /// <param name="e">イベント引数</param>
        /// <remarks>保存ボタンが押された際に呼ばれるメソッド</remarks>
        private void ButtonSave_OnClick(object sender, RoutedEventArgs e)
        {
            if (m_lastLoadedMenuItem == null)
                return;

            // Save uses the same viewer as Clear and passes String.Empty as its argument.
            m_lastLoadedMenuItem.SearchedViewer.SaveFile(String.Empty);
        }

        #endregion
    }
}
