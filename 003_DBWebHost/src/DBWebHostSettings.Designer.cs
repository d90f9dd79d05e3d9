namespace DBWebHost {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class DBWebHostSettings : global::System.Configuration.ApplicationSettingsBase {
        public DBWebHostSettings()
        {
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e)
        {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e)
        {
        }
        private static DBWebHostSettings defaultInstance = ((DBWebHostSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new DBWebHostSettings())));
        
        public static DBWebHostSettings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("80")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int port {
            get {
                return ((int)(this["port"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4245")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public int secureport {
            get {
                return ((int)(this["secureport"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("dbhost.example")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string cert {
            get {
                return ((string)(this["cert"]));
            }
        }
    }
}
