/*
 * Shows a header row and data rows in an embedded import control so the user can map columns, then
 * hands back the mapping once OK is pressed. The constructor puts a header row built from the
 * header dictionary in front of the data rows. Window_Loaded reads an optional dialog setting
 * through the application's ConfigManager and passes it, with the rows, to
 * fileImportControl.Initialize. OK stores the control's mapping in MappedDictionary and sets
 * DialogResult to true, and Cancel sets it to false. Errors during loading or OK are logged and
 * shown in a warning message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using AboutPlugin;
using AboutWpfControl.UserControls;
using AboutWpfControl.Workers;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// 列マッピングの設定画面。
    /// </summary>
    public partial class FieldMappingDialog : Window
    {
        /// <summary>
        /// Name of the setting file that ReadDialogSetting looks up; when it does not exist, a null
        /// setting is passed on to the import control.
        /// </summary>
        private const string CONFIG_FILE_NAME = "fieldmappingdialog-settings.txt";

        //=============================================================================
        //= MemVars

        /// <summary>
        /// アプリケーションのメインクラス。
        /// </summary>
        private IAboutPlugin m_application;

        /// <summary>
        /// ヘッダ行の情報を格納するディクショナリ。
        /// </summary>
        private Dictionary<string, string> m_headerDictionary;

        /// <summary>
        /// データ本体を格納するリスト。
        /// </summary>
        private readonly List<FlatFileData> m_dataList;

        /// <summary>
        /// 列選択を有効にします。
        /// </summary>
        private bool m_enabledColumnSelection;

        //============================================================
        //= プロパティ

        /// <summary>
        /// 列マッピング情報を取得します。
        /// </summary>
        public Dictionary<string, string> MappedDictionary { get; private set; }

        /// <summary>
        /// No exception is caught here, so a null headerDictionary or dataList makes CreateViewData
        /// throw out of the constructor to the caller.
        /// </summary>
        public FieldMappingDialog(IAboutPlugin targetApp, bool enabledColumnSelection, Dictionary<string, string> headerDictionary, List<FlatFileData> dataList)
        {
            InitializeComponent();

            this.m_application = targetApp;
            this.m_enabledColumnSelection = enabledColumnSelection;
            this.m_headerDictionary = headerDictionary;
            // Row 0 of the stored list is the header row and the given data rows follow from index
            // 1.
            this.m_dataList = this.CreateViewData(headerDictionary, dataList);
        }

        //============================================================
        //= イベント処理

        /// <summary>
        /// フォームをロードしたときの処理です。
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.INFO, "ファイルインポートダイアログを開始しました。", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));

                // When the application or its ConfigManager is missing, the handler returns
                // without initializing the import control and without any message.
                if (this.m_application == null) { return; }
                if (this.m_application.ConfigManager == null) { return; }

                var dialogSetting = this.ReadDialogSetting();

                // dialogSetting is null when the setting file was not found.
                this.fileImportControl.Initialize(this.m_application, this.m_enabledColumnSelection, dialogSetting, this.m_headerDictionary, this.m_dataList);

                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.PROGRESS, "ファイルインポートダイアログ初期化完了", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("ダイアログの初期化に失敗しました。", ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                this.ShowErrorMessage("ダイアログの初期化に失敗しました。", ex);
            }
        }

        /// <summary>
        /// 閉じるボタンを押したときの処理です。
        /// </summary>
        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch { }
        }

        /// <summary>
        /// ヘッダ部をドラッグして移動可能にします。
        /// </summary>
        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove can throw if the left button is no longer pressed; the empty catch
                // keeps that from leaving the handler.
                this.DragMove();
            }
            catch { }
        }

        /// <summary>
        /// OKボタンを押したときの処理です。
        /// </summary>
        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // This returns false only when the control has a setting but the application or
                // its IndexManager is missing, and then the dialog stays open without a message.
                if (!this.ConfirmContinuingIfNeed()) { return; }

                // MappedDictionary is assigned only here, so it stays null after Cancel or after
                // closing the window.
                this.MappedDictionary = this.fileImportControl.GetMappingDictionary();

                // For a dialog shown with ShowDialog, setting DialogResult also closes the window.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                AboutUtil.LogWriter.WriteException("ファイルの読込みを中断しました。", ex, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
                this.ShowErrorMessage("ファイルの読込みを中断しました。", ex);
            }
        }

        /// <summary>
        /// キャンセルボタンを押したときの処理です。
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
            }
            catch { }
        }

        //============================================================
        //= privateメソッド

        /// <summary>
        /// 表示用のデータを作成します。
        /// </summary>
        /// <param name="headerDictionary">プロパティ列名</param>
        /// <param name="dataList">データ本体。</param>
        private List<FlatFileData> CreateViewData(Dictionary<string, string> headerDictionary, List<FlatFileData> dataList)
        {
            // Builds the row list for the import control, with the header as the first entry.
            var result = new List<FlatFileData>();

            // ヘッダ情報を作成。
            var header = new FlatFileData();
            // Each header key/value pair goes into one header row; for example,
            // {"A":"Name","B":"Age"} gives a first row with A→Name and B→Age, and the data rows
            // follow.
            foreach (var item in headerDictionary)
            {
                header.Add(item.Key, item.Value);
            }
            result.Add(header);

            // データをセット。
            result.AddRange(dataList);

            return result;
        }

        /// <summary>
        /// 処理を続行できるかを確認し、続行できない場合はfalseを返します。
        /// </summary>
        private bool ConfirmContinuingIfNeed()
        {
            // When the control holds no setting, nothing else is checked and OK goes ahead.
            var dialogSetting = this.fileImportControl.DialogSetting;

            if (dialogSetting == null) { return true; }
            if (this.m_application == null) { return false; }
            if (this.m_application.IndexManager == null) { return false; }

            // 成功。
            bool success = true;

            return success;
        }

        /// <summary>
        /// エラーメッセージを表示します。
        /// </summary>
        /// <param name="message">インフォメーションを表示するメッセージ</param>
        /// <param name="ex">例外</param>
        private void ShowErrorMessage(string message, Exception ex)
        {
            try
            {
                // The text is the message, a blank line, and then the exception's own message.
                WPFCustomMessageBox.CustomMessageBox.Show(string.Format("{0}\r\n\r\n{1}", message, ex.Message), AboutUtil.CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (Exception ex2)
            {
                // If the message box itself fails, the failure is only logged, so no exception
                // escapes from an error handler.
                AboutUtil.LogWriter.WriteException("メッセージ表示エラー", ex2, string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
        }

        /// <summary>
        /// 専用の列設定を読込みます。
        /// </summary>
        private FileImportDialogSetting ReadDialogSetting()
        {
            // Stays null when the file is absent, and the caller passes that null on.
            FileImportDialogSetting settingData = null;
            if (this.m_application.ConfigManager.Exists(CONFIG_FILE_NAME))
            {
                // A failed read or cast throws here, and Window_Loaded's catch logs it and shows
                // it.
                settingData = (FileImportDialogSetting)this.m_application.ConfigManager.Deserialize(typeof(FileImportDialogSetting), CONFIG_FILE_NAME);

                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.PROGRESS, "専用の列設定を読込みました。", string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }
            else
            {
                AboutUtil.LogWriter.Write(AboutUtil.LogLevel.PROGRESS, string.Format("設定{0}が見つかりません。書庫の列設定を使用します。", CONFIG_FILE_NAME), string.Format("{0}.{1}", System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, System.Reflection.MethodBase.GetCurrentMethod().Name));
            }

            return settingData;
        }

    }
}
