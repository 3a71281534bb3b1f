/*
 * Shows one menu tile whose title and icon come from a TouchApplicationMenu, and keeps that menu
 * together with its search viewer and plugin in MenuItem. A click on the tile raises ClickedEvent
 * with the control itself as sender, so a subscriber can read MenuItem from it. SetColor swaps the
 * tile's style among three named resources.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AboutPlugin;

namespace AboutTouchContainer.UserControls
{
    /// <summary>
    /// MainMenuControl.xaml の相互作用ロジック
    /// </summary>
    public partial class MainMenuControl : UserControl
    {
        /// <summary>
        /// メニュー項目
        /// </summary>
        public TouchMenuItem MenuItem { get; private set; }

        #region Event

        /// <summary>
        /// アプリケーションを起動するメニューを指定したときに発行される
        /// </summary>
        public event EventHandler ClickedEvent;
        /// <summary>
        /// アプリケーションを起動するメニューを指定したときに発行される
        /// </summary>
         private void OnClickedEvent()
        {
             // With no subscriber the click is simply dropped; the sender is this control, so
             // handlers reach MenuItem through it.
             if(this.ClickedEvent != null) { this.ClickedEvent.Invoke(this, EventArgs.Empty);}
        }
        #endregion

        #region Constructor

         /// <summary>
         /// コンストラクタ
         /// </summary>
         /// <param name="menu"></param>
         /// <param name="searchedViewer"></param>
         /// <param name="app"></param>
         public MainMenuControl(TouchApplicationMenu menu,IAboutSearchedDocumentsViewer searchedViewer,IAboutPlugin app)
         {
            // Must run before LoadMenu, since it creates the text and image elements that LoadMenu
            // fills.
            this.InitializeComponent();

            // Bundles the three arguments so a click subscriber can get all of them from one
            // property.
            this.MenuItem = new TouchMenuItem() { MenuSetting = menu, SearchedViewer = searchedViewer, Application = app };
            this.LoadMenu(menu);
        }
        #endregion

        /// <summary>
        /// タイルの配色パターンを設定する
        /// </summary>
        /// <param name="color"></param>
        public void SetColor(TouchContainerThemeColors color)
        {
            Style style = null;

            switch (color)
            {
                case TouchContainerThemeColors.Orange:
                    style = (Style)FindResource("ButtonStyleHotProfileOrange");
                    break;
                case TouchContainerThemeColors.Red:
                    style = (Style)FindResource("ButtonStyleHotProfileRed");
                    break;
                case TouchContainerThemeColors.DarkOrange:
                    style = (Style)FindResource("ButtonStyleHotProfileDarkOrange");
                    break;
            }
            // A value outside the three cases leaves style null, which puts the button back on its
            // default look; FindResource throws if a key is missing from the resources.
            this.menuButton.Style = style;
        }

        #region Private Method
        /// <summary>
        /// 設定からコントロールにメニュー項目読込みを行う
        /// </summary>
        /// <param name="menu"></param>
        private void LoadMenu(TouchApplicationMenu menu)
        {
            this.textMenuTitle.Text = menu.Title;
            this.imageIcon.Source = menu.Image;
        }
        #endregion

        #region ButtonBase_OnClick
        /// <summary>
        ///  ボタンが押された時の動作
        /// </summary> 
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            this.OnClickedEvent();
        }
        #endregion
    }
}
