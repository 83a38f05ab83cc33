namespace Dalrodex.DocumentOutput.Monitor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:7047/DynamicsNAV/WS/CRONUS/Codeunit/DocOutputMailLog")]
        public string Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog {
            get {
                return ((string)(this["Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog"]));
            }
            set {
                this["Dalrodex_DocumentOutput_OutlookTest_NAVWebService_EMailLog"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LogEmailDetails {
            get {
                return ((bool)(this["LogEmailDetails"]));
            }
            set {
                this["LogEmailDetails"] = value;
            }
        }
    }
}
