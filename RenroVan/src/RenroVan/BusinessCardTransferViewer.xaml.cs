/*
 * Viewer for sending business cards, hosted by a container that calls LoadPlugin first; that call
 * reads the settings, creates the inputter and sets the global settings. Cards gather in
 * m_documents from the Canon scan or from files handed over through SearchOption, while dialogs
 * set the tags, additional data, exchange date and language held in fields. Sending logs in,
 * registers temporary tags, configures the global MeishiRequest, splits the cards into parts and
 * sends them one by one, dropping each part once sent. Button work goes through Run, which logs
 * and shows failures and refreshes the labels through ShowValues; the login and the application
 * list are fetched once and cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using AboutPlugin;
using AboutSugarCrm;
using AboutUtil;
using AboutUtil.UpdateTool;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using AboutWpfControl.Workers;
using Hammock.TransferTool.Dialogs;
using Hammock.TransferTool.ViewModel;
using HotProfile.MeishiCenter.Request;
using HotProfile.MeishiCenter.Request.Logger;
using RenroVan.Dialogs;
using RenroVan.Lib;
using RenroVan.Model;
using RenroVan.Model.CanonScanner;
using RenroVan.Model.Extension;
using RenroVan.Service;
using RenroVan.UserControls;
using RenroVan.ViewModel;
using Texts = AboutWpfControl.Properties.Resources;

namespace RenroVan
{
    /// <summary>
    /// 名刺転送ツールの画面: コンテナー (013/014) が viewers2.txt から型名で読み込むビューワー。
    /// 設定、タグ、読み込み (Canon、ScanSnap)、追加情報、名刺交換日、言語、画像の編集の各ダイアログを開き、
    /// 集めた値で名刺を 018 の MeishiRequest で送信する。設定は LoadPlugin のフォルダーの renrovan-settings.txt
    /// (module.Config で別名にできる)、利用者の設定は renrovan-usersettings.txt、自動更新の設定は update.json
    /// </summary>
    public partial class BusinessCardTransferViewer : UserControl, IAboutSearchedDocumentsViewer, IViewerSearchOption
    {
        /// <summary>
        /// Used when module.Config is empty.
        /// </summary>
        private const string SettingsFile = "renrovan-settings.txt";
        private const string UserSettingsFile = "renrovan-usersettings.txt";

        private PluginModule m_module;
        private string m_path;
        private SimpleConfigManager m_configManager;
        private BusinessCardTransferViewerSettings m_settings;
        private IAboutBusinessCardInputter m_inputter;
        /// <summary>
        /// Set only by Owner(); sending reads it right after calling Owner().
        /// </summary>
        private LoggedInTokens m_token;
        /// <summary>
        /// Cached after the first successful login and never reset.
        /// </summary>
        private CardOwnerViewModel m_owner;
        /// <summary>
        /// Created once, with its SugarCrmSession, by AddInfoModule.
        /// </summary>
        private ApplicationsLoader m_applicationsLoader;
        private ViewModuleSettings m_applications;
        /// <summary>
        /// Cards waiting to be sent; sent cards are removed part by part.
        /// </summary>
        private List<IAboutDocument> m_documents = new List<IAboutDocument>();
        private List<TagViewModel> m_selectedTags = new List<TagViewModel>();
        private BusinessCardAdditionalDataListCustom m_additionalData = new BusinessCardAdditionalDataListCustom();
        private DateTime? m_exchangeDate;
        /// <summary>
        /// Copies of the user settings; the language dialog changes them without saving.
        /// </summary>
        private BcTransferUserSettings.BcTransferLanguageType m_languageType;
        private bool m_subColumnOption;

        public BusinessCardTransferViewer()
        {
            InitializeComponent();
        }

        private Window OwnerWindow => Window.GetWindow(this);

        private BcOutsideConfig OutsideConfig => m_settings.OutsideConfig;

        #region IAboutView
        public void LoadPlugin(PluginModule module, string path)
        {
            m_module = module;
            m_path = path;
            m_configManager = new SimpleConfigManager(path);
            // module.Config, when set, names another settings file in the same folder.
            m_settings = (BusinessCardTransferViewerSettings)m_configManager.Deserialize(typeof(BusinessCardTransferViewerSettings),
                string.IsNullOrEmpty(module.Config) ? SettingsFile : module.Config);
            // Sets the global transfer settings, falling back to defaults when the file has none.
            BusinessCardTransferSettings.Current = m_settings.TransferSettings ?? new BusinessCardTransferSettings();
            // Without the file, BcTransferUserSettings.Current keeps its current value.
            if (m_configManager.Exists(UserSettingsFile))
            {
                BcTransferUserSettings.Current = (BcTransferUserSettings)m_configManager.Deserialize(typeof(BcTransferUserSettings), UserSettingsFile);
            }
            m_languageType = BcTransferUserSettings.Current.LanguageType;
            m_subColumnOption = BcTransferUserSettings.Current.SubColumnOption;
            // The inputter type comes from the settings and is initialized with the same config
            // manager.
            m_inputter = (IAboutBusinessCardInputter)m_configManager.CreateModuleInstance(m_settings.Inputter);
            m_inputter.Initialize(m_configManager, m_settings.Inputter);
            // Sets the global log delegate.
            LogService.Current.Delegate = new MeishiRequestLogServiceDelegate();
            ShowValues();
        }

        /// <summary>
        /// Clears only the module and path; cards and cached logins remain.
        /// </summary>
        public void UnloadPlugin()
        {
            m_module = null;
            m_path = null;
        }

        public string AppTitle => m_module == null ? string.Empty : m_module.Name;

        public string Path => m_path;

        public PluginModule PluginModule => m_module;

        public void Print()
        {
        }

        public void PrintPreview()
        {
        }

        public void ClearDisplay()
        {
        }
        #endregion

        #region IAboutSearchedDocumentsViewer (一覧は持たない: 読み込んだ名刺の枚数を件数とする)
        public event EventHandler SelectedDocumentChanged;
        public event EventHandler DocumentQueried;
        public event EventHandler SelectedDocumentCollectionChanged;

        /// <summary>
        /// Replaced on every ShowValues call.
        /// </summary>
        public QueryResult Result { get; private set; } = new QueryResult { Times = string.Empty };

        public List<ColumnItem> Columns { get; } = new List<ColumnItem>();

        public int Count => m_documents.Count;

        public List<SearchedResult> Results { get; } = new List<SearchedResult>();

        public IAboutDocument SelectedDocument => null;

        public IAboutPlugin SelectedApplication => null;

        public void Update(List<ColumnItem> columns)
        {
        }

        public void Add(IAboutDocument doc, IAboutPlugin app)
        {
        }

        public void Clear()
        {
        }

        public void QueryDocuments(string queryText, string sortText, bool reverse, ApplicationFolder folder)
        {
        }

        public void QueryDocuments2(string queryText, string option, string sortText, bool reverse, object node, ApplicationFolder folder)
        {
        }

        public QueryCountTable QueryDocumentCount(QueryCounter counter, string queryText, string option, object node, ApplicationFolder folder)
        {
            return null;
        }

        public void SaveFile(string path)
        {
        }

        /// <summary>
        /// メニューから開かれたとき: 読み込んだ名刺の枚数を結果として表示する
        /// </summary>
        public void QueryDocuments3(string queryText, string option, string sortText, bool reverse, object node, IAboutPlugin app)
        {
            ShowValues();
        }

        public QueryCountTable QueryDocumentCount3(QueryCounter counter, string queryText, string option, object node, IAboutPlugin app)
        {
            return null;
        }

        public string GetItemText(int row, string name)
        {
            // Indexes m_documents directly, so a row out of range throws.
            return m_documents[row].Get(name);
        }

        public void Next()
        {
        }

        public void Prev()
        {
        }

        public void LoadDocuments(IAboutPlugin app, List<IAboutDocument> results)
        {
        }
        #endregion

        #region IViewerSearchOption (ScanSnap Manager が連携先のコンテナーに渡した画像)
        public event SearcherControlRequestEventHandler ControlRequest;

        private string m_searchOption;

        /// <summary>
        /// コンテナーが起動時のコマンドラインを渡す: 渡されたファイル (フォルダーならその中のファイル) を名前順に
        /// おもて、うらの組で名刺とし、Canon の読み込みと同じく inputter で文書にする
        /// </summary>
        public string SearchOption
        {
            get { return m_searchOption; }
            set
            {
                // Stored before the check, so an empty value is kept but loads nothing.
                m_searchOption = value;
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                Run(Texts.Main_Message_Scan_Failed, () =>
                {
                    // A folder gives its files in ordinal name order; any other value is taken as
                    // one file.
                    var files = Directory.Exists(value) ? Directory.GetFiles(value).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new[] { value };
                    // Files pair up as front and back; five files give (5 + 1) / 2 = 3 cards, the
                    // last with no back.
                    var images = Enumerable.Range(0, (files.Length + 1) / 2).Select(i => new CanonScanImage
                    {
                        Number = i + 1,
                        Front = new FileInfo(files[i * 2]),
                        Back = i * 2 + 1 < files.Length ? new FileInfo(files[i * 2 + 1]) : null,
                    });
                    // New cards are appended to those already loaded.
                    m_documents.AddRange(m_inputter.GetInput(images.ToList()).Documents);
                });
            }
        }
        #endregion

        #region 画面の値
        /// <summary>
        /// ログインしたユーザーを名刺の所有者にする (初回だけ HOT Profile にログインする)
        /// </summary>
        private CardOwnerViewModel Owner()
        {
            // m_token is stored before the check, so a failed login leaves m_owner null and is
            // retried on the next call.
            if (m_owner == null)
            {
                m_token = new LoginTokenGetter().DoLogin(OutsideConfig);
                if (string.IsNullOrEmpty(m_token.UserToken))
                {
                    throw new InvalidOperationException(Texts.Main_Message_Login_Failed);
                }
                var user = new UserDetailsLoader().Load(OutsideConfig, m_token);
                // The owner's Code is the configured user and the organization is the user's
                // department.
                m_owner = new CardOwnerViewModel { Id = m_token.UserId, Code = OutsideConfig.User, Name = user.Name, OrganizationName = user.Department };
            }
            return m_owner;
        }

        /// <summary>
        /// 追加情報の入力項目を持つアプリケーション (SugarCRM の bcuploader の先頭) と OCR サーバーを読み込む
        /// </summary>
        private ViewModule AddInfoModule()
        {
            // Logs in and reads the applications only the first time; every call loads the first
            // view module again, and First throws if there is none.
            if (m_applicationsLoader == null)
            {
                var session = new SugarCrmSession();
                session.Login(m_settings.SugarCrmUrl, m_settings.SugarCrmUser, m_settings.SugarCrmPassword);
                m_applicationsLoader = new ApplicationsLoader(session);
                m_applications = m_applicationsLoader.GetApplications(0);
            }
            return m_applicationsLoader.LoadApplication(m_applications.ViewModules.First());
        }

        private void ShowValues()
        {
            // Total and Hits are both the card count.
            Result = new QueryResult { Times = string.Empty, Total = m_documents.Count, Hits = m_documents.Count };
            textOwner.Text = Texts.Main_Label_Title_Owner + " : " + (m_owner == null ? Texts.Main_Label_Unassigned : m_owner.Name);
            textPictureCount.Text = Texts.Main_Label_PictureCount + " : " + string.Format(Texts.Main_Label_Output_CardCountFormat, m_documents.Count);
            // In this custom format "/" becomes the current culture's date separator; sending uses
            // yyyy-MM-dd instead.
            textExchangeDate.Text = m_exchangeDate == null ? Texts.Main_Label_ExchangeDate_NoDate : string.Format(Texts.Main_Label_ExchangeDate_Format, m_exchangeDate.Value.ToString("yyyy/MM/dd"));
            textLanguage.Text = Texts.Main_Label_Title_LanguageType + " : " + m_languageType;
            textTags.Text = string.Format(Texts.Main_Label_AddInfo_TagFormat, string.Join(", ", m_selectedTags.Select(t => t.FullName)));
            // Only items with non-empty Text are listed.
            textAddInfo.Text = Texts.Main_Label_Title_OtherAddInfo + " : " + string.Join(", ", m_additionalData.Data.Where(d => !string.IsNullOrEmpty(d.Text)).Select(d => d.Name + "=" + d.Text));
        }

        /// <summary>
        /// ボタンの処理を行い、失敗はログに書いてメッセージで知らせる
        /// </summary>
        private void Run(string failedMessage, Action action)
        {
            // ShowValues runs only when the action succeeds; a failure leaves the labels as they
            // were.
            try
            {
                action();
                ShowValues();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(failedMessage, ex, Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                CustomMessageBox.Show(failedMessage + "\r\n" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        #endregion

        #region ボタン
        private void ButtonSetting_Click(object sender, RoutedEventArgs e)
        {
            Run(Texts.MainContainer_Message_SettingButtonError, () =>
            {
                // update.json sits in the plugin folder; when missing, defaults are shown.
                string updateFile = System.IO.Path.Combine(m_path, "update.json");
                var updateConfig = File.Exists(updateFile) ? UpdateConfig.FromJson(File.ReadAllText(updateFile)) : new UpdateConfig();
                // True for every request method except OnlyOperatorEntry.
                bool bypassOption = BusinessCardTransferSettings.Current.BusinessCardRequestMethodKbn != BusinessCardRequestMethodType.OnlyOperatorEntry;
                var dialog = new BcSettingDialog(BcTransferUserSettings.Current, updateConfig, bypassOption, true, m_settings.AuthorityMode, OutsideConfig) { Owner = OwnerWindow };
                // Cancelling changes nothing and writes no file.
                if (dialog.ShowDialog() != true)
                {
                    return;
                }
                BcTransferUserSettings.Current = dialog.UserSettings;
                // Saves the user settings and update.json, then refreshes the local copies,
                // replacing language choices made earlier without saving.
                m_configManager.Serialize(typeof(BcTransferUserSettings), UserSettingsFile, BcTransferUserSettings.Current);
                File.WriteAllText(updateFile, dialog.UpdateConfig.ToJson());
                m_languageType = BcTransferUserSettings.Current.LanguageType;
                m_subColumnOption = BcTransferUserSettings.Current.SubColumnOption;
            });
        }

        private void ButtonTags_Click(object sender, RoutedEventArgs e)
        {
            Run(Texts.LoadTagsFailed, () =>
            {
                // Loading tags needs the owner, so the first use logs in.
                var owner = Owner();
                var viewModel = new EditTabWindowViewModel { OutsideConfig = OutsideConfig };
                viewModel.LoadTagsAction.Loader.CardOwner = owner;
                // Starts from the current selection when there is one, else from the owner's
                // default tags when set, else from the empty current list.
                viewModel.LoadTagsAction.InitialTagSelector.SelectedTags = m_selectedTags.Count > 0 || owner.DefaultTags == null
                    ? m_selectedTags.ToList() : owner.DefaultTags.Select(t => t.ConvertToViewModel()).ToList();
                if (new EditTagWindow(viewModel) { Owner = OwnerWindow }.ShowDialog() == true)
                {
                    // The selection changes only on OK.
                    m_selectedTags = viewModel.AllSelectedTags.ToList();
                }
            });
        }

        private async void ButtonScanCanon_Click(object sender, RoutedEventArgs e)
        {
            // An async void handler, so every failure is caught here instead of escaping to the
            // dispatcher.
            try
            {
                var images = await CanonScannerController.Current.Scan(OwnerWindow);
                // A null result leaves the cards unchanged.
                if (images != null)
                {
                    m_documents.AddRange(m_inputter.GetInput(images.ToList()).Documents);
                }
                // Called here because this handler does not go through Run.
                ShowValues();
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(Texts.Main_Message_Scan_Failed, ex, Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                CustomMessageBox.Show(Texts.Main_Message_Scan_Failed + "\r\n" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// ScanSnap Manager に読み込みを頼む (読み込んだ画像は ScanSnap Manager が連携先のコンテナーに渡す)
        /// </summary>
        private void ButtonScanSnap_Click(object sender, RoutedEventArgs e)
        {
            Run(Texts.Main_Message_ScanSnap_StartFaild, () =>
            {
                var registry = new ScanSnapRegistry(m_settings.ScanSnapKey);
                // The registry entry is created only when missing and the process runs as
                // administrator; scanning goes ahead either way.
                if (!registry.IsRecordedScanSnapKey() && registry.IsAdmin())
                {
                    registry.CreateScanSnapRegistry();
                }
                // The callbacks show and clear the status text; the scanned images arrive later
                // through SearchOption.
                var controller = new ScanSnapController(OwnerWindow, m_settings.ScanSnapKey, "AboutTouchContainer.exe",
                    begin => textStatus.Text = Texts.Main_Button_Scan_ScanSnap, end => textStatus.Text = string.Empty);
                controller.Initialize();
                controller.Scan();
            });
        }

        private void ButtonAddInfo_Click(object sender, RoutedEventArgs e)
        {
            Run(Texts.Main_Message_OpenAddDialog_Failed, () =>
            {
                var dialog = new BcAddInfoDialog { Owner = OwnerWindow };
                dialog.InitializeDialog(AddInfoModule());
                if (dialog.ShowDialog() == true)
                {
                    // A null result from the dialog becomes an empty list.
                    m_additionalData = dialog.GetAdditionalData() ?? new BusinessCardAdditionalDataListCustom();
                }
            });
        }

        private void ButtonCalendar_Click(object sender, RoutedEventArgs e)
        {
            Run(Texts.MainContainer_Message_ButtonsException, () =>
            {
                var dialog = new BcCalendarDialog { Owner = OwnerWindow };
                // Preselects the date chosen before.
                if (m_exchangeDate != null)
                {
                    dialog.SelectedDate = m_exchangeDate.Value;
                }
                if (dialog.ShowDialog() == true)
                {
                    // Keeps the date only, without the time.
                    m_exchangeDate = dialog.SelectedDate.Date;
                }
            });
        }

        private void ButtonLanguage_Click(object sender, RoutedEventArgs e)
        {
            Run(Texts.Main_Message_LanguageType_Failed, () =>
            {
                // The dialog starts from the current language and sub-column option.
                var dialog = new BcLanguageTypeDialog(m_languageType, m_subColumnOption, true) { Owner = OwnerWindow };
                if (dialog.ShowDialog() == true)
                {
                    m_languageType = dialog.GetLanguageType();
                    m_subColumnOption = dialog.GetSubColumnOption();
                }
            });
        }

        private void ButtonPictureEdit_Click(object sender, RoutedEventArgs e)
        {
            Run(Texts.Main_Message_PictureEdit_Failed, () =>
            {
                // With no cards only a message is shown; Run still refreshes the labels.
                if (m_documents.Count == 0)
                {
                    CustomMessageBox.Show(Texts.Main_Message_PictureEdit_Zero, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                // Uses the first configured image field.
                var dialog = new BcPictureEditDialog(m_documents, BusinessCardTransferSettings.Current.InsideSetting.FileZipperSetting.ImageFields[0]) { Owner = OwnerWindow };
                if (dialog.ShowDialog() == true)
                {
                    // Images of deleted cards are removed and the list is replaced by what
                    // remains.
                    CanonScanImageManager.Current.Delete(dialog.DeletedDocuments);
                    m_documents = dialog.RemainingDocuments;
                }
            });
        }

        /// <summary>
        /// 一時タグを登録してタグの Id を追加情報に書き、名刺を送信単位に分けて 1 単位ずつ MeishiRequest で送る。
        /// 送った名刺の画像は消す
        /// </summary>
        private async void ButtonSend_Click(object sender, RoutedEventArgs e)
        {
            // With no cards it returns silently, and it sends only on a Yes answer.
            if (m_documents.Count == 0 || CustomMessageBox.Show(Texts.Main_Message_OneClick_SendingConfirm, CommonVariables.MessageTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
            try
            {
                // The whole control is disabled while sending and enabled again in finally.
                IsEnabled = false;
                // Also sets m_token, which the connection config below reads.
                var owner = Owner();
                // data refers to m_additionalData itself, not a copy, so whatever the next two
                // calls change in it stays after the send.
                var data = m_additionalData;
                new TagSelector().Select(data, m_selectedTags);
                new TemporaryTagSender { BcOutsideConfig = OutsideConfig }.SendAndModifyIds(owner.Id, TemporaryTags.Instance, data);
                // Makes sure the OCR server details in m_applications are loaded before the config
                // is built.
                if (m_applications == null)
                {
                    AddInfoModule();
                }
                var userSettings = BcTransferUserSettings.Current;
                // BypassOption is "1" only for the Ocr commit type, the flags go as "true" or
                // "false", and the exchange date goes as yyyy-MM-dd or an empty string when none
                // is set.
                var value = new BcTransferValueBox
                {
                    BypassOption = userSettings.CommitType == BcTransferCommitType.Ocr ? "1" : "0",
                    LanguageType = m_languageType.ToString(),
                    UseHandwritingOption = userSettings.UseHandwritingOption ? "true" : "false",
                    SubColumnOption = m_subColumnOption ? "true" : "false",
                    CardExchangeDate = m_exchangeDate?.ToString("yyyy-MM-dd") ?? string.Empty,
                    OwnerId = owner.Id.ToString(),
                    GroupName = owner.OrganizationName,
                    OwnerName = owner.Name,
                    AdditionalData = data.CreateBusinessCardAdditionalDataList(),
                };
                // The global config is replaced on every send and must be set before RunAsync; the
                // scan server URL loses its trailing "/" before the path is added, so "srv/"
                // becomes "srv/service/v2/rest.php".
                MeishiRequest.Current.Config = new MeishiRequestConfig
                {
                    ApplicationType = ApplicationType.MeishiTransferTool,
                    ServiceName = "HOT Profile",
                    HotProfileConnectionConfig = new HotProfileConnectionConfig
                    {
                        ApiUrl = new Uri(m_settings.MCenterUrl), CompanyCode = OutsideConfig.CompanyCode, UserCode = OutsideConfig.User,
                        UserId = m_token.UserId.ToString(), UserToken = m_token.UserToken,
                    },
                    ScanServerConnectionConfig = new ScanServerConnectionConfig
                    {
                        ApiUrl = new Uri(m_applications.OcrServer.Url.TrimEnd('/') + "/service/v2/rest.php"),
                        UserCode = m_applications.OcrServer.UserName, Password = m_applications.OcrServer.Password,
                    },
                };
                var parts = new MeishiRequestSplitter(BusinessCardTransferSettings.Current.InsideSetting.FileZipperSetting).Split(m_documents, value, false);
                foreach (var part in parts)
                {
                    // Parts go one at a time; each sent part's images and cards are dropped at
                    // once, so if a later part fails, only the unsent cards remain.
                    await MeishiRequest.Current.RunAsync(part.MeishiRequestData);
                    CanonScanImageManager.Current.Delete(part.Documents);
                    m_documents.RemoveAll(part.Documents.Contains);
                }
                CustomMessageBox.Show(Texts.Main_Message_Send_Succeeded, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                LogWriter.WriteException(Texts.Main_Message_Send_Failed1, ex, Helpers.GetMethodFullName(MethodBase.GetCurrentMethod()));
                CustomMessageBox.Show(Texts.Main_Message_Send_Failed1 + "\r\n" + ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                // Runs after success or failure, so the control is enabled again and the remaining
                // count is shown.
                IsEnabled = true;
                ShowValues();
            }
        }
        #endregion
    }
}
