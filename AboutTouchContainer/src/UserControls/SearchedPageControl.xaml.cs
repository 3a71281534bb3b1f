/*
 * Hosts one search viewer at a time inside gridContent, with a title and four buttons: Reload,
 * Save, Clear and Return. LoadContents places the viewer from a TouchMenuItem, shows or hides
 * buttons from its menu options, and runs the first query, but only the first time a given viewer
 * is loaded unless the history is cleared or Reload forces it. The last menu item and command line
 * are kept so Reload, Clear and Save act on whatever was loaded most recently. During a query the
 * four buttons are disabled, and they come back when the viewer reports completion or at once when
 * it cannot report.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AboutPlugin;

namespace AboutTouchContainer.UserControls
{
    /// <summary>
    /// SearchedPageControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SearchedPageControl
    {
        #region Fields
        /// <summary>
        /// 検索ビューワの読み込み履歴監視用
        /// </summary>
        private readonly List<IAboutSearchedDocumentsViewer> m_viewerLoadedHistory = new List<IAboutSearchedDocumentsViewer>();
        /// <summary>
        /// 最後に読み込んだビューワの設定情報
        /// </summary>
        private TouchMenuItem m_lastLoadedMenuItem;
        /// <summary>
        /// 最後に読み込んだビューワの起動引数
        /// </summary>
        private string m_lastLoadedCommandline;
        #endregion

        #region Event
        /// <summary>
        /// 戻るボタンがクリックされたときに発行される
        /// </summary>
        public event EventHandler ReturnClicked;
        /// <summary>
        /// 検索ビューワの読み込み後に発行される
        /// </summary>
        public event EventHandler ViewerLoaded;
        #endregion

        #region Accessor
        /// <summary>
        /// アクティブなビューワ取得
        /// </summary>
        public IAboutSearchedDocumentsViewer ActiveViewer { get; private set; }
        /// <summary>
        /// 最後に読み込んだメニュー項目情報
        /// </summary>
        public TouchMenuItem LastLoadedMenuItem
        {
            // Null until a load with a non-null menu item; set even when the viewer turns out not
            // to be a UserControl.
            get { return m_lastLoadedMenuItem; }
        }
        #endregion

        #region OnEvent
        /// <summary>
        /// 検索ビューワ読込み後に発行される
        /// </summary>
        private void OnViewerLoaded()
        {
            // Re-enables all four buttons before notifying the host, which also undoes any
            // DisableReturnButton request the viewer made during the query.
            this.ChangeTriggerButtonsState(true);

            if (this.ViewerLoaded != null) { this.ViewerLoaded.Invoke(this, EventArgs.Empty);}
        }
        /// <summary>
        /// [戻る]ボタンがクリックされたときに発行される
        /// </summary>
        private void OnReturnClicked()
        {
            if(this.ReturnClicked != null){ this.ReturnClicked.Invoke(this, EventArgs.Empty);}
        }
        #endregion

        #region Constructor

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public SearchedPageControl()
        {
            this.InitializeComponent();
        }
        #endregion
        #region Public Method
        /// <summary>
        /// 検索ビューワの読み込み状況情報をクリアする
        /// </summary>
        public void ClearLoadedHistory()
        {
            // After clearing, the next LoadContents for each viewer runs its initial query again
            // instead of just redisplaying it.
            this.m_viewerLoadedHistory.Clear();
        }

        /// <summary>
        /// 指定設定のビューワを読込む
        /// </summary>
        /// <param name="menuItem"></param>
        /// <param name="commandline"></param>
        public void LoadContents(TouchMenuItem menuItem, string commandline)
        {
            // Passes forceLoad false, so a viewer already in the history is shown without a new
            // query; exceptions from the query propagate to the caller.
            this.LoadMenuContents(menuItem, commandline, false);
        }

        /// <summary>
        /// 検索コントロールの配色パターンを設定する
        /// </summary>
        /// <param name="color">配色パターン</param>
        public void SetThemeColor(TouchContainerThemeColors color)
        {
            Style style = null;

            switch (color)
            {
                case TouchContainerThemeColors.Orange:
                    style = (Style)FindResource("HotProfileBackButtonStyleOrange");
                    break;
                case TouchContainerThemeColors.Red:
                    style = (Style)FindResource("HotProfileBackButtonStyleRed");
                    break;
                case TouchContainerThemeColors.DarkOrange:
                    style = (Style)FindResource("HotProfileBackButtonStyleDarkOrange");
                    break;
            }
            // All four buttons share one style; an unlisted color sets it to null, returning them
            // to the default look.
            this.buttonReload.Style = style;
            this.buttonSave.Style = style;
            this.buttonClear.Style = style;
            this.buttonReturn.Style = style;
        }
        #endregion

        #region Private Method
        /// <summary>
        /// 画面ボタンの表示状態を切り替える
        /// </summary>
        /// <param name="menuItem"></param>
        private void SetButtonState(TouchMenuItem menuItem)
        {
            // Reload is shown only when the menu setting exists and its option allows reloading.
            var visible = menuItem.MenuSetting != null && menuItem.MenuSetting.MenuOption.AllowReload ? Visibility.Visible : Visibility.Collapsed;
            this.buttonReload.Visibility = visible;

            var hidevisible = menuItem.MenuSetting != null && menuItem.MenuSetting.MenuOption.ReturnButtonVisible ?Visibility.Visible:Visibility.Collapsed;
            this.buttonReturn.Visibility = hidevisible;


            // Save and Clear start collapsed so buttons from a previously loaded menu do not
            // linger; only those listed in Buttons are shown again.
            this.buttonClear.Visibility = Visibility.Collapsed;
            this.buttonSave.Visibility = Visibility.Collapsed;
            if (menuItem.MenuSetting.MenuOption.Buttons != null)
            {
                foreach (var button in menuItem.MenuSetting.MenuOption.Buttons)
                {
                    // Type is matched case-sensitively against "Save" and "Clear", and any other
                    // type is ignored. An empty caption leaves the TextBlock's current text, which
                    // may be one set by an earlier load.
                    switch (button.Type)
                    {
                        case "Save":
                            this.buttonSave.Visibility = Visibility.Visible;
                            if (string.IsNullOrEmpty(button.Caption) == false)
                            {
                                this.textSaveButton.Text = button.Caption;
                            }
                            break;
                        case "Clear":
                            this.buttonClear.Visibility = Visibility.Visible;
                            if (string.IsNullOrEmpty(button.Caption) == false)
                            {
                                this.textClearButton.Text = button.Caption;
                            }
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// 指定設定のビューワを読込む
        /// </summary>
        /// <param name="menuItem">メニュー設定</param>
        /// <param name="commandline">起動引数</param>
        /// <param name="forceLoad">強制ロード</param>
        private void LoadMenuContents(TouchMenuItem menuItem, string commandline, bool forceLoad)
        {
            // A null item changes nothing, keeping the previous content and the saved state that
            // Reload uses.
            if (menuItem == null)
            {
                return;
            }

            //表示コンテントの読込情報 
            this.m_lastLoadedMenuItem = menuItem;
            // Saved before any check below, so Reload and the other buttons target this item even
            // if the viewer cannot be shown.
            this.m_lastLoadedCommandline = commandline;

            //画面ボタン制御
            this.SetButtonState(menuItem);

            //変数の初期化
            var app = menuItem.Application;
            var viewer = menuItem.SearchedViewer;

            var title = menuItem.MenuSetting.Title; 
            this.textTitle.Text = title;

            //画面生成　表示領域に格納
            this.gridContent.Children.Clear();//表示クリア
            // The grid is already cleared, so a viewer that is not a UserControl leaves an empty
            // area and ActiveViewer still pointing at the previous viewer; no query runs.
            if (viewer is UserControl == false)
            {
                return;
            }
            this.gridContent.Children.Add(viewer as UserControl);
            this.ActiveViewer = viewer;

            // Example: LoadContents for viewer A, then B, then A again shows A the second time
            // without querying; Reload passes forceLoad true and re-queries A.
            if (forceLoad == false && this.m_viewerLoadedHistory.Contains(viewer))
            {
                return;
            }
            // Guards against duplicates, since a forced load of a viewer already in the history
            // reaches here too.
            if (this.m_viewerLoadedHistory.Contains(viewer) == false)
            {
                this.m_viewerLoadedHistory.Add(viewer);
            }

            var option = viewer as IViewerSearchOption;
            if (option != null)
            {
                // Removing before adding keeps exactly one subscription, so repeated loads of the
                // same viewer do not call option_ControlRequest several times per request.
                option.ControlRequest -= this.option_ControlRequest;
                option.ControlRequest += this.option_ControlRequest;

                // The command line is handed over before QueryDocuments3 runs below.
                option.SearchOption = commandline;
            }


            // All four buttons stay disabled until OnViewerLoaded or a failed query, so the user
            // cannot reload, save or leave mid-query.
            this.ChangeTriggerButtonsState(false);

            //初回検索を実施する
            var queryOption = string.IsNullOrEmpty(menuItem.MenuSetting.QueryOption) ? "*:*" : menuItem.MenuSetting.QueryOption;
            // The query defaults to "*:*" when the menu's QueryOption is null or empty. On failure
            // the buttons are re-enabled and the exception rethrown, so Reload's handler can log
            // and report it while the UI stays usable.
            try
            {
                viewer.QueryDocuments3(queryOption, null, null, false, null, app);
            }
            catch
            {
                this.ChangeTriggerButtonsState(true);
                throw;
            }

            // Viewers that can report completion re-enable the buttons via SearchCompleted; the
            // callback's argument is ignored, and assignment replaces any callback set on an
            // earlier load. Other viewers are treated as done as soon as QueryDocuments3 returns.
            if (viewer is IViewerSearchCompleted)
            {
                var completed = viewer as IViewerSearchCompleted;
                completed.SearchCompleted = stet => this.OnViewerLoaded();                
            }
            else
            { 
                this.OnViewerLoaded();    
            }
        }

        /// <summary>
        /// ビューワからの依頼時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="type"></param>
        private void option_ControlRequest(IAboutSearchedDocumentsViewer sender, SearcherControlRequestType type)
        {
            // Lets the viewer toggle only the Return button; any other request type is ignored.
            switch (type)
            { 
                case SearcherControlRequestType.DisableReturnButton:
                    this.buttonReturn.IsEnabled = false;
                    break;
                case SearcherControlRequestType.EnableReturnButton:
                    this.buttonReturn.IsEnabled = true;
                    break;
            }
        }

        /// <summary>
        /// ボタンのトリガーを切り替える
        /// </summary>
        /// <param name="enabled"></param>
        private void ChangeTriggerButtonsState(bool enabled)
        {
            this.buttonReload.IsEnabled = enabled;
            this.buttonReturn.IsEnabled = enabled;
            this.buttonClear.IsEnabled = enabled;
            this.buttonSave.IsEnabled = enabled;
        }
        #endregion

        #region Triggar Method

        #region ButtonReturn_OnClick
        /// <summary>
        /// 戻るボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonReturn_OnClick(object sender, RoutedEventArgs e)
        {
            this.OnReturnClicked();
        }
        #endregion

        #region ButtonReload_OnClick
        /// <summary>
        /// 再読み込みボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonReload_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if(this.m_lastLoadedMenuItem == null)
                {
                    return;
                }
                // Reuses the saved item and command line with forceLoad true, so the viewer is
                // queried again even though it is in the history; a failure is logged with this
                // method's full name and shown in a message box.
                this.LoadMenuContents(this.m_lastLoadedMenuItem, this.m_lastLoadedCommandline,true);
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("再読み込みに失敗しました。", ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                MessageBox.Show("再読み込みに失敗しました。" + ex.Message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }

        }
        #endregion

        #region ButtonClear_OnClick
        /// <summary>
        /// クリアボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonClear_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The saved viewer is cast to IAboutView; a viewer lacking that interface throws
                // InvalidCastException, which the catch below logs and shows.
                if (this.m_lastLoadedMenuItem == null)
                {
                    return;
                }
                ((IAboutView)this.m_lastLoadedMenuItem.SearchedViewer).ClearDisplay();
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("クリアに失敗しました。", ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                MessageBox.Show("クリアに失敗しました。" + ex.Message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        #endregion

        #region ButtonSave_OnClick
        /// <summary>
        /// 保存ボタンクリック時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonSave_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.m_lastLoadedMenuItem == null)
                {
                    return;
                }
                // Acts on the viewer saved by the last load, not necessarily ActiveViewer, which
                // is not updated when a load stops early.
                this.m_lastLoadedMenuItem.SearchedViewer.SaveFile(string.Empty);
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("ファイル操作に失敗しました。", ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                MessageBox.Show("ファイル操作に失敗しました。" + ex.Message, AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        #endregion
        #endregion
    }
}
