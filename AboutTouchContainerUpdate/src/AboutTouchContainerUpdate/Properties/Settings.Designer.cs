namespace AboutTouchContainerUpdate.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.8.1.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{ca2a4394-8692-3e33-af8e-06f655336740}")]
        public string UpgradeCode {
            get {
                return ((string)(this["UpgradeCode"]));
            }
            set {
                this["UpgradeCode"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int CloseWaitTimeout {
            get {
                return ((int)(this["CloseWaitTimeout"]));
            }
            set {
                this["CloseWaitTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("zaltaLixTransferToolSetup.msi")]
        public string MsiFileRelativePath {
            get {
                return ((string)(this["MsiFileRelativePath"]));
            }
            set {
                this["MsiFileRelativePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("UTF-8")]
        public string LatestVersionUrlEncoding {
            get {
                return ((string)(this["LatestVersionUrlEncoding"]));
            }
            set {
                this["LatestVersionUrlEncoding"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("msiexec")]
        public string InstallerProcessName {
            get {
                return ((string)(this["InstallerProcessName"]));
            }
            set {
                this["InstallerProcessName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("/i \"{0}\" TARGETDIR=\"{1}\" /qn")]
        public string InstallerProcessArgumentsFormat {
            get {
                return ((string)(this["InstallerProcessArgumentsFormat"]));
            }
            set {
                this["InstallerProcessArgumentsFormat"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("runas")]
        public string InstallerProcessVerb {
            get {
                return ((string)(this["InstallerProcessVerb"]));
            }
            set {
                this["InstallerProcessVerb"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int BeforeUpdateRetryInterval {
            get {
                return ((int)(this["BeforeUpdateRetryInterval"]));
            }
            set {
                this["BeforeUpdateRetryInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int BeforeCloseCount {
            get {
                return ((int)(this["BeforeCloseCount"]));
            }
            set {
                this["BeforeCloseCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int BeforeUpdateCountdown {
            get {
                return ((int)(this["BeforeUpdateCountdown"]));
            }
            set {
                this["BeforeUpdateCountdown"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("3600000")]
        public int TotalRetry {
            get {
                return ((int)(this["TotalRetry"]));
            }
            set {
                this["TotalRetry"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AboutTouchContainer.exe")]
        public string UpdateTargetProgramName {
            get {
                return ((string)(this["UpdateTargetProgramName"]));
            }
            set {
                this["UpdateTargetProgramName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int WebTimeout {
            get {
                return ((int)(this["WebTimeout"]));
            }
            set {
                this["WebTimeout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int RetryCount {
            get {
                return ((int)(this["RetryCount"]));
            }
            set {
                this["RetryCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int RetryInterval {
            get {
                return ((int)(this["RetryInterval"]));
            }
            set {
                this["RetryInterval"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CanClose {
            get {
                return ((bool)(this["CanClose"]));
            }
            set {
                this["CanClose"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("..")]
        public string ProxyConfigDirectory {
            get {
                return ((string)(this["ProxyConfigDirectory"]));
            }
            set {
                this["ProxyConfigDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool HyperlinkIsEnabled {
            get {
                return ((bool)(this["HyperlinkIsEnabled"]));
            }
            set {
                this["HyperlinkIsEnabled"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://updates.example/production/ver.txt")]
        public string LatestVersionUrl {
            get {
                return ((string)(this["LatestVersionUrl"]));
            }
            set {
                this["LatestVersionUrl"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://updates.example/production/zaltaLixTransferToolSetup.zip")]
        public string InstallerAddress {
            get {
                return ((string)(this["InstallerAddress"]));
            }
            set {
                this["InstallerAddress"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("..")]
        public string UpdateConfigDirectory {
            get {
                return ((string)(this["UpdateConfigDirectory"]));
            }
            set {
                this["UpdateConfigDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://updates.example/production/releasenote.html")]
        public string ReleaseNoteAddress {
            get {
                return ((string)(this["ReleaseNoteAddress"]));
            }
            set {
                this["ReleaseNoteAddress"] = value;
            }
        }
    }
}
