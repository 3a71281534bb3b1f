namespace AboutTouchContainerUpdate.ViewModel {
    
    
    /// <summary>
    ///   メイン画面の文言 (MainWindowResource.resx) を検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MainWindowResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal MainWindowResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("AboutTouchContainerUpdate.ViewModel.MainWindowResource", typeof(MainWindowResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string WindowTitle {
            get {
                return ResourceManager.GetString("WindowTitle", resourceCulture);
            }
        }
        
        internal static string CheckUpdate {
            get {
                return ResourceManager.GetString("CheckUpdate", resourceCulture);
            }
        }
        
        internal static string HaveUpdates {
            get {
                return ResourceManager.GetString("HaveUpdates", resourceCulture);
            }
        }
        
        internal static string AlreadyLatestVersion {
            get {
                return ResourceManager.GetString("AlreadyLatestVersion", resourceCulture);
            }
        }
        
        internal static string UnknownError {
            get {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
        
        internal static string UpdateAfterXSeconds {
            get {
                return ResourceManager.GetString("UpdateAfterXSeconds", resourceCulture);
            }
        }
        
        internal static string RetryUpdate {
            get {
                return ResourceManager.GetString("RetryUpdate", resourceCulture);
            }
        }
        
        internal static string CloseWindowSchedule {
            get {
                return ResourceManager.GetString("CloseWindowSchedule", resourceCulture);
            }
        }
        
        internal static string NowUpdating {
            get {
                return ResourceManager.GetString("NowUpdating", resourceCulture);
            }
        }
        
        internal static string UpdateSucceeded {
            get {
                return ResourceManager.GetString("UpdateSucceeded", resourceCulture);
            }
        }
        
        internal static string UpdateFailedErrorCode {
            get {
                return ResourceManager.GetString("UpdateFailedErrorCode", resourceCulture);
            }
        }
        
        internal static string UpdateFailedErrorMessage {
            get {
                return ResourceManager.GetString("UpdateFailedErrorMessage", resourceCulture);
            }
        }
        
        internal static string Disconnected {
            get {
                return ResourceManager.GetString("Disconnected", resourceCulture);
            }
        }
        
        internal static string UnhandledException {
            get {
                return ResourceManager.GetString("UnhandledException", resourceCulture);
            }
        }
    }
}
