namespace Qualefen.SoftwareLicensing.Configuration.Properties {
    /// <summary>
    /// Strongly typed access to the strings of Resources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Qualefen.SoftwareLicensing.Configuration.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string AccessToRemoteDisabled => ResourceManager.GetString("AccessToRemoteDisabled", resourceCulture);

        internal static string AcknowledgementFilter => ResourceManager.GetString("AcknowledgementFilter", resourceCulture);

        internal static string Error_ConfigPasswordProtected => ResourceManager.GetString("Error_ConfigPasswordProtected", resourceCulture);

        internal static string Error_ConfigurationFailed => ResourceManager.GetString("Error_ConfigurationFailed", resourceCulture);

        internal static string Error_DuplicateServer => ResourceManager.GetString("Error_DuplicateServer", resourceCulture);

        internal static string Error_FailedToConnectToService => ResourceManager.GetString("Error_FailedToConnectToService", resourceCulture);

        internal static string Error_FailedToReadConfig => ResourceManager.GetString("Error_FailedToReadConfig", resourceCulture);

        internal static string Error_FailedToUpdateConfig => ResourceManager.GetString("Error_FailedToUpdateConfig", resourceCulture);

        internal static string Error_FailedToUpdateConfig_Password => ResourceManager.GetString("Error_FailedToUpdateConfig_Password", resourceCulture);

        internal static string Error_FileDoesNotExist => ResourceManager.GetString("Error_FileDoesNotExist", resourceCulture);

        internal static string Error_HostNameTooLong => ResourceManager.GetString("Error_HostNameTooLong", resourceCulture);

        internal static string Error_IOError => ResourceManager.GetString("Error_IOError", resourceCulture);

        internal static string Error_InsufficientPermission => ResourceManager.GetString("Error_InsufficientPermission", resourceCulture);

        internal static string Error_InvalidHostNameOrIpAddress => ResourceManager.GetString("Error_InvalidHostNameOrIpAddress", resourceCulture);

        internal static string Error_InvalidLicenseFile => ResourceManager.GetString("Error_InvalidLicenseFile", resourceCulture);

        internal static string Error_LocalHostSet => ResourceManager.GetString("Error_LocalHostSet", resourceCulture);

        internal static string Error_NoServerSet => ResourceManager.GetString("Error_NoServerSet", resourceCulture);

        internal static string Error_ServerNotResolved => ResourceManager.GetString("Error_ServerNotResolved", resourceCulture);

        internal static string LicenseFile => ResourceManager.GetString("LicenseFile", resourceCulture);

        internal static string LicenseFileFilter => ResourceManager.GetString("LicenseFileFilter", resourceCulture);

        internal static string RecipientFile => ResourceManager.GetString("RecipientFile", resourceCulture);
    }
}
