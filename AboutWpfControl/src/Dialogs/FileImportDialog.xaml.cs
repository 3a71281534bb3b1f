/*
 * Shows a file-import control in a modal window and returns what the user chose to import. On load
 * it reads an optional settings file through the plugin's config manager, then passes the
 * settings, the plugin and the column-selection flag to the control. On OK it may first ask the
 * user to confirm when the import could pass the configured limit. It then takes the control's
 * result, exposes it through ImportResult and ImportDocs, and sets DialogResult. Errors are logged
 * and shown in a message box instead of being rethrown.
 */
using AboutPlugin;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// Interaction logic for FileImportDialog.xaml
    /// </summary>
    public partial class FileImportDialog : Window
    {
        /// <summary>
        /// Settings file name checked through the plugin's config manager; when it is absent,
        /// ReadDialogSetting returns null.
        /// </summary>
        private const string CONFIG_FILE_NAME = "fileimportdialog-settings.txt";

        private IAboutPlugin m_application;
        private bool m_enabledColumnSelection;

        /// <summary>
        /// Set only when OK completes with a result that is not cancelled; otherwise it stays null,
        /// like ImportDocs.
        /// </summary>
        public FileImportResult ImportResult { get; private set; }
        public System.Collections.Generic.List<IAboutDocument> ImportDocs { get; private set; }

        public FileImportDialog(IAboutPlugin targetApp, bool enabledColumnSelection)
        {
            InitializeComponent();

            m_application = targetApp;
            m_enabledColumnSelection = enabledColumnSelection;
        }

        /// <summary>
        /// Returns true with no question when the control has no setting, and false when the plugin
        /// or its IndexManager is missing, which makes OK do nothing. Otherwise the user is asked
        /// when the previewed count alone exceeds the limit, or when it plus the existing NumDocs
        /// reaches the limit. Example: limit 100, NumDocs 90, previewed 10 gives 100 &gt;= 100, so
        /// the question appears; answering No returns false.
        /// </summary>
        private bool ConfirmContinuingIfNeed()
        {
            FileImportDialogSetting dialogSetting = fileImportControl.DialogSetting;
            if (dialogSetting == null) { return true; }
            if ((m_application == null) || (m_application.IndexManager == null)) { return false; }

            bool ret = true;
            // A limit of zero or less turns the check off.
            if (dialogSetting.ImportLimitCount > 0)
            {
                if ((fileImportControl.LastPreviewdFileCount > dialogSetting.ImportLimitCount) ||
                    ((m_application.IndexManager.NumDocs + fileImportControl.LastPreviewdFileCount) >= dialogSetting.ImportLimitCount))
                {
                    ret = (CustomMessageBox.Show("データ件数が取込み可能な上限数を超える可能性があります。処理を継続した場合、新規扱いのデータは上限数まで取り込むことができます。\r\n\r\n処理を継続しますか？", CommonVariables.MessageTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes);
                }
            }
            return ret;
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the user declines, the window stays open and the results stay unset.
                if (ConfirmContinuingIfNeed() == false) { return; }

                FileImportResult importResult = fileImportControl.GetImportResult();
                // A null result is thrown as an exception so the catch logs it and shows a
                // message, leaving the dialog open.
                if (importResult == null) { throw new Exception("取り込み情報が読み込めませんでした。"); }

                // A cancelled result closes the dialog with false and leaves ImportResult and
                // ImportDocs unset.
                if (importResult.IsCancel == true) { DialogResult = false; return; }

                ImportResult = importResult;
                ImportDocs = importResult.ImportDocs;
                // For a window opened with ShowDialog, setting DialogResult closes it and returns
                // true to the caller.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("ファイルの読込みを中断しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("ファイルの読込みを中断しました。", ex);
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws when the window was not opened with ShowDialog; the
                // empty catch ignores that.
                DialogResult = false;
            }
            catch { }
        }

        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch { }
        }

        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws unless the left button is pressed; the exception is ignored.
                DragMove();
            }
            catch { }
        }

        /// <summary>
        /// A failure while showing the box is logged instead of being rethrown.
        /// </summary>
        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                CustomMessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception e)
            {
                LogWriter.WriteException("メッセージ表示エラー", e, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LogWriter.Write(LogLevel.INFO, "ファイルインポートダイアログを開始しました。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));

                // Without the plugin or its config manager, the control is left uninitialized.
                if (m_application == null) { return; }
                if (m_application.ConfigManager == null) { return; }

                var dialogSetting = ReadDialogSetting();
                fileImportControl.Initialize(m_application, m_enabledColumnSelection, dialogSetting);

                LogWriter.Write(LogLevel.DEBUG, "ファイルインポートダイアログ初期化完了", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                LogWriter.WriteException("ダイアログの初期化に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("ダイアログの初期化に失敗しました。", ex);
            }
        }

        /// <summary>
        /// Requires m_application and its ConfigManager to be non-null, which Window_Loaded checks
        /// before calling. When the file exists, it is deserialized as FileImportDialogSetting.
        /// </summary>
        private FileImportDialogSetting ReadDialogSetting()
        {
            FileImportDialogSetting ret = null;
            if (m_application.ConfigManager.Exists(CONFIG_FILE_NAME) == true)
            {
                ret = (FileImportDialogSetting)m_application.ConfigManager.Deserialize(typeof(FileImportDialogSetting), CONFIG_FILE_NAME);
                LogWriter.Write(LogLevel.DEBUG, "専用の列設定を読込みました。", string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            else
            {
                LogWriter.Write(LogLevel.DEBUG, string.Format("設定{0}が見つかりません。書庫の列設定を使用します。", CONFIG_FILE_NAME), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
            return ret;
        }
    }
}
