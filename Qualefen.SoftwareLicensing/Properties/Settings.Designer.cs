namespace Qualefen.SoftwareLicensing.Properties {
    /// <summary>
    /// Application settings of the licensing library, read from the program's configuration file.
    /// The servers cannot be had here, so the server addresses and the sign-in registration are empty
    /// by default; an installation sets them in its configuration file.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        /// <summary>Address of the entitlement server, ending with '/'.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ServerUrl {
            get {
                return ((string)(this["ServerUrl"]));
            }
        }
        
        /// <summary>Folder of the acknowledgement store; empty means the application data folder.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HiddenStoreLocation {
            get {
                return ((string)(this["HiddenStoreLocation"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SubscriptionServiceUrl {
            get {
                return ((string)(this["SubscriptionServiceUrl"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthenticationClientId {
            get {
                return ((string)(this["AuthenticationClientId"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthenticationAuthority {
            get {
                return ((string)(this["AuthenticationAuthority"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost")]
        public string AuthenticationRedirectUri {
            get {
                return ((string)(this["AuthenticationRedirectUri"]));
            }
        }
        
        /// <summary>Space-separated scopes requested at sign-in.</summary>
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AuthenticationScopes {
            get {
                return ((string)(this["AuthenticationScopes"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CustomerPortalUrl {
            get {
                return ((string)(this["CustomerPortalUrl"]));
            }
        }
    }
}
