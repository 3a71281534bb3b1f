/*
 * Modal dialog that shows a library tree and lets the user pick one library. The caller sets
 * NodeCollection before the window loads, and the tree control is then filled with it. OK only
 * succeeds when the selected node is an IAboutPlugin that has a parent node. On success
 * SelectedApplication is set and DialogResult is true; Cancel sets DialogResult to false. Any
 * error while showing a message box is written to the log instead of being thrown.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Collections.ObjectModel;
using AboutUtil;

namespace GlueSetting.Dialogs
{
    /// <summary>
    /// SelectLibraryDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectLibraryDialog : Window
    {
        /// <summary>
        /// Set only by a successful OK click, so the caller should read it only after the dialog
        /// returns true.
        /// </summary>
        public AboutPlugin.IAboutPlugin SelectedApplication { get; set; }
        /// <summary>
        /// Must be assigned before the window is loaded, because Window_Loaded reads it only once.
        /// </summary>
        public ObservableCollection<AboutWpf.ContainerTreeNode> NodeCollection { get; set; }

        public SelectLibraryDialog()
        {
            InitializeComponent();
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // A node that is not an IAboutPlugin (for example a grouping node) gives null here and
            // is rejected with a message.
            AboutPlugin.IAboutPlugin app = appContainer.SelectedNode as AboutPlugin.IAboutPlugin;
            if (app == null)
            {
                ShowNormalMessage("書庫が選択されていません。");
                return;
            }
            // A selected library with no parent is the package root, and it may not be copied.
            AboutWpf.ContainerTreeNode tnode = appContainer.ParentNode;
            if (tnode == null)
            {
                ShowNormalMessage("パッケージルートは複製できません。");
                return;
            }
            SelectedApplication = app;
            // Setting DialogResult closes a window opened with ShowDialog and returns this value
            // to the caller.
            this.DialogResult = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Catching here keeps a failed message box from hiding the check that called it; the
        /// failure goes to the log instead.
        /// </summary>
        private void ShowNormalMessage(string message)
        {
            try
            {
                MessageBox.Show(message, CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex, string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                MessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), CommonVariables.MessageTitle,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception e)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), e, string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no collection assigned, the tree simply stays empty.
                if (NodeCollection == null) return;
                this.appContainer.SetNodeCollection(NodeCollection);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("書庫の表示に失敗しました。", ex, string.Format("{0}.{1}"
                            , System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫の表示に失敗しました。", ex);
            }
        }
    }
}
