/*
 * Modal dialog that builds one BlockItemControl for each BlockItem in ItemList so the user can add
 * or edit a set of values. DialogEditType chooses the title, the OK caption, whether
 * add-and-continue is shown, and whether the controls start from defaults or from each item's
 * FieldValue. OK and add-and-continue both stop at the first control reporting HasFailure;
 * otherwise they call StockValue on every control and raise InputFixed. OK then closes with true,
 * while add-and-continue resets the controls to defaults and stays open. The caller sets ItemList,
 * Comment and DialogEditType and subscribes to InputFixed before ShowDialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using AboutUtil;
using AboutPlugin;
using GlueSetting.UserControls;
using System.Windows.Controls;
using AboutWpf;
using System.Reflection;

namespace GlueSetting.Dialogs
{
    /// <summary>
    /// EditDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class EditDialog : Window
    {
        /// <summary>
        /// Add starts each control from its default and shows add-and-continue; Edit fills each
        /// control from the item's FieldValue and hides it.
        /// </summary>
        public enum EditType
        {
            Add,
            Edit
        }

        /// <summary>
        /// テキストボックスの入力値変更イベント
        /// </summary>
        public event EventHandler InputFixed;

        /// <summary>
        /// テーブルカラムのリスト
        /// </summary>
        public List<AboutPlugin.BlockItem> ItemList { get; set; }

        /// <summary>
        /// テーブルカラムのコメント
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// ダイアログのモード 編集/追加
        /// </summary>
        public EditType DialogEditType { get; set; }

        public string EditKey { get; set; }

        /// <summary>
        /// constructor
        /// </summary>
        public EditDialog()
        {
            InitializeComponent(); 
        }

        /// <summary>
        /// 入力が確定されたときにファイアされる
        /// </summary>
        /// <param name="e"></param>
        public void OnInputFixed(EventArgs e)
        {
            // The EventArgs argument is not passed on: subscribers receive the dialog as sender
            // and a new RoutedEventArgs.
            if (InputFixed != null) InputFixed(this, new RoutedEventArgs());
        }

        /// <summary>
        /// 入力が確定されたときにファイアされる
        /// </summary>
        /// <param name="list"></param>
        public void OnInputFixed(List<AboutPlugin.BlockItem> list)
        {
            // This overload passes the list itself as sender, so a handler sees either the dialog
            // or a BlockItem list as sender depending on which overload raised the event.
            if (InputFixed != null) InputFixed(list, new RoutedEventArgs());
        }

        /// <summary>
        /// テーブルカラムリストからダイアログに表示する
        /// </summary>
        private void LoadSetting()
        {
            LogWriter.Write(LogLevel.Info, "編集ダイアログの読込み開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            commentTextBlock.Text = Comment;
            // ItemList must be set before load; controls are added to inputStackPanel in the
            // list's order, each with an 8-unit margin.
            foreach (BlockItem item in ItemList)
            {
                BlockItemControl cont = new BlockItemControl();
                cont.BlockItem = item;
                cont.LoadSetting();

                // The control is given its BlockItem and configured first, and only then receives
                // a value: defaults in Add mode, the stored FieldValue in Edit mode.
                if (DialogEditType == EditType.Add) cont.SetDefaultValue(); else cont.SetInputValue(item.FieldValue);
               
                cont.Margin = new Thickness(8);
                inputStackPanel.Children.Add(cont); 
            }
            LogWriter.Write(LogLevel.Info, "編集ダイアログの読込み開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
        }

        /// <summary>
        /// デフォルト値の設定
        /// </summary>
        private void SetDefaultValues()
        {
            //項目の設定を更新
            foreach (UIElement el in inputStackPanel.Children)
            {
                // Only BlockItemControl children are reset; any other element in the panel is
                // skipped.
                if (el is BlockItemControl)
                {
                    BlockItemControl cont = el as BlockItemControl;
                    cont.SetDefaultValue();
                }
            }
        }

        /// <summary>
        /// 入力に不具合があるかどうかを返す
        /// </summary>
        /// <returns></returns>
        private bool HasFailureInput(out string cause)
        {
            // Scans in panel order and stops at the first failing control, so cause holds only
            // that item's Text; with no failure it returns false and an empty cause.
            bool result = false;
            cause = string.Empty;
            foreach (UIElement el in inputStackPanel.Children)
            {
                if (el is BlockItemControl)
                {
                    BlockItemControl blkcont = el as BlockItemControl;
                    if (blkcont.HasFailure)
                    {
                        cause = blkcont.BlockItem.Text;
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 追加後に通常ダイアログのときは　OK クリック イベントを実行
        /// 実行イベント内でダイアログに入力した項目を取得する
        /// Add イベントのときは OK クリック イベントは実行されない
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonAddContinue_Click(object sender, RoutedEventArgs e)
        {
            LogWriter.Write(LogLevel.Info, "続けて追加処理 Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            // The order is validate, stock, raise InputFixed, then reset to defaults, so
            // subscribers act on this entry before the inputs are cleared for the next one.
            try
            {
                string cause = string.Empty;
                // On failure nothing is stocked or raised, and the inputs stay as typed for
                // correction.
                if (HasFailureInput(out cause))
                {
                    MessageBox.Show(string.Format("入力が正しくありません。\r\n{0} を入力してください。", cause), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                //ダイアログで入力した項目を保存しておく
                StockSettings();

                //実行イベントへ
                OnInputFixed(e);

                //項目の設定を更新
                SetDefaultValues();

                LogWriter.Write(LogLevel.Info, "続けて追加処理 End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                // An exception thrown by an InputFixed subscriber also lands here, which leaves
                // the dialog open with the inputs not reset.
                LogWriter.WriteException("続けて追加処理に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("続けて追加処理に失敗しました。", ex);
            }
        }

        /// <summary>
        /// エラーメッセージの表示
        /// </summary>
        /// <param name="message"></param>
        /// <param name="ex"></param>
        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                // The text is the message, a blank line, then ex.Message; if the box fails, the
                // original exception is what gets logged.
                MessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
			
        }

        /// <summary>
        /// 編集中の値を保存
        /// </summary>
        private void StockSettings()
        {
            //項目の設定を更新
            foreach (UIElement el in inputStackPanel.Children)
            {
                // StockValue is called on each BlockItemControl in the panel; other element types
                // are skipped.
                if (el is BlockItemControl)
                {
                    BlockItemControl cont = el as BlockItemControl;
                    cont.StockValue();
                }
            }
        }

        /// <summary>
        /// OK クリック
        /// 実行イベント内でダイアログに入力した項目を取得する
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            LogWriter.Write(LogLevel.Info, "OKボタン処理 Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                string cause = string.Empty;
                // The same first-failure check as add-and-continue; on failure the dialog stays
                // open and nothing is raised.
                if (HasFailureInput(out cause))
                {
                    MessageBox.Show(string.Format("入力が正しくありません。\r\n{0} を入力してください。", cause), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                //ダイアログで入力した項目を保存しておく
                StockSettings();
                
                //実行イベントへ
                OnInputFixed(e);

                // DialogResult is set only after InputFixed returns; if a subscriber throws, the
                // catch below runs and the dialog stays open.
                DialogResult = true;
                LogWriter.Write(LogLevel.Info, "OKボタン処理 End", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("追加処理に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("追加処理に失敗しました。", ex);
            }
        }

        /// <summary>
        /// Cancel クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            LogWriter.Write(LogLevel.Info, "キャンセル処理 Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                // Cancel neither stocks values nor raises InputFixed; it only closes with false.
                DialogResult = false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("キャンセル処理に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("キャンセル処理に失敗しました。", ex);
            }
        }

        /// <summary>
        /// ダイアログ Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            LogWriter.Write(LogLevel.Info, "編集ダイアログの表示 Start", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            try
            {
                // Both steps read DialogEditType, so it must be set before the window loads, and
                // the buttons are configured before the controls are built.
                SetDialogType();
                LoadSetting();
                LogWriter.Write(LogLevel.Normal, "編集ダイアログを表示", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

            }
            catch (Exception ex)
            {
                LogWriter.WriteException("編集ダイアログの表示に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("編集ダイアログの表示に失敗しました。", ex);
            }
        }

        /// <summary>
        /// ダイアログのモードをセット（Add/Edit）
        /// </summary>
        private void SetDialogType()
        {
            // Every mode other than Add is handled as Edit.
            if (DialogEditType == EditType.Add)
            {
                this.Title = "設定の追加";
                buttonAddContinue.Visibility = Visibility.Visible;
                buttonOK.Content = "追加";
            }
            else
            {
                this.Title = "設定の編集";
                buttonAddContinue.Visibility = Visibility.Collapsed;
                buttonOK.Content = "変更";
            }
        }


    }

}
