/*
 * Modal dialog for creating a library from a template folder. On load it lists the subfolders of
 * TemplateDirectory in templateComboBox, and selecting one suggests its folder name as the library
 * name. The select button lets the user pick any folder instead, accepted only if it contains
 * application-settings.txt. buttonOK_Click resolves the template path, checks the name for invalid
 * file-name characters and for an existing folder under BaseLibraryDirectory, then writes
 * NewLibraryName and replaces TemplateDirectory with the full template path before closing with
 * true. The caller sets TemplateDirectory, BaseLibraryDirectory and TargetLibraryName before
 * showing the dialog and reads NewLibraryName and TemplateDirectory afterwards.
 */
using System;
using System.Collections.Generic;
using AboutWpf;
using System.Windows;
using AboutUtil;
using System.Windows.Controls;
using System.IO;
using System.Reflection;

namespace GlueSetting.Dialogs
{
    /// <summary>
    /// CreateLibraryDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class CreateLibraryDialog : Window
    {
        /// <summary>
        /// Set on OK to the entered text without trimming; the length check below only rejects an
        /// empty string.
        /// </summary>
        public string NewLibraryName { get; set; }

        /// <summary>
        /// On input this is the folder holding the templates; after a valid folder selection or a
        /// successful OK it holds one template's full path instead.
        /// </summary>
        public string TemplateDirectory {get; set;}

        /// <summary>
        /// Folder under which the new library name must not already exist.
        /// </summary>
        public string BaseLibraryDirectory { get; set; }

        /// <summary>
        /// Display text copied into targetLibTextBlock when the window loads.
        /// </summary>
        public string TargetLibraryName { get; set; }

        /// <summary>
        /// テンプレートフォルダが選択済みかどうか
        /// </summary>
        public bool m_isSelectedTemplate = false;


        public CreateLibraryDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 選択ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void selectTemplateButton_Click(object sender, RoutedEventArgs e)
        {
            // The WinForms folder browser starts at the current TemplateDirectory and is disposed
            // when the using block ends.
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = TemplateDirectory;
                dialog.ShowNewFolderButton = false;
                dialog.Description = "テンプレートフォルダを選択してください。";
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // A folder counts as a template only if application-settings.txt sits directly
                    // inside it; otherwise a message is shown and no state changes.
                    string filePath = Path.Combine(dialog.SelectedPath, "application-settings.txt");
                    if (!File.Exists(filePath))
                    {
                        MessageBox.Show("テンプレートフォルダが正しくありません。\r\nアプリケーション設定が見つかりませんでした。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    // On success the chosen path replaces TemplateDirectory, its last folder name
                    // becomes the suggested library name, and the flag makes OK use this path
                    // instead of the combo entry.
                    TemplateDirectory = dialog.SelectedPath;
                    string selectedFolder = Path.GetFileName(dialog.SelectedPath);
                    libraryTextBox.Text = selectedFolder;
                    m_isSelectedTemplate = true;
                }
            }
        }

        /// <summary>
        /// OK ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // SelectedValue is null when nothing is selected, as with an empty template list.
            if (templateComboBox.SelectedValue == null)
            {
                MessageBox.Show("設定テンプレートを選択してください。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // TemplateDirectory is the parent of the templates here, unless a template folder was
            // chosen with the select button; once the checks below pass, it is overwritten with
            // this full template path.
            string templatePath = m_isSelectedTemplate ? TemplateDirectory : Path.Combine(TemplateDirectory, templateComboBox.SelectedValue.ToString());

            //書庫項目をチェックする
            string targetName = libraryTextBox.Text;
            // Only an empty string fails here; a name made only of spaces passes.
            if (!(targetName.Length > 0))
            {
                MessageBox.Show("書庫名を入力してください。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            char[] invalidChars = System.IO.Path.GetInvalidFileNameChars();
            // The message joins every character from GetInvalidFileNameChars with ", ", e.g. "x,
            // y" for two characters x and y.
            if (targetName.IndexOfAny(invalidChars) >= 0)
            {
                string invalid = string.Empty;
                foreach (char c in invalidChars)
                {
                    if (invalid.Length > 0) invalid += ", ";
                    invalid += c.ToString();
                }
                MessageBox.Show("書庫名には以下の文字を使用できません。\r\n" + invalid, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // An existing folder of the same name under BaseLibraryDirectory rejects the name and
            // keeps the dialog open.
            if (Directory.Exists(Path.Combine(BaseLibraryDirectory,targetName)))
            {
                MessageBox.Show(string.Format("書庫[{0}]は既に存在しています。\r\n別の書庫名を指定してください。",targetName), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Outputs are written only after every check passes, so a rejected OK leaves
            // TemplateDirectory still pointing at the parent folder for the next attempt.
            NewLibraryName = targetName;
            TemplateDirectory = templatePath;

            DialogResult = true;
        }

        /// <summary>
        /// Cancel ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with false and leaves NewLibraryName and TemplateDirectory as they
            // were.
            DialogResult = false;
        }

        /// <summary>
        /// ダイアログ Loaded
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                //テンプレートの有無をチェック
                List<string> templates = new List<string>();
                // Each top-level subfolder name becomes a combo item; OK later combines the
                // selected name back with TemplateDirectory.
                if (Directory.Exists(TemplateDirectory))
                {
                    string[] directorise = Directory.GetDirectories(TemplateDirectory, "*", SearchOption.TopDirectoryOnly);
                    foreach (string item in directorise)
                    {
                        templates.Add(Path.GetFileName(item));
                    }
                }
                else
                {
                    // When the folder is missing, a placeholder text is listed and OK is disabled;
                    // the disabled button also stops the selection handler from copying the
                    // placeholder into the name box.
                    templates.Add("テンプレートが見つかりません。");
                    buttonOK.IsEnabled = false;
                }
                templateComboBox.ItemsSource = templates;
                // Selecting index 0 raises SelectionChanged, which fills libraryTextBox with the
                // first template's name when OK is enabled.
                templateComboBox.SelectedIndex = 0;

                targetLibTextBlock.Text = TargetLibraryName;

                // Queued at Loaded priority so ActualWidth is measured after layout; subTextBlock
                // is shown only when the name's width reaches MaxWidth.
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        subTextBlock.Visibility = targetLibTextBlock.ActualWidth >= targetLibTextBlock.MaxWidth
                                                                     ? Visibility.Visible
                                                                     : Visibility.Collapsed;
                    }),
                    System.Windows.Threading.DispatcherPriority.Loaded);
            }
            catch (Exception ex)
            {
                // A load failure is logged and shown, and the dialog stays open with whatever was
                // set before the exception.
                LogWriter.WriteException("書庫複製のスタートに失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                ShowErrorMessage("書庫複製のスタートに失敗しました。", ex);
            }
        }

        /// <summary>
        /// テンプレート選択時
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void templateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // buttonOK.IsEnabled serves here as the sign that templates were found, as set in
                // Window_Loaded.
                if (!buttonOK.IsEnabled) return;
                // Any exception, such as a null SelectedValue, is swallowed and the name text
                // stays unchanged.
                libraryTextBox.Text = templateComboBox.SelectedValue.ToString();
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
                // Shows an information box; if it cannot be shown, the failure is logged and not
                // rethrown.
                MessageBox.Show(message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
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
				// original exception passed in is what gets logged.
				MessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception)
            {
                LogWriter.WriteException(string.Format("メッセージ表示エラー Message:{0}", message), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }
        }

    }

}
