namespace Qualefen.SoftwareLicensing.Configuration {
    /// <summary>
    /// Strongly typed access to the strings of ConfigurationResources.resx.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ConfigurationResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Qualefen.SoftwareLicensing.Configuration.ConfigurationResources", typeof(ConfigurationResources).Assembly);
                }
                return resourceMan;
            }
        }
        
        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }
        
        internal static string ApiError_BadGateway => ResourceManager.GetString("ApiError_BadGateway", resourceCulture);

        internal static string ApiError_Default => ResourceManager.GetString("ApiError_Default", resourceCulture);

        internal static string ApiError_Forbidden => ResourceManager.GetString("ApiError_Forbidden", resourceCulture);

        internal static string ApiError_GatewayTimeout => ResourceManager.GetString("ApiError_GatewayTimeout", resourceCulture);

        internal static string ApiError_InternalServerError => ResourceManager.GetString("ApiError_InternalServerError", resourceCulture);

        internal static string ApiError_NotFound => ResourceManager.GetString("ApiError_NotFound", resourceCulture);

        internal static string ApiError_RequestTimeout => ResourceManager.GetString("ApiError_RequestTimeout", resourceCulture);

        internal static string ApiError_ServiceUnavailable => ResourceManager.GetString("ApiError_ServiceUnavailable", resourceCulture);

        internal static string ApiError_TooManyRequests => ResourceManager.GetString("ApiError_TooManyRequests", resourceCulture);

        internal static string ApiError_Unauthorized => ResourceManager.GetString("ApiError_Unauthorized", resourceCulture);

        internal static string CheckForLicenseUpdates_Disabled_SubscriptionServiceUnavailable => ResourceManager.GetString("CheckForLicenseUpdates_Disabled_SubscriptionServiceUnavailable", resourceCulture);

        internal static string CheckForLicenseUpdates_Disabled_UpdateInProgress => ResourceManager.GetString("CheckForLicenseUpdates_Disabled_UpdateInProgress", resourceCulture);

        internal static string Error_AuthenticationDenied => ResourceManager.GetString("Error_AuthenticationDenied", resourceCulture);

        internal static string Error_SubscriptionServiceNotFound => ResourceManager.GetString("Error_SubscriptionServiceNotFound", resourceCulture);

        internal static string Error_SubscriptionServiceUnavailable => ResourceManager.GetString("Error_SubscriptionServiceUnavailable", resourceCulture);

        internal static string Error_UnableToConnectToSubscriptionService => ResourceManager.GetString("Error_UnableToConnectToSubscriptionService", resourceCulture);

        internal static string Error_UnexpectedSetupError => ResourceManager.GetString("Error_UnexpectedSetupError", resourceCulture);

        internal static string NetworkError_ConnectFailure => ResourceManager.GetString("NetworkError_ConnectFailure", resourceCulture);

        internal static string NetworkError_Default => ResourceManager.GetString("NetworkError_Default", resourceCulture);

        internal static string NetworkError_General => ResourceManager.GetString("NetworkError_General", resourceCulture);

        internal static string NetworkError_NameResolutionFailure => ResourceManager.GetString("NetworkError_NameResolutionFailure", resourceCulture);

        internal static string NetworkError_ReceiveFailure => ResourceManager.GetString("NetworkError_ReceiveFailure", resourceCulture);

        internal static string NetworkError_SendFailure => ResourceManager.GetString("NetworkError_SendFailure", resourceCulture);

        internal static string NetworkError_Timeout => ResourceManager.GetString("NetworkError_Timeout", resourceCulture);

        internal static string NetworkError_TrustFailure => ResourceManager.GetString("NetworkError_TrustFailure", resourceCulture);

        internal static string NetworkSeatsUnknown => ResourceManager.GetString("NetworkSeatsUnknown", resourceCulture);

        internal static string NetworkSeatsUnlimited => ResourceManager.GetString("NetworkSeatsUnlimited", resourceCulture);

        internal static string PerpetualExpiryDate => ResourceManager.GetString("PerpetualExpiryDate", resourceCulture);

        internal static string UnknownExpiryDate => ResourceManager.GetString("UnknownExpiryDate", resourceCulture);
    }
}
