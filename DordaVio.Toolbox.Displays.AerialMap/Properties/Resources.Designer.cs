namespace DordaVio.Toolbox.Displays.AerialMap.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DordaVio.Toolbox.Displays.AerialMap.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string InternetConnectionRequiredForAerialImagery {
            get {
                return ResourceManager.GetString("InternetConnectionRequiredForAerialImagery", resourceCulture);
            }
        }
        
        public static string Name_Corner {
            get {
                return ResourceManager.GetString("Name_Corner", resourceCulture);
            }
        }
        
        public static string Name_InLap {
            get {
                return ResourceManager.GetString("Name_InLap", resourceCulture);
            }
        }
        
        public static string Name_OutLap {
            get {
                return ResourceManager.GetString("Name_OutLap", resourceCulture);
            }
        }
        
        public static string Name_Straight {
            get {
                return ResourceManager.GetString("Name_Straight", resourceCulture);
            }
        }
    }
}
