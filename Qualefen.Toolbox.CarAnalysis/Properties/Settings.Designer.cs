namespace Qualefen.Toolbox.CarAnalysis.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14" +
        ".0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IncludeAudioInClip {
            get {
                return ((bool)(this["IncludeAudioInClip"]));
            }
            set {
                this["IncludeAudioInClip"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool UseLapSelectionToDefineClip {
            get {
                return ((bool)(this["UseLapSelectionToDefineClip"]));
            }
            set {
                this["UseLapSelectionToDefineClip"] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ApplyAdditionalClipCompression {
            get {
                return ((bool)(this["ApplyAdditionalClipCompression"]));
            }
            set {
                this["ApplyAdditionalClipCompression"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30")]
        public double DefaultClipDurationInSeconds {
            get {
                return ((double)(this["DefaultClipDurationInSeconds"]));
            }
            set {
                this["DefaultClipDurationInSeconds"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.youtube.com/t/terms")]
        public string YouTubeTermsOfServiceUrl {
            get {
                return ((string)(this["YouTubeTermsOfServiceUrl"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Private")]
        public global::Qualefen.Toolbox.Infrastructure.PrivacySetting PrivacySetting {
            get {
                return (global::Qualefen.Toolbox.Infrastructure.PrivacySetting)(this["PrivacySetting"]);
            }
            set {
                this["PrivacySetting"] = value;
            }
        }
    }
}
