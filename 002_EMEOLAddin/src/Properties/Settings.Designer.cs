namespace EMEOLAddin.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en-us")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string currentCultureInfo {
            get {
                return ((string)(this["currentCultureInfo"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.vendor.example/PriceList.asp")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string buyNow {
            get {
                return ((string)(this["buyNow"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("宋体")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string excelStyleFontName_zhCN {
            get {
                return ((string)(this["excelStyleFontName_zhCN"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Arial")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string excelStyleFontName_en {
            get {
                return ((string)(this["excelStyleFontName_en"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("EasyExportMail")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string productName {
            get {
                return ((string)(this["productName"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("EMEActivetion.exe")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string activationFile {
            get {
                return ((string)(this["activationFile"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("EEM")]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        public string productEdition {
            get {
                return ((string)(this["productEdition"]));
            }
        }
    }
}
