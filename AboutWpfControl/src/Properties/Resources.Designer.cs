namespace AboutWpfControl.Properties {
    
    
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を再実行するか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AboutWpfControl.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   この厳密に型指定されたリソース クラスを使用して、
        ///   現在のスレッドの CurrentUICulture プロパティをすべてのリソース検索に対してオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddChildTagWindowTitle {
            get {
                return ResourceManager.GetString("AddChildTagWindowTitle", resourceCulture);
            }
        }
        
        public static string AddInfoDialog_Label_Tag {
            get {
                return ResourceManager.GetString("AddInfoDialog_Label_Tag", resourceCulture);
            }
        }
        
        public static string AddParentTagWindowTitle {
            get {
                return ResourceManager.GetString("AddParentTagWindowTitle", resourceCulture);
            }
        }
        
        public static string AutoUpdate {
            get {
                return ResourceManager.GetString("AutoUpdate", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Annotation {
            get {
                return ResourceManager.GetString("AutoUpdate_Annotation", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Disabled {
            get {
                return ResourceManager.GetString("AutoUpdate_Disabled", resourceCulture);
            }
        }
        
        public static string AutoUpdate_Enabled {
            get {
                return ResourceManager.GetString("AutoUpdate_Enabled", resourceCulture);
            }
        }
        
        public static string BusinessCardExchangeDateConfirmationAlert_Button_Cancel {
            get {
                return ResourceManager.GetString("BusinessCardExchangeDateConfirmationAlert_Button_Cancel", resourceCulture);
            }
        }
        
        public static string BusinessCardExchangeDateConfirmationAlert_Button_No {
            get {
                return ResourceManager.GetString("BusinessCardExchangeDateConfirmationAlert_Button_No", resourceCulture);
            }
        }
        
        public static string BusinessCardExchangeDateConfirmationAlert_Button_Yes {
            get {
                return ResourceManager.GetString("BusinessCardExchangeDateConfirmationAlert_Button_Yes", resourceCulture);
            }
        }
        
        public static string BusinessCardExchangeDateConfirmationAlert_CountDown {
            get {
                return ResourceManager.GetString("BusinessCardExchangeDateConfirmationAlert_CountDown", resourceCulture);
            }
        }
        
        public static string BusinessCardExchangeDateConfirmationAlert_Message {
            get {
                return ResourceManager.GetString("BusinessCardExchangeDateConfirmationAlert_Message", resourceCulture);
            }
        }
        
        public static string CanonScannerException__4002 {
            get {
                return ResourceManager.GetString("CanonScannerException_-4002", resourceCulture);
            }
        }
        
        public static string CanonScannerException__4433 {
            get {
                return ResourceManager.GetString("CanonScannerException_-4433", resourceCulture);
            }
        }
        
        public static string CanonScannerException__4538 {
            get {
                return ResourceManager.GetString("CanonScannerException_-4538", resourceCulture);
            }
        }
        
        public static string CanonScannerException__4539 {
            get {
                return ResourceManager.GetString("CanonScannerException_-4539", resourceCulture);
            }
        }
        
        public static string CanonScannerException__4585 {
            get {
                return ResourceManager.GetString("CanonScannerException_-4585", resourceCulture);
            }
        }
        
        public static string CanonScannerException_Else {
            get {
                return ResourceManager.GetString("CanonScannerException_Else", resourceCulture);
            }
        }
        
        public static string CanonScannerException_ErrorCode {
            get {
                return ResourceManager.GetString("CanonScannerException_ErrorCode", resourceCulture);
            }
        }
        
        public static string CanonScannerSelecterDialog_NotFound {
            get {
                return ResourceManager.GetString("CanonScannerSelecterDialog_NotFound", resourceCulture);
            }
        }
        
        public static string CanonScannerSelecterDialog_Select {
            get {
                return ResourceManager.GetString("CanonScannerSelecterDialog_Select", resourceCulture);
            }
        }
        
        public static string CanonScannerSelecterDialog_SubTitle {
            get {
                return ResourceManager.GetString("CanonScannerSelecterDialog_SubTitle", resourceCulture);
            }
        }
        
        public static string CanonScannerSelecterDialog_Title {
            get {
                return ResourceManager.GetString("CanonScannerSelecterDialog_Title", resourceCulture);
            }
        }
        
        public static string CreateNewTagFailed {
            get {
                return ResourceManager.GetString("CreateNewTagFailed", resourceCulture);
            }
        }
        
        public static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        public static string EditTagWindow_AddChildTagButtonContent {
            get {
                return ResourceManager.GetString("EditTagWindow_AddChildTagButtonContent", resourceCulture);
            }
        }
        
        public static string EditTagWindow_ClearAllSelection {
            get {
                return ResourceManager.GetString("EditTagWindow_ClearAllSelection", resourceCulture);
            }
        }
        
        public static string EditTagWindow_ClearAllSelection_My {
            get {
                return ResourceManager.GetString("EditTagWindow_ClearAllSelection_My", resourceCulture);
            }
        }
        
        public static string EditTagWindow_ClearAllSelection_Shared {
            get {
                return ResourceManager.GetString("EditTagWindow_ClearAllSelection_Shared", resourceCulture);
            }
        }
        
        public static string EditTagWindow_CreateNewTagButtonCotnent {
            get {
                return ResourceManager.GetString("EditTagWindow_CreateNewTagButtonCotnent", resourceCulture);
            }
        }
        
        public static string EditTagWindow_Filter_Tags {
            get {
                return ResourceManager.GetString("EditTagWindow_Filter_Tags", resourceCulture);
            }
        }
        
        public static string EditTagWindow_MyTags {
            get {
                return ResourceManager.GetString("EditTagWindow_MyTags", resourceCulture);
            }
        }
        
        public static string EditTagWindow_SelectedTags {
            get {
                return ResourceManager.GetString("EditTagWindow_SelectedTags", resourceCulture);
            }
        }
        
        public static string EditTagWindow_SharedTags {
            get {
                return ResourceManager.GetString("EditTagWindow_SharedTags", resourceCulture);
            }
        }
        
        public static string EditTagWindowTitle {
            get {
                return ResourceManager.GetString("EditTagWindowTitle", resourceCulture);
            }
        }
        
        public static string Ellipsis {
            get {
                return ResourceManager.GetString("Ellipsis", resourceCulture);
            }
        }
        
        public static string HotProfile {
            get {
                return ResourceManager.GetString("HotProfile", resourceCulture);
            }
        }
        
        public static string LoadTagsFailed {
            get {
                return ResourceManager.GetString("LoadTagsFailed", resourceCulture);
            }
        }
        
        public static string Login_Button_Cancel {
            get {
                return ResourceManager.GetString("Login_Button_Cancel", resourceCulture);
            }
        }
        
        public static string Login_Button_Login {
            get {
                return ResourceManager.GetString("Login_Button_Login", resourceCulture);
            }
        }
        
        public static string Login_CheckBox_SaveConnection {
            get {
                return ResourceManager.GetString("Login_CheckBox_SaveConnection", resourceCulture);
            }
        }
        
        public static string Login_Label_CompanyID {
            get {
                return ResourceManager.GetString("Login_Label_CompanyID", resourceCulture);
            }
        }
        
        public static string Login_Label_Description {
            get {
                return ResourceManager.GetString("Login_Label_Description", resourceCulture);
            }
        }
        
        public static string Login_Label_DialogTitle {
            get {
                return ResourceManager.GetString("Login_Label_DialogTitle", resourceCulture);
            }
        }
        
        public static string Login_Label_Password {
            get {
                return ResourceManager.GetString("Login_Label_Password", resourceCulture);
            }
        }
        
        public static string Login_Label_Server {
            get {
                return ResourceManager.GetString("Login_Label_Server", resourceCulture);
            }
        }
        
        public static string Login_Label_UserID {
            get {
                return ResourceManager.GetString("Login_Label_UserID", resourceCulture);
            }
        }
        
        public static string Login_Message_LoginFailed_ApplictionConfigNotFound {
            get {
                return ResourceManager.GetString("Login_Message_LoginFailed_ApplictionConfigNotFound", resourceCulture);
            }
        }
        
        public static string Login_Message_LoginFailed_Exception {
            get {
                return ResourceManager.GetString("Login_Message_LoginFailed_Exception", resourceCulture);
            }
        }
        
        public static string Login_Message_LoginFailed_IncorrectInput {
            get {
                return ResourceManager.GetString("Login_Message_LoginFailed_IncorrectInput", resourceCulture);
            }
        }
        
        public static string Login_Message_LoginFailed_NoResponse {
            get {
                return ResourceManager.GetString("Login_Message_LoginFailed_NoResponse", resourceCulture);
            }
        }
        
        public static string Main_Button_AddInfo {
            get {
                return ResourceManager.GetString("Main_Button_AddInfo", resourceCulture);
            }
        }
        
        public static string Main_Button_Calender {
            get {
                return ResourceManager.GetString("Main_Button_Calender", resourceCulture);
            }
        }
        
        public static string Main_Button_ChangeLanguageType {
            get {
                return ResourceManager.GetString("Main_Button_ChangeLanguageType", resourceCulture);
            }
        }
        
        public static string Main_Button_ChangeSubColumnOption {
            get {
                return ResourceManager.GetString("Main_Button_ChangeSubColumnOption", resourceCulture);
            }
        }
        
        public static string Main_Button_Extraction_Clear {
            get {
                return ResourceManager.GetString("Main_Button_Extraction_Clear", resourceCulture);
            }
        }
        
        public static string Main_Button_NoExchange {
            get {
                return ResourceManager.GetString("Main_Button_NoExchange", resourceCulture);
            }
        }
        
        public static string Main_Button_OneClick_Ocr {
            get {
                return ResourceManager.GetString("Main_Button_OneClick_Ocr", resourceCulture);
            }
        }
        
        public static string Main_Button_OneClick_Operator {
            get {
                return ResourceManager.GetString("Main_Button_OneClick_Operator", resourceCulture);
            }
        }
        
        public static string Main_Button_OpenStatusOption {
            get {
                return ResourceManager.GetString("Main_Button_OpenStatusOption", resourceCulture);
            }
        }
        
        public static string Main_Button_PictureDestroy {
            get {
                return ResourceManager.GetString("Main_Button_PictureDestroy", resourceCulture);
            }
        }
        
        public static string Main_Button_PictureEdit {
            get {
                return ResourceManager.GetString("Main_Button_PictureEdit", resourceCulture);
            }
        }
        
        public static string Main_Button_Resend {
            get {
                return ResourceManager.GetString("Main_Button_Resend", resourceCulture);
            }
        }
        
        public static string Main_Button_Scan_File {
            get {
                return ResourceManager.GetString("Main_Button_Scan_File", resourceCulture);
            }
        }
        
        public static string Main_Button_Scan_MFP {
            get {
                return ResourceManager.GetString("Main_Button_Scan_MFP", resourceCulture);
            }
        }
        
        public static string Main_Button_Scan_ScanSnap {
            get {
                return ResourceManager.GetString("Main_Button_Scan_ScanSnap", resourceCulture);
            }
        }
        
        public static string Main_Button_ScanAndSend {
            get {
                return ResourceManager.GetString("Main_Button_ScanAndSend", resourceCulture);
            }
        }
        
        public static string Main_Button_Send_Ocr {
            get {
                return ResourceManager.GetString("Main_Button_Send_Ocr", resourceCulture);
            }
        }
        
        public static string Main_Button_Send_Operator {
            get {
                return ResourceManager.GetString("Main_Button_Send_Operator", resourceCulture);
            }
        }
        
        public static string Main_Button_SetTag {
            get {
                return ResourceManager.GetString("Main_Button_SetTag", resourceCulture);
            }
        }
        
        public static string Main_Button_Today {
            get {
                return ResourceManager.GetString("Main_Button_Today", resourceCulture);
            }
        }
        
        public static string Main_CheckBox_UseHandwritingOption {
            get {
                return ResourceManager.GetString("Main_CheckBox_UseHandwritingOption", resourceCulture);
            }
        }
        
        public static string Main_Label_AddInfo_OpenStatusGroup {
            get {
                return ResourceManager.GetString("Main_Label_AddInfo_OpenStatusGroup", resourceCulture);
            }
        }
        
        public static string Main_Label_AddInfo_TagFormat {
            get {
                return ResourceManager.GetString("Main_Label_AddInfo_TagFormat", resourceCulture);
            }
        }
        
        public static string Main_Label_AddInfoDialog_TagInput {
            get {
                return ResourceManager.GetString("Main_Label_AddInfoDialog_TagInput", resourceCulture);
            }
        }
        
        public static string Main_Label_ExchangeDate_Format {
            get {
                return ResourceManager.GetString("Main_Label_ExchangeDate_Format", resourceCulture);
            }
        }
        
        public static string Main_Label_ExchangeDate_NoDate {
            get {
                return ResourceManager.GetString("Main_Label_ExchangeDate_NoDate", resourceCulture);
            }
        }
        
        public static string Main_Label_Header_Info {
            get {
                return ResourceManager.GetString("Main_Label_Header_Info", resourceCulture);
            }
        }
        
        public static string Main_Label_Header_Output {
            get {
                return ResourceManager.GetString("Main_Label_Header_Output", resourceCulture);
            }
        }
        
        public static string Main_Label_Header_Owner {
            get {
                return ResourceManager.GetString("Main_Label_Header_Owner", resourceCulture);
            }
        }
        
        public static string Main_Label_OpenFile_DialogTitle {
            get {
                return ResourceManager.GetString("Main_Label_OpenFile_DialogTitle", resourceCulture);
            }
        }
        
        public static string Main_Label_OpenFile_Filter {
            get {
                return ResourceManager.GetString("Main_Label_OpenFile_Filter", resourceCulture);
            }
        }
        
        public static string Main_Label_Output_CardCountFormat {
            get {
                return ResourceManager.GetString("Main_Label_Output_CardCountFormat", resourceCulture);
            }
        }
        
        public static string Main_Label_Output_CardCountZero {
            get {
                return ResourceManager.GetString("Main_Label_Output_CardCountZero", resourceCulture);
            }
        }
        
        public static string Main_Label_PictureCount {
            get {
                return ResourceManager.GetString("Main_Label_PictureCount", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_ExchangeDate {
            get {
                return ResourceManager.GetString("Main_Label_Title_ExchangeDate", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_GroupOfOwner {
            get {
                return ResourceManager.GetString("Main_Label_Title_GroupOfOwner", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_LanguageType {
            get {
                return ResourceManager.GetString("Main_Label_Title_LanguageType", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_LanguageTypeOption {
            get {
                return ResourceManager.GetString("Main_Label_Title_LanguageTypeOption", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_OpenStatusOption {
            get {
                return ResourceManager.GetString("Main_Label_Title_OpenStatusOption", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_OtherAddInfo {
            get {
                return ResourceManager.GetString("Main_Label_Title_OtherAddInfo", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_Output {
            get {
                return ResourceManager.GetString("Main_Label_Title_Output", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_Owner {
            get {
                return ResourceManager.GetString("Main_Label_Title_Owner", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_SubColumnOption {
            get {
                return ResourceManager.GetString("Main_Label_Title_SubColumnOption", resourceCulture);
            }
        }
        
        public static string Main_Label_Title_TagsAndAdditionalInfo {
            get {
                return ResourceManager.GetString("Main_Label_Title_TagsAndAdditionalInfo", resourceCulture);
            }
        }
        
        public static string Main_Label_Unassigned {
            get {
                return ResourceManager.GetString("Main_Label_Unassigned", resourceCulture);
            }
        }
        
        public static string Main_Message_ClearFile_Confirm {
            get {
                return ResourceManager.GetString("Main_Message_ClearFile_Confirm", resourceCulture);
            }
        }
        
        public static string Main_Message_Eception_OpenStatusNotFound {
            get {
                return ResourceManager.GetString("Main_Message_Eception_OpenStatusNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_Exception_OwnerSelected {
            get {
                return ResourceManager.GetString("Main_Message_Exception_OwnerSelected", resourceCulture);
            }
        }
        
        public static string Main_Message_FileSizeCheck {
            get {
                return ResourceManager.GetString("Main_Message_FileSizeCheck", resourceCulture);
            }
        }
        
        public static string Main_Message_Input_FileAcceptionFailed {
            get {
                return ResourceManager.GetString("Main_Message_Input_FileAcceptionFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_LanguageType_Failed {
            get {
                return ResourceManager.GetString("Main_Message_LanguageType_Failed", resourceCulture);
            }
        }
        
        public static string Main_Message_Load_Organizations_Error {
            get {
                return ResourceManager.GetString("Main_Message_Load_Organizations_Error", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_ConfigIncorrect {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_ConfigIncorrect", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_ConfigNotFound {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_ConfigNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_ConnectionNotFound {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_ConnectionNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_DesignChanged {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_DesignChanged", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_Inputter {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_Inputter", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_MaxCount_Format {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_MaxCount_Format", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_MaxSize_Format {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_MaxSize_Format", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_Outputter {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_Outputter", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_OwnerManager {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_OwnerManager", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_RegistryCheck {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_RegistryCheck", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_ShowOwner {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_ShowOwner", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_ToolConfigNotFound {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_ToolConfigNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_LoadedException_ViewConfigNotFound {
            get {
                return ResourceManager.GetString("Main_Message_LoadedException_ViewConfigNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_LocationIsAlreadyDeleted {
            get {
                return ResourceManager.GetString("Main_Message_LocationIsAlreadyDeleted", resourceCulture);
            }
        }
        
        public static string Main_Message_Login_Failed {
            get {
                return ResourceManager.GetString("Main_Message_Login_Failed", resourceCulture);
            }
        }
        
        public static string Main_Message_MFP_DocumentSizeFailed {
            get {
                return ResourceManager.GetString("Main_Message_MFP_DocumentSizeFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_MFP_FileCanNotOpen {
            get {
                return ResourceManager.GetString("Main_Message_MFP_FileCanNotOpen", resourceCulture);
            }
        }
        
        public static string Main_Message_MFP_FileDpiFailed {
            get {
                return ResourceManager.GetString("Main_Message_MFP_FileDpiFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_MFP_FileFormatFailed {
            get {
                return ResourceManager.GetString("Main_Message_MFP_FileFormatFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_MFP_FileNotFound {
            get {
                return ResourceManager.GetString("Main_Message_MFP_FileNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_MFP_FileSizeFailed {
            get {
                return ResourceManager.GetString("Main_Message_MFP_FileSizeFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_MFP_MfpConfigChanged {
            get {
                return ResourceManager.GetString("Main_Message_MFP_MfpConfigChanged", resourceCulture);
            }
        }
        
        public static string Main_Message_MFP_ScanFailed {
            get {
                return ResourceManager.GetString("Main_Message_MFP_ScanFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_NoDepartmentsSelected {
            get {
                return ResourceManager.GetString("Main_Message_NoDepartmentsSelected", resourceCulture);
            }
        }
        
        public static string Main_Message_OneClick_DeletionFailed {
            get {
                return ResourceManager.GetString("Main_Message_OneClick_DeletionFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_OneClick_SendingConfirm {
            get {
                return ResourceManager.GetString("Main_Message_OneClick_SendingConfirm", resourceCulture);
            }
        }
        
        public static string Main_Message_OneClick_SendingFailed {
            get {
                return ResourceManager.GetString("Main_Message_OneClick_SendingFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_OneClickSend_Succeeded {
            get {
                return ResourceManager.GetString("Main_Message_OneClickSend_Succeeded", resourceCulture);
            }
        }
        
        public static string Main_Message_OpenAddDialog_Failed {
            get {
                return ResourceManager.GetString("Main_Message_OpenAddDialog_Failed", resourceCulture);
            }
        }
        
        public static string Main_Message_PictureDelete_Failed {
            get {
                return ResourceManager.GetString("Main_Message_PictureDelete_Failed", resourceCulture);
            }
        }
        
        public static string Main_Message_PictureDelete_Zero {
            get {
                return ResourceManager.GetString("Main_Message_PictureDelete_Zero", resourceCulture);
            }
        }
        
        public static string Main_Message_PictureEdit_Failed {
            get {
                return ResourceManager.GetString("Main_Message_PictureEdit_Failed", resourceCulture);
            }
        }
        
        public static string Main_Message_PictureEdit_Zero {
            get {
                return ResourceManager.GetString("Main_Message_PictureEdit_Zero", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_Failed {
            get {
                return ResourceManager.GetString("Main_Message_Scan_Failed", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_File_HeightError {
            get {
                return ResourceManager.GetString("Main_Message_Scan_File_HeightError", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_File_LongSideError {
            get {
                return ResourceManager.GetString("Main_Message_Scan_File_LongSideError", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_File_WidthError {
            get {
                return ResourceManager.GetString("Main_Message_Scan_File_WidthError", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_FileCanNotOpen {
            get {
                return ResourceManager.GetString("Main_Message_Scan_FileCanNotOpen", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_FileNotFound {
            get {
                return ResourceManager.GetString("Main_Message_Scan_FileNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_LoadingFailed {
            get {
                return ResourceManager.GetString("Main_Message_Scan_LoadingFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_ScanSnap_HeightError {
            get {
                return ResourceManager.GetString("Main_Message_Scan_ScanSnap_HeightError", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_ScanSnap_LongSideError {
            get {
                return ResourceManager.GetString("Main_Message_Scan_ScanSnap_LongSideError", resourceCulture);
            }
        }
        
        public static string Main_Message_Scan_ScanSnap_WidthError {
            get {
                return ResourceManager.GetString("Main_Message_Scan_ScanSnap_WidthError", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnap_CanNotEnd {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnap_CanNotEnd", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnap_CanNotStart {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnap_CanNotStart", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnap_LoadingFailed {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnap_LoadingFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnap_ProcessNotFound {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnap_ProcessNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnap_StartFaild {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnap_StartFaild", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Release2 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Release2", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Release4 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Release4", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Release5 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Release5", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Reserve2 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Reserve2", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Reserve3 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Reserve3", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Reserve5 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Reserve5", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Scan1 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Scan1", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Scan5 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Scan5", resourceCulture);
            }
        }
        
        public static string Main_Message_ScanSnapError_Scan6 {
            get {
                return ResourceManager.GetString("Main_Message_ScanSnapError_Scan6", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_BeforeConfirmation1 {
            get {
                return ResourceManager.GetString("Main_Message_Send_BeforeConfirmation1", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_BeforeConfirmation2 {
            get {
                return ResourceManager.GetString("Main_Message_Send_BeforeConfirmation2", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_BeforeConfirmation3 {
            get {
                return ResourceManager.GetString("Main_Message_Send_BeforeConfirmation3", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_BeforeConfirmation4 {
            get {
                return ResourceManager.GetString("Main_Message_Send_BeforeConfirmation4", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_BeforeLoginCheckFailed {
            get {
                return ResourceManager.GetString("Main_Message_Send_BeforeLoginCheckFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_BeforeLoginURLCheckFailed {
            get {
                return ResourceManager.GetString("Main_Message_Send_BeforeLoginURLCheckFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_BeforeSendCheckFailed {
            get {
                return ResourceManager.GetString("Main_Message_Send_BeforeSendCheckFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_Exception {
            get {
                return ResourceManager.GetString("Main_Message_Send_Exception", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_Failed1 {
            get {
                return ResourceManager.GetString("Main_Message_Send_Failed1", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_Failed2_OnlyMemory {
            get {
                return ResourceManager.GetString("Main_Message_Send_Failed2_OnlyMemory", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_Failed3 {
            get {
                return ResourceManager.GetString("Main_Message_Send_Failed3", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_FailedAfterSending {
            get {
                return ResourceManager.GetString("Main_Message_Send_FailedAfterSending", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_LoginCheckFailed {
            get {
                return ResourceManager.GetString("Main_Message_Send_LoginCheckFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_OwnerCheckFailed {
            get {
                return ResourceManager.GetString("Main_Message_Send_OwnerCheckFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_PartFailed {
            get {
                return ResourceManager.GetString("Main_Message_Send_PartFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_SimpleFailed {
            get {
                return ResourceManager.GetString("Main_Message_Send_SimpleFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_Succeeded {
            get {
                return ResourceManager.GetString("Main_Message_Send_Succeeded", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_ZipCreationCanceled {
            get {
                return ResourceManager.GetString("Main_Message_Send_ZipCreationCanceled", resourceCulture);
            }
        }
        
        public static string Main_Message_Send_ZipCreationFailed {
            get {
                return ResourceManager.GetString("Main_Message_Send_ZipCreationFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_SettingDialogClose_LoadedFileCheck {
            get {
                return ResourceManager.GetString("Main_Message_SettingDialogClose_LoadedFileCheck", resourceCulture);
            }
        }
        
        public static string Main_Message_SettingDialogClose_SavingFailed {
            get {
                return ResourceManager.GetString("Main_Message_SettingDialogClose_SavingFailed", resourceCulture);
            }
        }
        
        public static string Main_Message_SettingDialogShow_ConfigNotFound {
            get {
                return ResourceManager.GetString("Main_Message_SettingDialogShow_ConfigNotFound", resourceCulture);
            }
        }
        
        public static string Main_Message_SubColumnOption_Failed {
            get {
                return ResourceManager.GetString("Main_Message_SubColumnOption_Failed", resourceCulture);
            }
        }
        
        public static string Main_MessageNoPersonSelected {
            get {
                return ResourceManager.GetString("Main_MessageNoPersonSelected", resourceCulture);
            }
        }
        
        public static string Main_Textbox_Search_Placeholder {
            get {
                return ResourceManager.GetString("Main_Textbox_Search_Placeholder", resourceCulture);
            }
        }
        
        public static string MainContainer_Button_Clear {
            get {
                return ResourceManager.GetString("MainContainer_Button_Clear", resourceCulture);
            }
        }
        
        public static string MainContainer_Button_Exit {
            get {
                return ResourceManager.GetString("MainContainer_Button_Exit", resourceCulture);
            }
        }
        
        public static string MainContainer_Button_Reload {
            get {
                return ResourceManager.GetString("MainContainer_Button_Reload", resourceCulture);
            }
        }
        
        public static string MainContainer_Button_Setting {
            get {
                return ResourceManager.GetString("MainContainer_Button_Setting", resourceCulture);
            }
        }
        
        public static string MainContainer_File_LogOutput_FileSaveDialogTitle {
            get {
                return ResourceManager.GetString("MainContainer_File_LogOutput_FileSaveDialogTitle", resourceCulture);
            }
        }
        
        public static string MainContainer_File_LogOutput_Filter {
            get {
                return ResourceManager.GetString("MainContainer_File_LogOutput_Filter", resourceCulture);
            }
        }
        
        public static string MainContainer_File_LogOutput_Format {
            get {
                return ResourceManager.GetString("MainContainer_File_LogOutput_Format", resourceCulture);
            }
        }
        
        public static string MainContainer_Message_ButtonsException {
            get {
                return ResourceManager.GetString("MainContainer_Message_ButtonsException", resourceCulture);
            }
        }
        
        public static string MainContainer_Message_ExitConfirmation {
            get {
                return ResourceManager.GetString("MainContainer_Message_ExitConfirmation", resourceCulture);
            }
        }
        
        public static string MainContainer_Message_LoadedException {
            get {
                return ResourceManager.GetString("MainContainer_Message_LoadedException", resourceCulture);
            }
        }
        
        public static string MainContainer_Message_LogButtonError_LogCantGet {
            get {
                return ResourceManager.GetString("MainContainer_Message_LogButtonError_LogCantGet", resourceCulture);
            }
        }
        
        public static string MainContainer_Message_LogButtonError_LogNotFound {
            get {
                return ResourceManager.GetString("MainContainer_Message_LogButtonError_LogNotFound", resourceCulture);
            }
        }
        
        public static string MainContainer_Message_SettingButtonError {
            get {
                return ResourceManager.GetString("MainContainer_Message_SettingButtonError", resourceCulture);
            }
        }
        
        public static string MainContainer_Message_VersionButtonError {
            get {
                return ResourceManager.GetString("MainContainer_Message_VersionButtonError", resourceCulture);
            }
        }
        
        public static string MessageBox_Cancel {
            get {
                return ResourceManager.GetString("MessageBox_Cancel", resourceCulture);
            }
        }
        
        public static string MessageBox_No {
            get {
                return ResourceManager.GetString("MessageBox_No", resourceCulture);
            }
        }
        
        public static string MessageBox_Ok {
            get {
                return ResourceManager.GetString("MessageBox_Ok", resourceCulture);
            }
        }
        
        public static string MessageBox_Yes {
            get {
                return ResourceManager.GetString("MessageBox_Yes", resourceCulture);
            }
        }
        
        public static string Missing_FIle_Extension {
            get {
                return ResourceManager.GetString("Missing_FIle_Extension", resourceCulture);
            }
        }
        
        public static string Missing_Open_FIle {
            get {
                return ResourceManager.GetString("Missing_Open_FIle", resourceCulture);
            }
        }
        
        public static string Missing_Open_Status {
            get {
                return ResourceManager.GetString("Missing_Open_Status", resourceCulture);
            }
        }
        
        public static string MoveToNextImageButton {
            get {
                return ResourceManager.GetString("MoveToNextImageButton", resourceCulture);
            }
        }
        
        public static string MoveToPreviousImageButton {
            get {
                return ResourceManager.GetString("MoveToPreviousImageButton", resourceCulture);
            }
        }
        
        public static string NoTagOwner {
            get {
                return ResourceManager.GetString("NoTagOwner", resourceCulture);
            }
        }
        
        public static string ParentTagLabel {
            get {
                return ResourceManager.GetString("ParentTagLabel", resourceCulture);
            }
        }
        
        public static string PictureEditDialog_Button_Close {
            get {
                return ResourceManager.GetString("PictureEditDialog_Button_Close", resourceCulture);
            }
        }
        
        public static string PictureEditDialog_Button_Delete {
            get {
                return ResourceManager.GetString("PictureEditDialog_Button_Delete", resourceCulture);
            }
        }
        
        public static string PictureEditDialog_Label_Title {
            get {
                return ResourceManager.GetString("PictureEditDialog_Label_Title", resourceCulture);
            }
        }
        
        public static string PictureEditDialog_Message_Delete_Confirm {
            get {
                return ResourceManager.GetString("PictureEditDialog_Message_Delete_Confirm", resourceCulture);
            }
        }
        
        public static string PictureEditDialog_Message_Delete_Failed {
            get {
                return ResourceManager.GetString("PictureEditDialog_Message_Delete_Failed", resourceCulture);
            }
        }
        
        public static string PictureEditDialog_Message_Delete_NoFile {
            get {
                return ResourceManager.GetString("PictureEditDialog_Message_Delete_NoFile", resourceCulture);
            }
        }
        
        public static string PictureEditDialog_Message_OnLoaded_Failed {
            get {
                return ResourceManager.GetString("PictureEditDialog_Message_OnLoaded_Failed", resourceCulture);
            }
        }
        
        public static string PictureEditDialog_Message_PictureExtend_Failed {
            get {
                return ResourceManager.GetString("PictureEditDialog_Message_PictureExtend_Failed", resourceCulture);
            }
        }
        
        public static string ReadingSurface {
            get {
                return ResourceManager.GetString("ReadingSurface", resourceCulture);
            }
        }
        
        public static string ReadingSurface_ComboBox_Select_1 {
            get {
                return ResourceManager.GetString("ReadingSurface_ComboBox_Select_1", resourceCulture);
            }
        }
        
        public static string ReadingSurface_ComboBox_Select_2 {
            get {
                return ResourceManager.GetString("ReadingSurface_ComboBox_Select_2", resourceCulture);
            }
        }
        
        public static string ReadingSurface_ComboBox_Select_3 {
            get {
                return ResourceManager.GetString("ReadingSurface_ComboBox_Select_3", resourceCulture);
            }
        }
        
        public static string ReadingSurface_Description_1 {
            get {
                return ResourceManager.GetString("ReadingSurface_Description_1", resourceCulture);
            }
        }
        
        public static string RegistNewTagWindow_HasInvalidCharacter {
            get {
                return ResourceManager.GetString("RegistNewTagWindow_HasInvalidCharacter", resourceCulture);
            }
        }
        
        public static string RegistNewTagWindow_NoTags {
            get {
                return ResourceManager.GetString("RegistNewTagWindow_NoTags", resourceCulture);
            }
        }
        
        public static string RegistNewTagWindow_Publish {
            get {
                return ResourceManager.GetString("RegistNewTagWindow_Publish", resourceCulture);
            }
        }
        
        public static string RegistNewTagWindow_RegistButton {
            get {
                return ResourceManager.GetString("RegistNewTagWindow_RegistButton", resourceCulture);
            }
        }
        
        public static string RegistNewTagWindow_Secret {
            get {
                return ResourceManager.GetString("RegistNewTagWindow_Secret", resourceCulture);
            }
        }
        
        public static string RegistNewTagWindow_TooLong {
            get {
                return ResourceManager.GetString("RegistNewTagWindow_TooLong", resourceCulture);
            }
        }
        
        public static string SelectedTagsAreChanged {
            get {
                return ResourceManager.GetString("SelectedTagsAreChanged", resourceCulture);
            }
        }
        
        public static string SelectedTagsAreDeleted {
            get {
                return ResourceManager.GetString("SelectedTagsAreDeleted", resourceCulture);
            }
        }
        
        public static string SettingDialog_Button_Cancel {
            get {
                return ResourceManager.GetString("SettingDialog_Button_Cancel", resourceCulture);
            }
        }
        
        public static string SettingDialog_Button_Save {
            get {
                return ResourceManager.GetString("SettingDialog_Button_Save", resourceCulture);
            }
        }
        
        public static string SettingDialog_GroupLabel_GeneralSettings {
            get {
                return ResourceManager.GetString("SettingDialog_GroupLabel_GeneralSettings", resourceCulture);
            }
        }
        
        public static string SettingDialog_GroupLabel_InitialValues {
            get {
                return ResourceManager.GetString("SettingDialog_GroupLabel_InitialValues", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_BusinessCardExchangeDateConfirmationAlert {
            get {
                return ResourceManager.GetString("SettingDialog_Label_BusinessCardExchangeDateConfirmationAlert", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_BusinessCardExchangeDateConfirmationAlert_Description_1 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_BusinessCardExchangeDateConfirmationAlert_Description_1", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_BusinessCardExchangeDateConfirmationAlert_Description_2 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_BusinessCardExchangeDateConfirmationAlert_Description_2", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_BusinessCardExchangeDateConfirmationAlert_Description_3 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_BusinessCardExchangeDateConfirmationAlert_Description_3", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_DefaultTags {
            get {
                return ResourceManager.GetString("SettingDialog_Label_DefaultTags", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_DefaultTags_Description_1 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_DefaultTags_Description_1", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_DefaultTags_Description_2 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_DefaultTags_Description_2", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_DefaultTags_Description_3 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_DefaultTags_Description_3", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_DefaultTags_Description_4 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_DefaultTags_Description_4", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_InstillationLocation_DefaultLocationName {
            get {
                return ResourceManager.GetString("SettingDialog_Label_InstillationLocation_DefaultLocationName", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_InstillationLocation_Description1 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_InstillationLocation_Description1", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_InstillationLocation_Description2 {
            get {
                return ResourceManager.GetString("SettingDialog_Label_InstillationLocation_Description2", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_InstillationLocation_Header {
            get {
                return ResourceManager.GetString("SettingDialog_Label_InstillationLocation_Header", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_InstillationLocation_LocationDeleted {
            get {
                return ResourceManager.GetString("SettingDialog_Label_InstillationLocation_LocationDeleted", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_InstillationLocation_NetworkError {
            get {
                return ResourceManager.GetString("SettingDialog_Label_InstillationLocation_NetworkError", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_InstillationLocation_Reload {
            get {
                return ResourceManager.GetString("SettingDialog_Label_InstillationLocation_Reload", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_LanguageType {
            get {
                return ResourceManager.GetString("SettingDialog_Label_LanguageType", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_LanguageType_Description {
            get {
                return ResourceManager.GetString("SettingDialog_Label_LanguageType_Description", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_OpenStatus {
            get {
                return ResourceManager.GetString("SettingDialog_Label_OpenStatus", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_OpenStatusOption {
            get {
                return ResourceManager.GetString("SettingDialog_Label_OpenStatusOption", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_ReadMode {
            get {
                return ResourceManager.GetString("SettingDialog_Label_ReadMode", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_RequestType {
            get {
                return ResourceManager.GetString("SettingDialog_Label_RequestType", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_ScannerOption {
            get {
                return ResourceManager.GetString("SettingDialog_Label_ScannerOption", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_ScannerOption_Description {
            get {
                return ResourceManager.GetString("SettingDialog_Label_ScannerOption_Description", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_SubColumnOption {
            get {
                return ResourceManager.GetString("SettingDialog_Label_SubColumnOption", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_SubColumnOption_Description {
            get {
                return ResourceManager.GetString("SettingDialog_Label_SubColumnOption_Description", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_Title {
            get {
                return ResourceManager.GetString("SettingDialog_Label_Title", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_UseHandwritingOption {
            get {
                return ResourceManager.GetString("SettingDialog_Label_UseHandwritingOption", resourceCulture);
            }
        }
        
        public static string SettingDialog_Label_UseHandwritingOption_Description {
            get {
                return ResourceManager.GetString("SettingDialog_Label_UseHandwritingOption_Description", resourceCulture);
            }
        }
        
        public static string SettingDialog_Message_LoadFailed {
            get {
                return ResourceManager.GetString("SettingDialog_Message_LoadFailed", resourceCulture);
            }
        }
        
        public static string SettingDialog_Message_SaveButton_WithChangeInitVal {
            get {
                return ResourceManager.GetString("SettingDialog_Message_SaveButton_WithChangeInitVal", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_LanguageType_Auto {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_LanguageType_Auto", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_LanguageType_Chinese {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_LanguageType_Chinese", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_LanguageType_English {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_LanguageType_English", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_LanguageType_Japanese {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_LanguageType_Japanese", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_OpenStatus_Group {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_OpenStatus_Group", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_OpenStatus_Mine {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_OpenStatus_Mine", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_OpenStatus_Public {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_OpenStatus_Public", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_ReadMode_Canon {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_ReadMode_Canon", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_ReadMode_File {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_ReadMode_File", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_ReadMode_MFP {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_ReadMode_MFP", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_ReadMode_ScanSnap {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_ReadMode_ScanSnap", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_RequestType_Ocr {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_RequestType_Ocr", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_RequestType_Operator {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_RequestType_Operator", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_ScanSnapOption_Off {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_ScanSnapOption_Off", resourceCulture);
            }
        }
        
        public static string SettingDialog_Radio_ScanSnapOption_On {
            get {
                return ResourceManager.GetString("SettingDialog_Radio_ScanSnapOption_On", resourceCulture);
            }
        }
        
        public static string SettingMenuDialog_Button_Log {
            get {
                return ResourceManager.GetString("SettingMenuDialog_Button_Log", resourceCulture);
            }
        }
        
        public static string SettingMenuDialog_Button_Setting {
            get {
                return ResourceManager.GetString("SettingMenuDialog_Button_Setting", resourceCulture);
            }
        }
        
        public static string SettingMenuDialog_Button_Update {
            get {
                return ResourceManager.GetString("SettingMenuDialog_Button_Update", resourceCulture);
            }
        }
        
        public static string SettingMenuDialog_Button_Version {
            get {
                return ResourceManager.GetString("SettingMenuDialog_Button_Version", resourceCulture);
            }
        }
        
        public static string SettingMenuDialog_Label_DialogTitle {
            get {
                return ResourceManager.GetString("SettingMenuDialog_Label_DialogTitle", resourceCulture);
            }
        }
        
        public static string TagCountLimit {
            get {
                return ResourceManager.GetString("TagCountLimit", resourceCulture);
            }
        }
        
        public static string TagNameLabel {
            get {
                return ResourceManager.GetString("TagNameLabel", resourceCulture);
            }
        }
        
        public static string TagNamesAreDuplicated {
            get {
                return ResourceManager.GetString("TagNamesAreDuplicated", resourceCulture);
            }
        }
        
        public static string TagStatusLabel {
            get {
                return ResourceManager.GetString("TagStatusLabel", resourceCulture);
            }
        }
        
        public static string ThumbnailSummary1 {
            get {
                return ResourceManager.GetString("ThumbnailSummary1", resourceCulture);
            }
        }
        
        public static string ThumbnailSummary2 {
            get {
                return ResourceManager.GetString("ThumbnailSummary2", resourceCulture);
            }
        }
        
        public static string TransferTool {
            get {
                return ResourceManager.GetString("TransferTool", resourceCulture);
            }
        }
        
        public static string VersionDialog_Label_DialogTitle {
            get {
                return ResourceManager.GetString("VersionDialog_Label_DialogTitle", resourceCulture);
            }
        }
    }
}
