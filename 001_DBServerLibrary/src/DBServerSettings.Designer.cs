namespace DBServerLibrary {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class DBServerSettings : global::System.Configuration.ApplicationSettingsBase {
        
        private static DBServerSettings defaultInstance = ((DBServerSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new DBServerSettings())));
        
        public static DBServerSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("300")]
        public int sessionTimeout {
            get {
                return ((int)(this["sessionTimeout"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("DBWebsite")]
        public string module {
            get {
                return ((string)(this["module"]));
            }
        }
    }
}
