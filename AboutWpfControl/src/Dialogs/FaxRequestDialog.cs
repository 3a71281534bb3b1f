/*
 * Shows a fax-sending dialog that reads its settings from the configuration manager and builds one
 * SOAP fax-job request with the billing and customer values. It then turns either the assigned
 * documents or the assigned number list into FaxType entries, skipping repeated and unusable
 * numbers. For each entry it optionally builds Shift-JIS, base64 insert lines from the document's
 * fields. ConfigManager has to be set before the window loads, because Window_Loaded reads
 * m_settings, which only SetSettings fills. Sending goes through ShowProgressOfFax, which hands
 * RequestFax to a ProgressDialog and then reads the m_jobSubmitted and m_requestException fields
 * that RequestFax left behind.
 */
using AboutOpenTextDelivery;
using AboutPlugin;
using AboutUtil;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace AboutWpfControl.Dialogs
{
    /// <summary>
    /// ファックス送信ダイアログ
    /// </summary>
    public partial class FaxRequestDialog : Window
    {
        // @class のための定数
        private const string SETTING_FILE_NAME = "faxrequest-settings.txt"; // 設定ファイル名
        /// <summary>
        /// While a file with this name exists in the configuration manager, SaveSettings leaves the
        /// settings file unwritten.
        /// </summary>
        private const string MERGING_FILE_NAME = "faxrequest-settings.merging"; //　設定ファイルの変更状態判定ファイル名

        // Destinations 設定時用の変数
        private List<string> m_destinations;
        // Documents 設定時用の変数
        private List<IAboutDocument> m_documents;
        // ConfigManager 対応用の変数
        private IAboutConfigManager m_configManager;
        // 設定ファイルの内容
        private FaxRequestSettings m_settings;
        // ファックス送信要求オブジェクト
        private FaxJobSubmitSoapRequest m_faxRequest;
        // 要求データのエンコーディング
        private Encoding m_encording;
        // 送信データ用の要求時に必要な属性オブジェクトのフィールド名一覧
        private HashSet<string> m_insertFieldNames;
        // ダイアログへの進捗状況表示用の変数
        private ProgressDialog m_progress;
        // 送信状況が正常かどうかの判定用の変数
        private bool m_jobSubmitted;
        /// <summary>
        /// RequestFax sets this only when SubmitFaxJob throws, and ShowProgressOfFax reads it only
        /// when m_jobSubmitted is false.
        /// </summary>
        private Exception m_requestException;

        /// <summary>
        /// 宛先リストの設定
        /// </summary>
        public List<string> Destinations
        {
            set
            {
                // Each assignment replaces the whole list, and a null value makes the foreach
                // throw.
                m_destinations = new List<string>();
                foreach (string d in value)
                {
                    string dest = OpenTextSession.GetOnlyNumbers(d);
                    // Entries that normalize to an empty string are dropped here, so
                    // m_destinations.Count later counts only the usable numbers.
                    if (!string.IsNullOrEmpty(dest))
                    {
                        m_destinations.Add(dest);
                    }
                }
            }
        }

        /// <summary>
        /// 文章リストの設定
        /// </summary>
        public List<IAboutDocument> Documents
        {
            set
            {
                // The list is kept by reference, and buttonExecute_Click prefers it over
                // Destinations whenever it is non-null.
                m_documents = value;
            }
        }

        /// <summary>
        /// ConfigManager指定対応
        /// </summary>
        public IAboutConfigManager ConfigManager
        {
            set
            {
                // If this is never set, SetSettings returns at once and m_settings stays null, so
                // Window_Loaded throws on m_settings.Url and closes the dialog.
                m_configManager = value;
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FaxRequestDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Window loaded event handler
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // This has to run first, since every later step reads m_settings and the insert
                // field names that SetSettings fills.
                SetSettings();
                OpenTextSession oss = new OpenTextSession(m_settings.Url, m_settings.UserName, m_settings.Password);
                m_faxRequest = oss.CreateFaxJobSubmitSoapRequest();
                m_faxRequest.BillingCode = m_settings.BillingCode;
                m_faxRequest.CustomerReference = m_settings.CustomerReference;
                // EncordeBase64 uses this encoding, and it matches the b64charset value that
                // CreateFaxType writes on every insert line.
                m_encording = Encoding.GetEncoding("SHIFT-JIS");

                // 送信モードコンボボックスに内容をセット
                Dictionary<FaxModeType, string> faxModes = new Dictionary<FaxModeType, string>();
                faxModes[FaxModeType.Normal] = "標準モード";
                faxModes[FaxModeType.Fine] = "ファインモード";
                // The Key and Value paths point at the KeyValuePair entries of the dictionary, so
                // SelectedValue yields the FaxModeType that ShowProgressOfFax casts and passes on.
                comboFaxMode.SelectedValuePath = "Key";
                comboFaxMode.DisplayMemberPath = "Value";
                comboFaxMode.ItemsSource = faxModes;

                // 送信モードを表示するしないに関わらず標準モードを選択
                comboFaxMode.SelectedIndex = 0;
                // When the panel is hidden, this call sets index 0 again, so a hidden fax mode is
                // always sent as the first entry.
                ChangeVisibilityFaxMode(m_settings.VisibilityFaxMode);

                // 他のコントロールバインド
                this.DataContext = m_settings;

                // テストボックスのバインド
                Binding b = new Binding();
                // The binding has no Source, so it binds to the DataContext, m_settings. Edits in
                // the test-number box write back into FaxNumberForTest, and SaveSettings then
                // persists them.
                b.Mode = BindingMode.TwoWay;
                b.Path = new PropertyPath("FaxNumberForTest");
                BindingOperations.SetBinding(textTestNumber, TextBox.TextProperty, b);

                // The plug-in message area appears only when at least one insert line is
                // configured, because only then does sending add per-recipient data.
                if (m_settings.Insert != null && m_settings.Insert.Count > 0)
                {
                    ChangeVisibilityPlugInMessage(true);
                }
                else
                {
                    ChangeVisibilityPlugInMessage(false);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("初期化に失敗しました。"), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                CustomMessageBox.Show(this, string.Format("初期化に失敗しました。\n\n{0}", ex.Message), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
                // The dialog cannot work without settings and a request object, so any failure
                // here closes it after the message is shown.
                Close();
            }
        }

        /// <summary>
        /// プラグイン独自のメッセージ表示欄の可視状態の切り替え
        /// </summary>
        /// <param name="show">表示する場合はtrue</param>
        private void ChangeVisibilityPlugInMessage(bool show)
        {
            gridPlugInMessage.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 送信モード欄の可視状態の切り替え
        /// </summary>
        /// <param name="show">表示する場合はtrue</param>
        /// <remarks>
        /// 非表示にする場合はリモートFAX中継局に標準モードで送信するようにする。
        /// </remarks>
        private void ChangeVisibilityFaxMode(bool show)
        {
            if (!show)
            {
                // リモート中継局にファイン送信の依頼すると受信側がエラーとなるため
                // 非表示にする場合はリモート中継局に標準モードで送信するようにする
                comboFaxMode.SelectedIndex = 0;
            }
            panelFaxMode.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 実行ボタン　クリック時のイベント制御
        /// </summary>
        private void buttonExecute_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 設定ファイルの更新
                SaveSettings();

                bool success = false;
                int skip = 0;
                int duplicative = 0;
                List<FaxType> destinations = null;
                // documentsが指定されていれば、documentを処理する。
                if (m_documents != null)
                {
                    // The documents path reads each number from the document field named by
                    // FaxNumberFieldName, and it also collects the insert field values.
                    destinations = CreateFaxTypeList(m_documents, out skip, out duplicative);
                    success = ShowProgressOfFax(textTitle.Text, destinations);
                }
                else if (m_destinations != null)
                {
                    // These numbers were already normalized by the Destinations setter, so this
                    // overload only removes duplicates and builds entries without insert data.
                    destinations = CreateFaxTypeList(m_destinations.ToArray(), out skip, out duplicative);
                    success = ShowProgressOfFax(textTitle.Text, destinations);
                }
                else
                {
                    CustomMessageBox.Show(this, "FAX番号が指定されていません。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                if (success)
                {
                    // Every input item is sent, counted as a duplicate, or counted as a skip. For
                    // example, with 5 documents where one has no number and two share a number,
                    // the dialog shows 5 selected, 3 sent, 2 skipped (1 duplicate, 1 invalid).
                    int selectedCount = m_documents != null ? m_documents.Count : m_destinations.Count;
                    CustomMessageBox.Show(this, string.Format("FAX送信の登録が完了しました。\r\n送信ファイル：{0}\r\n\r\n選択した件数：{1}件\r\n送信した件数：{2}件\r\nスキップ数：{3}件 (重複：{4}, 送信先不正：{5})",
                        textFile.Text, selectedCount, destinations.Count, duplicative + skip, duplicative, skip), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    // Setting DialogResult closes a window that was opened with ShowDialog.
                    DialogResult = true;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("送信の登録に失敗しました。"), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                CustomMessageBox.Show(this, string.Format("送信の登録に失敗しました。\n\n{0}", ex.Message), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Window close button event handler
        /// </summary>
        private void buttonWindowClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception thrown while setting DialogResult is swallowed, so the close
                // button never shows an error.
                DialogResult = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Header border left button down event handler
        /// </summary>
        private void HeaderBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, and this handler ignores
                // that.
                DragMove();
            }
            catch
            {
            }
        }

        /// <summary>
        /// ファイル選択ボタン　クリック時のイベント制御
        /// </summary>
        private void buttonFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A WinForms file dialog is used here. FilterIndex is 1-based, so PDF is the
                // filter selected first.
                System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                ofd.FilterIndex = 1;
                ofd.Title = "FAX送信するファイルを選択してください。";
                ofd.Filter =
                     "PDFファイル(*.pdf)|*.pdf|" +
                     "TIFFファイル(*.tif)|*.tif";
                ofd.RestoreDirectory = true;

                // Only an OK result replaces the chosen path, so cancelling keeps the previous
                // file.
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    textFile.Text = ofd.FileName;
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("ファイル選択に失敗しました。"), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                CustomMessageBox.Show(this, string.Format("ファイル選択に失敗しました。\n\n{0}", ex.Message), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// テストボタン　クリック時のイベント制御
        /// </summary>
        private void buttonTest_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // 設定ファイルの更新
                SaveSettings();

                // FAX番号の取得
                string dest = OpenTextSession.GetOnlyNumbers(textTestNumber.Text);

                // Documentsの拡張属性を拾ってくる。
                Dictionary<string, string> fields = null;
                // A test send uses the insert values of the first document only. With no
                // documents, fields stays null, and CreateFaxType then adds no insert data at all.
                if (m_documents != null && m_documents.Count > 0)
                {
                    IAboutDocument doc = m_documents[0];
                    fields = new Dictionary<string, string>();
                    foreach (string fieldName in m_insertFieldNames)
                    {
                        // m_insertFieldNames is a HashSet, so Dictionary.Add never sees a repeated
                        // key here.
                        fields.Add(fieldName, doc.Get(fieldName));
                    }
                }

                // The number is checked only after the fields are gathered. An empty number stops
                // before any request is made.
                if (string.IsNullOrEmpty(dest))
                {
                    CustomMessageBox.Show(this, "テスト用のFAX番号が指定されていません。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                List<FaxType> destinations = new List<FaxType>();
                destinations.Add(CreateFaxType(dest, fields));
                // The test uses a fixed subject instead of the title box, and it always sends to
                // exactly one number.
                bool success = ShowProgressOfFax("送信テスト", destinations);
                if (success)
                {
                    CustomMessageBox.Show( this, string.Format("FAX送信の登録が完了しました。\r\n送信ファイル:{0}", textFile.Text), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(string.Format("テスト送信の登録に失敗しました。"), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                CustomMessageBox.Show(this, string.Format("テスト送信の登録に失敗しました。\n\n{0}", ex.Message), CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// （wsdlで指定された）base64でエンコードする
        /// </summary>
        private string EncordeBase64(string str)
        {
            // The string is turned into Shift-JIS bytes first and only then into base64.
            // m_encording must already have been set by Window_Loaded.
            return Convert.ToBase64String(m_encording.GetBytes(str));
        }

        /// <summary>
        /// FAXリストの作成
        /// </summary>
        /// <param name="destinations">送信先一覧</param>
        /// <param name="skip">スキップ数</param>
        /// <param name="duplicative">重複数</param>
        private List<FaxType> CreateFaxTypeList(string[] destinations, out int skip, out int duplicative)
        {
            // Both counters start at zero. In this overload skip rises only when CreateFaxType
            // throws.
            duplicative = 0;
            skip = 0;

            List<FaxType> faxList = new List<FaxType>();
            foreach (string dest in destinations)
            {
                // ファックス送信リストの作成
                if (faxList.Exists(item => item.Phone == dest))
                {
                    duplicative++;
                    continue;
                }

                try
                {
                    // With null fields, CreateFaxType returns an entry that carries only the phone
                    // number.
                    faxList.Add(CreateFaxType(dest, null));
                }
                catch (Exception ex)
                {
                    skip++;
                    LogWriter.WriteException(string.Format("FaxTypeの作成に失敗しました。 FAX番号:{0}", dest), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
            }

            LogWriter.Write(LogLevel.LOG, string.Format("宛先リストの作成が終了しました。 宛先数:{0} スキップ数:{1}", faxList.Count, skip), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            return faxList;
        }

        /// <summary>
        /// FAXリストの作成
        /// </summary>
        /// <param name="documents">送信先の文章一覧</param>
        /// <param name="error">エラー数</param>
        /// <param name="duplicative">重複数</param>
        private List<FaxType> CreateFaxTypeList(List<IAboutDocument> documents, out int error, out int duplicative)
        {
            duplicative = 0;
            error = 0;

            List<FaxType> faxList = new List<FaxType>();
            foreach (IAboutDocument document in documents)
            {
                // FAX番号の取得
                string faxNumber = OpenTextSession.GetOnlyNumbers(document.Get(m_settings.FaxNumberFieldName));
                if (string.IsNullOrEmpty(faxNumber))
                {
                    // FAX番号がなければ何もしない。
                    error++;
                    continue;
                }
                // The duplicate check runs on the normalized number, so documents whose field
                // values normalize to the same string count as one recipient.
                if (faxList.Exists(item => item.Phone == faxNumber))
                {
                    duplicative++;
                    continue;
                }

                // fieldsにDocumentの拡張属性を拾ってくる。
                Dictionary<string, string> fields = new Dictionary<string, string>();
                // Values are fetched for every field used by any insert line, even when a given
                // line does not need them all.
                foreach (string fieldName in m_insertFieldNames)
                {
                    fields.Add(fieldName, document.Get(fieldName));
                }

                try
                {
                    faxList.Add(CreateFaxType(faxNumber, fields));
                }
                catch (Exception ex)
                {
                    // A failure while building the entry, such as a FormatException from a bad
                    // Format string, is logged and counted instead of stopping the whole list.
                    error++;
                    LogWriter.WriteException(string.Format("FaxTypeの作成に失敗しました。 FAX番号:{0}", faxNumber), ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
                }
            }

            LogWriter.Write(LogLevel.LOG, string.Format("宛先リストの作成が終了しました。 宛先数:{0} エラー数:{1} 重複除去:{2}", faxList.Count, error, duplicative), string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            return faxList;
        }

        /// <summary>
        /// FAXタイプの作成
        /// </summary>
        /// <param name="faxNumber">作成するFAXタイプのFAX番号</param>
        /// <param name="fields">属性一覧</param>
        /// <returns>作成したFAXタイプ</returns>
        private FaxType CreateFaxType(string faxNumber, Dictionary<string, string> fields)
        {
            FaxType faxType = new FaxType();
            faxType.Phone = faxNumber;

            // 送信データの作成
            if (m_settings.Insert != null && m_settings.Insert.Count > 0 && fields != null)
            {
                List<InsertListInsert> insertList = new List<InsertListInsert>();
                for (int lineNo = 0; lineNo < m_settings.Insert.Count; lineNo++)
                {
                    InsertLine seting = m_settings.Insert[lineNo];
                    InsertListInsert insert = new InsertListInsert();
                    // Insert numbers are 1-based and follow the order of the configured lines.
                    insert.number = (lineNo + 1).ToString();
                    insert.b64charset = "SHIFT-JIS";
                    string[] fieldValues = GetInsertFieldValues(seting, fields);
                    string body = null;
                    if (fieldValues != null)
                    {
                        // The values array supplies the Format arguments. For example, Format
                        // "{0}様 {1}" with field values "X" and "Y" gives "X様 Y", and an index
                        // beyond the array makes string.Format throw.
                        body = string.Format(seting.Format, fieldValues);
                    }
                    else
                    {
                        body = seting.Format;
                    }
                    // Each body is base64-encoded separately, and every line in the list is
                    // encoded.
                    insert.Value = EncordeBase64(body);
                    insertList.Add(insert);
                }
                faxType.InsertList = insertList.ToArray();
            }

            return faxType;
        }

        /// <summary>
        /// 送信データに差し込む属性情報を返す
        /// </summary>
        /// <param name="lineSettings">送信データ差し込み一行分の設定</param>
        /// <param name="fields">属性一覧</param>
        /// <returns>属性名に対応する値</returns>
        private string[] GetInsertFieldValues(InsertLine lineSettings, Dictionary<string, string> fields)
        {
            // A null fields map gives null, and CreateFaxType then uses the Format string
            // unchanged.
            if (fields == null )
            {
                return null;
            }

            List<string> insertInfos = new List<string>();
            // A line with no Fields list gives an empty array, so its Format must contain no
            // placeholders.
            foreach (string fieldName in lineSettings.Fields ?? new List<string>())
            {
                // Empty names are dropped without a placeholder, which shifts later indices. With
                // Fields ["A", "", "B"], {1} refers to the value of B.
                if (!string.IsNullOrEmpty(fieldName))
                {
                    if (fields.ContainsKey(fieldName))
                    {
                        insertInfos.Add(fields[fieldName]);
                    }
                    else
                    {
                        // A field missing from the map still takes a slot as an empty string, so
                        // the Format indices stay aligned.
                        insertInfos.Add(string.Empty);
                    }
                }
            }

            return insertInfos.ToArray();
        }

        /// <summary>
        /// FAXの送信状況を示すダイアログの表示
        /// </summary>
        /// <returns>
        /// ファックス送信要求が成功したかどうか
        /// </returns>
        private bool ShowProgressOfFax(string subject, List<FaxType> destinations)
        {
            // The file is checked before the destinations. Either failure shows a message and
            // returns false without contacting the server.
            if (string.IsNullOrEmpty(textFile.Text))
            {
                CustomMessageBox.Show( this, "送信ファイルが選択されていません。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }
            if (destinations == null || destinations.Count < 1)
            {
                CustomMessageBox.Show( this, "送信先のFAX番号が指定されていません。", CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return false;
            }

            // A new progress dialog is made for each send, and m_progress keeps it so RequestFax
            // can report progress to it.
            m_progress = new ProgressDialog();
            m_progress.Maximum = 100;
            m_progress.Owner = this;
            // The arguments are packed in the order RequestFax unpacks them: subject, list, fax
            // mode, then file path.
            m_progress.RunSyn(RequestFax, new object[] { subject, destinations, (FaxModeType)comboFaxMode.SelectedValue, textFile.Text });

            // The outcome is read only after RunSyn returns. A failure is rethrown as a plain
            // Exception, with the SOAP detail text appended when there is any, so the click
            // handler's catch shows it.
            if (!m_jobSubmitted && m_requestException != null)
            {
                SoapException se = m_requestException as SoapException;
                if (se != null && se.Detail != null)
                {
                    throw new Exception(se.Message + "\r\n" + se.Detail.InnerText);
                }
                throw new Exception(m_requestException.Message);
            }

            return m_jobSubmitted;
        }

        /// <summary>
        /// FAX配信依頼
        /// </summary>
        private void RequestFax(object param)
        {
            // The positions must match the array built in ShowProgressOfFax, because the casts
            // here depend on them.
            object[] args = param as object[];
            string subject = args[0] as string;
            List<FaxType> destinations = args[1] as List<FaxType>;
            FaxModeType faxMode = (FaxModeType)args[2];
            string sendFile = args[3] as string;

            bool success = false;

            if (m_progress != null)
            {
                m_progress.UpdateProgress(0, "FAX送信ジョブを登録中です...");
            }

            // The single request object made at load is reused, so each send overwrites the
            // previous mode and subject.
            m_faxRequest.FaxMode = faxMode;
            m_faxRequest.Subject = subject;

            try
            {
                // Success is recorded only if SubmitFaxJob returns without throwing. Any exception
                // is stored and logged, not propagated.
                m_faxRequest.SubmitFaxJob(destinations, sendFile);
                success = true;
            }
            catch (Exception ex)
            {
                m_requestException = ex;
                LogWriter.WriteException("FAX配信ジョブの登録に失敗しました。", ex, string.Format("{0}.{1}", MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name));
            }

            // This is written on every call, so each send replaces the result of the one before.
            m_jobSubmitted = success;

            if (m_progress != null)
            {
                // The dialog is told to finish whether the submission succeeded or failed.
                m_progress.Complete();
            }
        }

        // 設定ファイル保存
        private void SaveSettings()
        {
            // Writing is skipped when the settings ask for it or when the merging marker file
            // exists.
            if (m_settings.NoUpdateSettings || m_configManager.Exists(FaxRequestDialog.MERGING_FILE_NAME))
            {
                return;
            }

            // The whole settings object is written, including the bound test number and any field
            // edits.
            m_configManager.Serialize(typeof(FaxRequestSettings), FaxRequestDialog.SETTING_FILE_NAME, m_settings);
        }

        // 設定ファイルの内容の取得および設定
        private void SetSettings()
        {
            // ConfigManager これで呼ばれていなかったらなにもしない。
            if (m_configManager == null)
            {
                // Returning here leaves m_settings and m_insertFieldNames null.
                return;
            }

            // Setting
            // 設定ファイルチェック
            if (!m_configManager.Exists(FaxRequestDialog.SETTING_FILE_NAME))
            {
                // A missing settings file throws. Window_Loaded then reports the error and closes
                // the dialog.
                throw new Exception(string.Format("設定ファイルが見つかりませんでした。場所:{0} ファイル名：{1}", m_configManager.HomePath, FaxRequestDialog.SETTING_FILE_NAME));
            }

            // 設定ファイルのデシリアライズ
            m_settings = m_configManager.Deserialize(typeof(FaxRequestSettings), FaxRequestDialog.SETTING_FILE_NAME) as FaxRequestSettings;
            // The text box gets its first value here, before the two-way binding is attached in
            // Window_Loaded.
            textTestNumber.Text = m_settings.FaxNumberForTest;
            // The set of field names is computed once at load, so later changes to Insert are not
            // reflected in it.
            m_insertFieldNames = GetInsertFieldNames();
        }

        /// <summary>
        /// 送信データ差し込み用の要求時に必要な属性フィールド名一覧を取得する。
        /// </summary>
        /// <returns>属性フィールド名一覧</returns>
        private HashSet<string> GetInsertFieldNames()
        {
            // An empty set, not null, is returned when no insert lines exist. Callers can then
            // loop over it without a check.
            HashSet<string> fieldList = new HashSet<string>();
            if (m_settings.Insert == null)
            {
                return fieldList;
            }

            // This is the union of field names across all lines, with repeats removed by the
            // HashSet.
            foreach (InsertLine setting in m_settings.Insert)
            {
                // 必要な属性フィールド名を属性からかき集める
                if (setting.Fields != null)
                {
                    foreach (string fieldName in setting.Fields)
                    {
                        fieldList.Add(fieldName);
                    }
                }
            }
            return fieldList;
        }
    }

    // @element FaxRequestSettings
    // @value  settings/faxrequest 
    // @desc   FAX送信ダイアログの設定
    // @field  Url OpenText Deliverdy Transationサーバのルート。
    // @field  UserName OpenText Deliverdy Transactionサーバユーザーネーム
    // @field  Password OpenText Deliverdy Transactionサーバパスワード
    // @field  BillingCode OpenText Deliverdy Workbenchのユーザーコード
    // @field  CustomerReference OpenText Deliverdy Workbenchの基幹システムID
    // @field  NoUpdateSettings true(設定ファイルを更新しない), false(設定ファイルを更新する)
    // @field  VisibilityFaxMode true(送信モード欄を表示), false(送信モード欄を非表示。ただし送信は標準モードで送信される)
    // @field  Insert 送信データを作成する場合は、どんな感じに作るかの設定
    public class FaxRequestSettings : INotifyPropertyChanged
    {
        // @field VisibilityFaxMode
        // @desc  送信モード欄の可視状態
        public bool VisibilityFaxMode = false;

        // @field NoUpdateSettings
        // @desc  設定ファイルの更新状態
        public bool NoUpdateSettings = false;

        // @field Url
        // @desc  OpenText Delivery Transactionサーバのルート。 
        public string Url = null;

        // @field UserName
        // @desc  OpenText Delivery Transationサーバのユーザ名。
        public string UserName = null;

        // @field Password
        // @desc  OpenText Delivery Transationサーバのパスワード。
        public string Password = null;

        // @field BillingCode
        // @desc  OpenText Delivery TransationサーバのWorkbenchのユーザコード。
        public string BillingCode = null;

        // @field CustomerReference
        // @desc  OpenText Delivery TransationサーバのWorkbenchの基幹システムID。
        public string CustomerReference = null;

        /// <summary>
        /// This is the backing store for the one property that raises change notifications, which
        /// keeps the two-way test-number binding in sync.
        /// </summary>
        private string m_faxNumberForTest = null;
        /// <summary>
        /// テスト用FAX番号
        /// </summary>
        public string FaxNumberForTest
        {
            get
            {
                return m_faxNumberForTest;
            }
            set
            {
                m_faxNumberForTest = value;
                // The notification is raised on every assignment, even when the value has not
                // changed.
                OnPropertyChanged("FaxNumberForTest");
            }
        }

        // @field Insert.Format
        // @desc  送信データを作成する場合の、データを作成するフォーマット文字列。
        //        C#のstring.Format関数と同じ引数を使用できる。
        // @field Insert.Fields.Name
        // @desc  送信データを作成する場合の、文字列フォーマットを作成するのに使用する属性フィールド名。

        // @field FaxNumberFieldName
        // @desc  文章の属性からファックス番号を取りだすための属性フィールド名。
        public string FaxNumberFieldName;

        // @method FaxRequestSettings
        // @desc   コンストラクタ
        public FaxRequestSettings()
        {
            // "Fax" is the default name of the document field that CreateFaxTypeList reads the fax
            // number from.
            FaxNumberFieldName = "Fax";
        }

        /// <summary>
        /// プロパティ変更時のイベントハンドラ
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// プロパティ変更時のイベント発行
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            // The null check avoids calling the event when nothing is subscribed.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// 送信データの一行分
        /// </summary>
        // @element Line
        // @value settings/faxrequest/Insert/Line
        // @desc   送信データを作成する場合の、データを作成するフォーマット
        //         1：string.FormatフォーマットのFormat属性
        //         2：string.Formatの配列になる属性フィールド名の一覧Fields
        //        が含まれる
        [System.Xml.Serialization.XmlArrayItem(ElementName = "Line")]
        public List<InsertLine> Insert;
    }

    // @element InsertLine
    // @desc   送信データを作成する場合の、データを作成するフォーマット
    //         1：string.FormatフォーマットのFormat属性
    //         2：string.Formatの配列になる属性フィールド名の一覧Fields
    //        が含まれる
    public class InsertLine
    {
        // @field Format
        // @desc  送信データを作成する場合の、データを作成するフォーマット文字列。
        //        C#のstring.Format関数と同じ引数を使用できる。
        public string Format;

        // @field Fields.Name
        // @value settings/faxrequest/Insert/Line/Fields/Name
        // @desc  送信データを作成する場合の、文字列フォーマットを作成するのに使用する属性フィールド名の一覧。
        [System.Xml.Serialization.XmlArrayItem(ElementName = "Name")]
        public List<string> Fields;
    }
}
