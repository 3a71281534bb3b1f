/*
 * Modal menu that reports which of four menu buttons the user pressed. Each button handler stores
 * its choice in SelectedType and then sets DialogResult to true, which closes the window when it
 * was opened with ShowDialog. A caller therefore reads SelectedType after ShowDialog returns true.
 * The close button calls Close without setting a result, so ShowDialog returns false and
 * SelectedType keeps its default, Setting, which is enum value 0.
 */
using System;

using RenroVan.ViewModel;
using System.Windows;
using System.Windows.Input;

namespace AboutTransferTool.Dialogs
{
    /// <summary>
    /// SettingMenuDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SettingMenuDialog
    {

        #region 列挙型

        /// <summary>
        /// メニューの種類
        /// </summary>
        public enum MenuSelectedType
        {
            Setting = 0,
            Log = 1,
            Version = 2,
            Update = 3,
        }

        #endregion
        #region プロパティ

        /// <summary>
        /// 選択されたメニュー
        /// </summary>
        public MenuSelectedType SelectedType
        {
            get;
            set;
        }

        /// <summary>ビューモデル</summary>
        public SettingMenuDialogViewModel ViewModel
        {
            // The as cast yields null when DataContext holds anything other than a
            // SettingMenuDialogViewModel.
            get { return this.DataContext as SettingMenuDialogViewModel; }
            set { this.DataContext = value; }
        }

        #endregion
        #region コンストラクタ

        public SettingMenuDialog()
        {
            InitializeComponent();
            AboutWpf.WpfConstants.SetDefault(this);
        }

        #endregion

        #region ボタンクリックイベントメソッド

        private void ButtonSetting_OnClick(object sender, RoutedEventArgs e)
        {
            // The choice is stored before DialogResult is set, because setting DialogResult closes
            // the modal window and hands control back to the caller.
            this.SelectedType = MenuSelectedType.Setting;
            this.DialogResult = true;
        }

        private void ButtonLog_OnClick(object sender, RoutedEventArgs e)
        {
            this.SelectedType = MenuSelectedType.Log;
            this.DialogResult = true;
        }
        
        private void ButtonUpdate_OnClick(object sender, RoutedEventArgs e)
        {
            this.SelectedType = MenuSelectedType.Update;
            this.DialogResult = true;
        }

        private void ButtonVersion_OnClick(object sender, RoutedEventArgs e)
        {
            this.SelectedType = MenuSelectedType.Version;
            this.DialogResult = true;
        }

        #endregion

        private void InputTitle_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The second press of a double-click returns here, so DragMove starts only on a single
            // press.
            if (e.ClickCount > 1) return;
            DragMove();
        }

        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
