/*
 * Modal dialog that collects the source library and the new name for copying a library; it copies
 * nothing itself, it only returns the chosen values. The caller sets TargetLibraryDirectory,
 * TargetLibraryName and NodeCollection before ShowDialog, and reads NewLibraryName and
 * CopyBaseLibraryPath when it returns true. Window_Loaded shows the target name and clears the
 * selection flag. baseSelectButton_Click fills in the source from a SelectLibraryDialog and sets
 * that flag. buttonOK_Click checks the flag and the name before closing with true, and each failed
 * check shows an information box and leaves the dialog open.
 */
using System;
using AboutPlugin;
using System.Windows;
using AboutUtil;
using System.Windows.Controls;
using AboutWpf;
using System.Reflection;

namespace GlueSetting.Dialogs
{
    /// <summary>
    /// CopyLibraryDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CopyLibraryDialog : Window
    {
        /// <summary>
        /// Written only when every OK check passes, set to the trimmed text of libraryTextBox.
        /// </summary>
        public string NewLibraryName { get; set; }

        /// <summary>
        /// Path of the source library, taken from AppPath of the plugin confirmed in
        /// SelectLibraryDialog; it is not set until a selection is confirmed.
        /// </summary>
        public string CopyBaseLibraryPath { get; set; }

        /// <summary>
        /// Parent folder combined with the entered name in the OK check; an existing folder at that
        /// combined path rejects the name.
        /// </summary>
        public string TargetLibraryDirectory { get; set; }

        /// <summary>
        /// Display text copied into targetLibTextBlock when the window loads.
        /// </summary>
        public string TargetLibraryName { get; set; }
        
        /// <summary>
        /// Passed as is to SelectLibraryDialog as the source for its tree.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ContainerTreeNode> NodeCollection { get; set; }

        /// <summary>
        /// 複製元の書庫が選択済みかどうか
        /// </summary>
        private bool m_isSelectedLibrary = false;

        /// <summary>
        /// contructor
        /// </summary>
        public CopyLibraryDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OKクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Validation and the DialogResult assignment all run inside this try, so an exception,
            // such as a null TargetLibraryDirectory reaching Path.Combine, is logged and shown
            // instead of propagating.
            try
            {
                LogWriter.Write(LogLevel.Info, "書庫複製の開始", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                // The flag is set only by a confirmed source selection and is cleared on load, so
                // OK cannot succeed until a source has been picked.
                if (!m_isSelectedLibrary)
                {
                    ShowNormalMessage("複製元の書庫を選択してください。");
                    return;
                }

                //書庫項目をチェックする
                string targetName = libraryTextBox.Text;
                // Trimming first makes a name of only spaces count as empty.
                if (!(targetName.Trim().Length>0))
                {
                    ShowNormalMessage("複製後の書庫名を入力してください。");
                    return;
                }

                char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
                if (targetName.IndexOfAny(invalidChars) >= 0)
                {
                    string invalid = string.Empty;
                    // Joins every character returned by GetInvalidFileNameChars with ", ", so for
                    // two characters x and y the listed text is "x, y".
                    foreach(char c in invalidChars) 
                    {
                        if (invalid.Length > 0) invalid += ", ";
                        invalid += c.ToString();
                    }
                    ShowNormalMessage("書庫名には以下の文字を使用できません。\r\n" + invalid);
                    return;
                }

                // A folder of the same name already under TargetLibraryDirectory rejects the name,
                // and the user can type another one and press OK again.
                if (System.IO.Directory.Exists(System.IO.Path.Combine(TargetLibraryDirectory, targetName)))
                {
                    ShowNormalMessage(string.Format("書庫[{0}]は既に存在しています。\r\n別の書庫名を指定してください。", targetName));
                    return;
                }

                // Surrounding spaces are dropped from the stored name, e.g. " Lib " becomes "Lib".
                NewLibraryName = targetName.Trim();

                // Setting DialogResult closes the window shown with ShowDialog, which then returns
                // true to the caller.
                DialogResult = true;

                LogWriter.Write(LogLevel.Info, "書庫複製の完了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("書庫複製のスタートに失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫複製のスタートに失敗しました。", ex);
            }
        }

        /// <summary>
        /// Cancelクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("書庫複製のキャンセルに失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫複製のキャンセルに失敗しました。", ex);
            }
        }

        /// <summary>
        /// 複製元書庫の選択ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void baseSelectButton_Click(object sender, RoutedEventArgs e)
        {
            //選択ダイアログを開く
            SelectLibraryDialog dlg = new SelectLibraryDialog();
            // Owner keeps the picker tied to this dialog; the same NodeCollection instance
            // supplies the picker's tree.
            dlg.Owner = this;
            dlg.NodeCollection = NodeCollection;

            // A cancelled picker changes nothing, so an earlier selection and its flag stay in
            // place.
            if (dlg.ShowDialog() == true)
            {
                IAboutPlugin app = dlg.SelectedApplication;
                baseLibTextBlock.Text = app.AppTitle;
                // The suggested new name appends " コピー" to the source title, e.g. title A gives "A
                // コピー", and the user may edit it before OK.
                libraryTextBox.Text = string.Format("{0} コピー", app.AppTitle);
                CopyBaseLibraryPath = app.AppPath;
                m_isSelectedLibrary = true;
            }
        }

        /// <summary>
        /// Window Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Exceptions here are swallowed without logging; the selection flag is cleared at the
            // end, so each load requires a new source selection.
            try
            {
                //コピー先ルートパス表示
                targetLibTextBlock.Text = TargetLibraryName;

                // Queued at Loaded priority so ActualWidth is read after layout; subTextBlock is
                // shown only when the target name's width reaches its MaxWidth.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        subTextBlock.Visibility = targetLibTextBlock.ActualWidth >= targetLibTextBlock.MaxWidth
                                                                     ? Visibility.Visible
                                                                     : Visibility.Collapsed;
                    }), 
                    System.Windows.Threading.DispatcherPriority.Loaded);

                //項目をクリア
                m_isSelectedLibrary = false;
            }
            catch
            { 
            }
        }

        /// <summary>
        /// 通常メッセージの表示
        /// </summary>
        /// <param name="message"></param>
        private void ShowNormalMessage(string message)
        {
            try
            {
                // Shows an information box captioned with CommonVariables.MessageTitle; if it
                // cannot be shown, the failure is logged and not rethrown.
                MessageBox.Show(message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}",message), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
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
                // The text is the given message, a blank line, then ex.Message; if the box fails,
                // the original exception passed in is the one logged.
                MessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }
    }

}
