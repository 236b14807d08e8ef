namespace DordaVio.Toolbox.AdvancedMath.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.12.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AdvancedMathFirstRun {
            get {
                return ((bool)(this["AdvancedMathFirstRun"]));
            }
            set {
                this["AdvancedMathFirstRun"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection FolderProperties {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["FolderProperties"]));
            }
            set {
                this["FolderProperties"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.Collections.Specialized.StringCollection LibraryProperies {
            get {
                return ((global::System.Collections.Specialized.StringCollection)(this["LibraryProperies"]));
            }
            set {
                this["LibraryProperies"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0, 0, 0, 0")]
        public global::System.Drawing.Rectangle ScriptEditorFormDimensions {
            get {
                return ((global::System.Drawing.Rectangle)(this["ScriptEditorFormDimensions"]));
            }
            set {
                this["ScriptEditorFormDimensions"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Normal")]
        public global::System.Windows.Forms.FormWindowState ScriptEditorFormState {
            get {
                return ((global::System.Windows.Forms.FormWindowState)(this["ScriptEditorFormState"]));
            }
            set {
                this["ScriptEditorFormState"] = value;
            }
        }
    }
}
