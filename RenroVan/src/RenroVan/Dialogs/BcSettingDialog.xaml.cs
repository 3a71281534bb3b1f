/*
 * Shows the business card transfer settings as radio buttons and a text box. The controls are
 * filled from the settings object given to the constructor when the window loads, and written back
 * into that same object whenever UserSettings is read. The window's DataContext is a deep clone of
 * those settings, and the location tab is driven by a SelectLocationViewModel that can call Warn
 * on this dialog. On OK, the stored values are compared with the radios to show an informational
 * message, then a changed location may be confirmed through ConfirmAction before DialogResult is
 * set. Choosing the Canon mode connects the scanner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenroVan.Model;
using RenroVan.Model.CanonScanner;
using RenroVan.UserControls;
using RenroVan.ViewModel;
using AboutUtil;
using AboutUtil.UpdateTool;
using AboutWpf;
using AboutWpfControl;
using AboutWpfControl.Dialogs.WPFCustomMessageBox;
using Properties = AboutWpfControl.Properties.Resources;

namespace RenroVan.Dialogs
{
    /// <summary>
    /// BcSettingDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class BcSettingDialog : Window, IWarningObserver
    {
        /// <summary>
        /// Settings being edited: Loaded fills the controls from it, IsChangedDefaultOpenStatus
        /// compares the controls against it, and SetCurrentSettings overwrites it, so a comparison
        /// made after UserSettings has been read finds no change.
        /// </summary>
        private BcTransferUserSettings m_userSettings;

        /// <summary>
        /// Each read first copies the current control state into m_userSettings, so reading it has
        /// side effects, including after Cancel.
        /// </summary>
        public BcTransferUserSettings UserSettings
        {
            get
            {
                SetCurrentSettings();
                return m_userSettings;
            }
        }

        /// <summary>
        /// Returns the object the constructor placed on radioDisabeldAutoUpdate, or null if that
        /// DataContext is not an UpdateConfig.
        /// </summary>
        public UpdateConfig UpdateConfig => radioDisabeldAutoUpdate.DataContext as UpdateConfig;

        /// <summary>
        /// The deep clone set as the window's DataContext; SetCurrentSettings takes ReadingMode and
        /// ScannerReadingSurface from here rather than from radio buttons.
        /// </summary>
        private BcTransferUserSettings DataContextBcTransferUserSettings => DataContext as BcTransferUserSettings;

        /// <summary>
        /// When false, the Ocr radio is disabled on load and a stored Ocr commit type is shown as
        /// Operator instead.
        /// </summary>
        private bool m_bypassOption;

        /// <summary>
        /// Asked only when OK is clicked with a different location selected. It is cleared after
        /// that call even if it throws, so later OK clicks skip the question. Returning false
        /// closes the dialog with DialogResult false.
        /// </summary>
        public Func<bool> ConfirmAction { get; set; }
        /// <summary>
        /// Location ID at construction, compared with the selected location in CheckLocation.
        /// </summary>
        private int? beforeLocation;

        /// <summary>
        /// Maps each radio group to its setting, falling back to the last option when none of the
        /// earlier radios is checked; for example, with neither the Group nor the Mine radio
        /// checked, DefaultOpenStatus becomes 1.
        /// </summary>
        private void SetCurrentSettings()
        {
            // 登録方法

            // ベロ出し
            if (radioMeishiOcr.IsChecked == true)
            {
                m_userSettings.CommitTypeAlias = BcTransferCommitType.Ocr;
            }
            else
            {
                m_userSettings.CommitTypeAlias = BcTransferCommitType.Operator;
            }
            // Reading mode has no radio handled here and comes from the cloned DataContext.
            m_userSettings.ReadingMode = DataContextBcTransferUserSettings.ReadingMode;

            // 初期ステータス
            if (radioOpenStatus_Group.IsChecked == true)
            {
                m_userSettings.DefaultOpenStatus = 2; // 2:グループ公開
            }
            else if (radioOpenStatus_Mine.IsChecked == true)
            {
                m_userSettings.DefaultOpenStatus = 3; // 3:自分のみ
            }
            else
            {
                m_userSettings.DefaultOpenStatus = 1; // 1:全体公開
            }

            // スキャンスナップ動作設定
            if (m_userSettings.ScanSnapOptions == null)
            {
                m_userSettings.ScanSnapOptions = new ScanSnapOptions();
            }
            m_userSettings.ScanSnapOptions.Click = radioOnclickOn.IsChecked == true;

            //言語種別
            if (radioLanguageType_English.IsChecked == true)
            {
                m_userSettings.LanguageType = BcTransferUserSettings.BcTransferLanguageType.English;
            }
            else if (radioLanguageType_Chinese.IsChecked == true)
            {
                m_userSettings.LanguageType = BcTransferUserSettings.BcTransferLanguageType.Chinese;
            }
            else if (radioLanguageType_Auto.IsChecked == true)
            {
                m_userSettings.LanguageType = BcTransferUserSettings.BcTransferLanguageType.Auto;
            }
            else
            {
                m_userSettings.LanguageType = BcTransferUserSettings.BcTransferLanguageType.Japanese;
            }
            // 副連番読み取り
            m_userSettings.SubColumnOption = radioSubColumnOption_On.IsChecked == true;

            //イメージから手書きを読み取る
            m_userSettings.UseHandwritingOption = radioUseHandwritingOption_On.IsChecked == true;

            //登録場所
            if (((SelectLocationViewModel)selectLocationControl.DataContext).State is LoadLocationsSucceededState state)
            {
                // Only reached once the location view model has loaded successfully; otherwise the
                // previous location ID and name stay unchanged.
                var selected = state.SelectedLocation;
                m_userSettings.SelectedLocationID = selected.Id;
                m_userSettings.SelectedLocationName = selected.Name;
            }

            // 名刺交換日確認ダイアログのアラート
            if (int.TryParse(textBoxBusinessCardExchangeDateConfirmationAlert.Text, out int alertValue))
            {
                // Any text int.TryParse accepts is stored as is, so "-5" gives -5; empty or
                // non-numeric text such as "abc" resets the threshold to its default.
                m_userSettings.BusinessCardExchangeDateConfirmationAlertThreshold = alertValue;
            }
            else
            {
                m_userSettings.SetDefaultBusinessCardExchangeDateConfirmationAlertThreshold();
            }
            // 読み取り面
            m_userSettings.ScannerReadingSurface = DataContextBcTransferUserSettings.ScannerReadingSurface;
        }

        /// <summary>
        /// Returns true when any of the open status, sub column, handwriting or language radios no
        /// longer matches m_userSettings; commit type, click option, threshold and location are not
        /// compared. For example, a stored DefaultOpenStatus of 2 with Mine checked fails the Group
        /// check and returns true, while a stored status other than 1, 2 or 3 never triggers the
        /// first three checks.
        /// </summary>
        private bool IsChangedDefaultOpenStatus()
        {
            // 名刺引取画面・デフォルト初期値
            if (m_userSettings.DefaultOpenStatus == 1
                && radioOpenStatus_All.IsChecked != true)
            {
                return true;
            }
            if (m_userSettings.DefaultOpenStatus == 2
                && radioOpenStatus_Group.IsChecked != true)
            {
                return true;
            }
            if (m_userSettings.DefaultOpenStatus == 3
                && radioOpenStatus_Mine.IsChecked != true)
            {
                return true;
            }

            if (m_userSettings.SubColumnOption
                && radioSubColumnOption_On.IsChecked != true)
            {
                return true;
            }
            if (m_userSettings.SubColumnOption == false
                && radioSubColumnOption_Off.IsChecked != true)
            {
                return true;
            }

            if (m_userSettings.UseHandwritingOption
                && radioUseHandwritingOption_On.IsChecked != true)
            {
                return true;
            }
            if (m_userSettings.UseHandwritingOption == false
                && radioUseHandwritingOption_Off.IsChecked != true)
            {
                return true;
            }

            if (m_userSettings.LanguageType == BcTransferUserSettings.BcTransferLanguageType.English
                && radioLanguageType_English.IsChecked != true)
            {
                return true;
            }
            if (m_userSettings.LanguageType == BcTransferUserSettings.BcTransferLanguageType.Chinese
                && radioLanguageType_Chinese.IsChecked != true)
            {
                return true;
            }
            if (m_userSettings.LanguageType == BcTransferUserSettings.BcTransferLanguageType.Auto
                && radioLanguageType_Auto.IsChecked != true)
            {
                return true;
            }
            if (m_userSettings.LanguageType == BcTransferUserSettings.BcTransferLanguageType.Japanese
                && radioLanguageType_Japanese.IsChecked != true)
            {
                return true;
            }
            return false;
        }

        private HotProfileAuthorityMode _authorityMode;

        /// <summary>
        /// _authorityMode is assigned before Init, which reads it, and Init follows
        /// InitializeComponent because it uses named controls.
        /// </summary>
        public BcSettingDialog(BcTransferUserSettings userSettings, UpdateConfig updateConfig, bool bypassOption, bool subColumnOption, HotProfileAuthorityMode authorityMode, BcOutsideConfig outsideConfig)
        {
            _authorityMode = authorityMode;
            InitializeComponent();
            Init();
            beforeLocation = userSettings.SelectedLocationID;
            m_userSettings = userSettings;
            // Values read from DataContext belong to this clone, so changes there reach the
            // caller's settings only through SetCurrentSettings.
            DataContext = userSettings.DeepClone();
            // The dialog passes itself as the IWarningObserver, so the view model can report a
            // deleted location through Warn.
            selectLocationControl.DataContext = new SelectLocationViewModelBuilder().Build(userSettings, outsideConfig, this);
            radioDisabeldAutoUpdate.DataContext = updateConfig;
            m_bypassOption = bypassOption;
            // Hiding the panel does not stop Loaded from setting its radios or SetCurrentSettings
            // from reading them.
            stackPanelSubColumnOption.Visibility = subColumnOption ? Visibility.Visible : Visibility.Collapsed;
            WpfConstants.SetDefault(this);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Init()
        {
            // 部門権限モードでは公開範囲のグループを非表示にする
            if (_authorityMode == HotProfileAuthorityMode.DivisionPermission)
            {
                // With Group hidden, Loaded shows any stored status other than 1 as Mine.
                this.radioOpenStatus_Group.Visibility = Visibility.Collapsed; // グループ公開
            }
        }

        private void InputTitle_OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only a single click starts a drag, so the second click of a double click does not
            // call DragMove.
            if (e.ClickCount <= 1)
            {
                this.DragMove();
            }
        }

        private void ButtonOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Must run before UserSettings is read, since it compares against values
            // SetCurrentSettings would overwrite; the message only informs and does not stop the
            // OK.
            if (IsChangedDefaultOpenStatus())
            {
                // デフォルト初期値が変更されたのに、名刺引取画面の「保存」ボタン押下時のアラート
                CustomMessageBox.Show(
                    Properties.SettingDialog_Message_SaveButton_WithChangeInitVal,
                    CommonVariables.MessageTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }

            // On a declined confirmation CheckLocation has already set DialogResult to false.
            if (!CheckLocation())
            {
                return;
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// Returns true without asking when no ConfirmAction is set, the locations have not loaded
        /// successfully, or the selected ID equals beforeLocation. For example, opened with
        /// location 5 and now on 7, ConfirmAction is called and a false result closes the dialog as
        /// cancelled.
        /// </summary>
        private bool CheckLocation()
        {
            if (ConfirmAction is null)
            {
                return true;
            }

            if (!(((SelectLocationViewModel)selectLocationControl.DataContext).State is LoadLocationsSucceededState state))
            {
                return true;
            }

            var selectedLocationId = state.SelectedLocation.Id;
            if (selectedLocationId != beforeLocation)
            {
                try
                {
                    var result = ConfirmAction();
                    if (!result)
                    {
                        this.DialogResult = false;
                        return false;
                    }
                }
                finally
                {
                    ConfirmAction = null;
                }
            }

            return true;
        }

        private void ButtonCancel_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Fills the controls from m_userSettings, creating an Operator and ScanSnap default with
        /// click off when none was given.
        /// </summary>
        private void BcSettingDialog_OnLoaded(object sender, RoutedEventArgs e)
        {

            // ベロ出し読み取り選択可否
            radioMeishiOcr.IsEnabled = m_bypassOption;

            if (m_userSettings == null)
            {
                m_userSettings = new BcTransferUserSettings()
                {
                    ReadingMode = BcTransferReadingMode.ScanSnap,
                    CommitType = BcTransferCommitType.Operator,
                    ScanSnapOptions = new ScanSnapOptions()
                    {
                        Click = false,
                    },
                };
            }

            // 登録方法

            switch (m_userSettings.CommitTypeAlias)
            {
                case BcTransferCommitType.Operator:
                    radioMeishiOperator.IsChecked = true;
                    break;
                case BcTransferCommitType.Ocr:
                    if (m_bypassOption)
                    {
                        // ベロ出しを認めてなければ入力モード
                        radioMeishiOcr.IsChecked = true;
                    }
                    else
                    {
                        radioMeishiOperator.IsChecked = true;
                    }
                    break;
                default:
                    // Any other commit type also shows as Operator.
                    radioMeishiOperator.IsChecked = true;
                    break;
            }
            
            if(BusinessCardTransferSettings.Current.BusinessCardRequestMethodKbn == BusinessCardRequestMethodType.OnlyOperatorEntry)
            {
                // The whole request method panel is locked when the global transfer setting allows
                // only operator entry.
                stackPanelMeishiRequestMethod.IsEnabled = false;
            }
            else
            {
                stackPanelMeishiRequestMethod.IsEnabled = true;
            }

            // スキャンスナップ動作オプション
            if (m_userSettings.ScanSnapOptions == null)
            {
                radioOnclickOff.IsChecked = true;
            }
            else
            {
                radioOnclickOn.IsChecked = m_userSettings.ScanSnapOptions.Click;
                radioOnclickOff.IsChecked = !m_userSettings.ScanSnapOptions.Click;
            }

            // 名刺引取画面・デフォルト初期値
            if (_authorityMode == HotProfileAuthorityMode.PrivatePublicPermission)
            {
                // Stored 2 and 3 select Group and Mine; any other value selects All.
                if (m_userSettings.DefaultOpenStatus == 2)
                {
                    radioOpenStatus_Group.IsChecked = true;
                }
                else if (m_userSettings.DefaultOpenStatus == 3)
                {
                    radioOpenStatus_Mine.IsChecked = true;
                }
                else
                {
                    radioOpenStatus_All.IsChecked = true;
                }
            }
            else if (_authorityMode == HotProfileAuthorityMode.DivisionPermission)
            {
                // Division mode has no Group radio, so a stored 2 is shown as Mine; if the mode is
                // neither of these two, no open status radio is set here.
                if (m_userSettings.DefaultOpenStatus == 1)
                {
                    radioOpenStatus_All.IsChecked = true;
                }
                else
                {
                    radioOpenStatus_Mine.IsChecked = true;
                }
            }

            if (m_userSettings.LanguageType == BcTransferUserSettings.BcTransferLanguageType.English)
            {
                radioLanguageType_English.IsChecked = true;
            }
            else if (m_userSettings.LanguageType == BcTransferUserSettings.BcTransferLanguageType.Chinese)
            {
                radioLanguageType_Chinese.IsChecked = true;
            }
            else if (m_userSettings.LanguageType == BcTransferUserSettings.BcTransferLanguageType.Auto)
            {
                radioLanguageType_Auto.IsChecked = true;
            }
            else
            {
                radioLanguageType_Japanese.IsChecked = true;
            }

            // 副連番読み取り
            if (m_userSettings.SubColumnOption)
            {
                radioSubColumnOption_On.IsChecked = true;
            }
            else
            {
                radioSubColumnOption_Off.IsChecked = true;
            }

            //イメージから手書きを読み取る
            if (m_userSettings.UseHandwritingOption)
            {
                radioUseHandwritingOption_On.IsChecked = true;
            }
            else
            {
                radioUseHandwritingOption_Off.IsChecked = true;
            }

            // 名刺交換日確認ダイアログのアラート            
            textBoxBusinessCardExchangeDateConfirmationAlert.Text = m_userSettings.BusinessCardExchangeDateConfirmationAlertThreshold.ToString();
        }

        /// <summary>
        /// 読み取り方法：コンピューター側で読み取るが選択された場合
        /// </summary>
        private void RadioMeishiOperatorChecked(object sender, RoutedEventArgs e)
        {
            // Reads the radio's state rather than the event, so the panels follow the Operator
            // radio whichever event calls this handler.
            bool interactable = radioMeishiOperator.IsChecked == true;

            // 手書き読み取り
            stackPanelUseHandwritingOption.IsEnabled = interactable;
            // 言語選択
            stackPanelLanguageType.IsEnabled = interactable;
            // 副連番読み取り
            stackPanelSubColumnOption.IsEnabled = interactable;
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can also bubble up from selectors inside the tabs; the handler acts
            // only when the location tab is the selected item, and asks its view model to load
            // locations each time.
            var selectItem = (TabItem)tabControl.SelectedItem;
            if (selectlocationTab.Equals(selectItem))
            {
                var vm = (SelectLocationViewModel)selectLocationControl.DataContext;
                vm.LoadedCommand.Execute(null);
            }
        }

        public void Warn(string initLocationName)
        {
            // The call is handed to the dialog's Dispatcher, and the deleted location's name is
            // inserted into the localized warning text.
            this.Dispatcher.DispatchInvoke(() =>
            {
                CustomMessageBox.Show(
                    Window.GetWindow(this),
                    string.Format(Properties.SettingDialog_Label_InstillationLocation_LocationDeleted, initLocationName),
                    CommonVariables.MessageTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            });
        }

        private void RadioModeCanon_Click(object sender, RoutedEventArgs e)
        {

            // The window is disabled with a wait cursor during Connect and restored in finally,
            // which resets the override cursor to null rather than to a saved one.
            try
            {
                Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                this.IsEnabled = false;
                CanonScannerController.Current.Connect(this);
            }
            catch (Exceptions.CanonScannerException ex)
            {
                // Only CanonScannerException is logged and shown; any other exception still
                // restores the window before propagating.
                LogWriter.WriteException(string.Empty, ex, Helpers.GetMethodFullName(System.Reflection.MethodBase.GetCurrentMethod()));
                CustomMessageBox.Show(ex.Message, CommonVariables.MessageTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                this.IsEnabled = true;
                Mouse.OverrideCursor = null;
            }
        }
    }
}
