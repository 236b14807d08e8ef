namespace DordaVio.Toolbox.Displays.Dash.Properties {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DordaVio.Toolbox.Displays.Dash.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to All available.
        /// </summary>
        internal static string AllAvailable {
            get {
                return ResourceManager.GetString("AllAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Available dashes: .
        /// </summary>
        internal static string AvailableDashesPrefix {
            get {
                return ResourceManager.GetString("AvailableDashesPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Channels: .
        /// </summary>
        internal static string ChannelsPrefix {
            get {
                return ResourceManager.GetString("ChannelsPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Chassis: .
        /// </summary>
        internal static string ChassisPrefix {
            get {
                return ResourceManager.GetString("ChassisPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Dashes.
        /// </summary>
        internal static string Dashes {
            get {
                return ResourceManager.GetString("Dashes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Display: .
        /// </summary>
        internal static string DisplayPrefix {
            get {
                return ResourceManager.GetString("DisplayPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Hidden overlays: .
        /// </summary>
        internal static string HiddenOverlaysPrefix {
            get {
                return ResourceManager.GetString("HiddenOverlaysPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Loaded.
        /// </summary>
        internal static string Loaded {
            get {
                return ResourceManager.GetString("Loaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No outing.
        /// </summary>
        internal static string NoOuting {
            get {
                return ResourceManager.GetString("NoOuting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No task.
        /// </summary>
        internal static string NoTask {
            get {
                return ResourceManager.GetString("NoTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to None.
        /// </summary>
        internal static string None {
            get {
                return ResourceManager.GetString("None", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Not loaded.
        /// </summary>
        internal static string NotLoaded {
            get {
                return ResourceManager.GetString("NotLoaded", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Overlays: .
        /// </summary>
        internal static string OverlaysPrefix {
            get {
                return ResourceManager.GetString("OverlaysPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Pages: .
        /// </summary>
        internal static string PagesPrefix {
            get {
                return ResourceManager.GetString("PagesPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Theme: .
        /// </summary>
        internal static string ThemePrefix {
            get {
                return ResourceManager.GetString("ThemePrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unavailable.
        /// </summary>
        internal static string Unavailable {
            get {
                return ResourceManager.GetString("Unavailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unavailable channels: .
        /// </summary>
        internal static string UnavailableChannelsPrefix {
            get {
                return ResourceManager.GetString("UnavailableChannelsPrefix", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Unknown.
        /// </summary>
        internal static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to  (unknown quantity).
        /// </summary>
        internal static string UnknownQuantity {
            get {
                return ResourceManager.GetString("UnknownQuantity", resourceCulture);
            }
        }
    }
}
