namespace Qualefen.Toolbox.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentOutings {
            get {
                return ((string)(this["RecentOutings"]));
            }
            set {
                this["RecentOutings"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FavoriteOutings {
            get {
                return ((string)(this["FavoriteOutings"]));
            }
            set {
                this["FavoriteOutings"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FavoriteDatumOutings {
            get {
                return ((string)(this["FavoriteDatumOutings"]));
            }
            set {
                this["FavoriteDatumOutings"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string RecentDatumOutings {
            get {
                return ((string)(this["RecentDatumOutings"]));
            }
            set {
                this["RecentDatumOutings"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsTimeRegionSelectionVisible {
            get {
                return ((bool)(this["IsTimeRegionSelectionVisible"]));
            }
            set {
                this["IsTimeRegionSelectionVisible"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Auto")]
        public global::Qualefen.Toolbox.Infrastructure.UnitScheme UnitScheme {
            get {
                return ((global::Qualefen.Toolbox.Infrastructure.UnitScheme)(this["UnitScheme"]));
            }
            set {
                this["UnitScheme"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this["UpgradeRequired"]));
            }
            set {
                this["UpgradeRequired"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://live-service.example/")]
        public string QualefenLiveServer {
            get {
                return ((string)(this["QualefenLiveServer"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.live-web.example/")]
        public string QualefenLiveWeb {
            get {
                return ((string)(this["QualefenLiveWeb"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://www.live-web.example/login")]
        public string QualefenLiveRegistrationUrl {
            get {
                return ((string)(this["QualefenLiveRegistrationUrl"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://accounts.google.com/SignUpWithoutGmail")]
        public string YouTubeRegistrationUrl {
            get {
                return ((string)(this["YouTubeRegistrationUrl"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IsQualefenLiveEnabled {
            get {
                return ((bool)(this["IsQualefenLiveEnabled"]));
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string HiddenTrackRegions {
            get {
                return ((string)(this["HiddenTrackRegions"]));
            }
            set {
                this["HiddenTrackRegions"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Large")]
        public global::Qualefen.Toolbox.ViewModels.TrackTileSize TrackTileSize {
            get {
                return ((global::Qualefen.Toolbox.ViewModels.TrackTileSize)(this["TrackTileSize"]));
            }
            set {
                this["TrackTileSize"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TrackImportExportDirectory {
            get {
                return ((string)(this["TrackImportExportDirectory"]));
            }
            set {
                this["TrackImportExportDirectory"] = value;
            }
        }
    }
}
