namespace DordaVio.Toolbox.TelemetryConverter.BootstrapperApplication
{
    using Qualefen.BootstrapperApplication;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

    /// <summary>
    /// The bootstrapper.
    /// </summary>
    public class ToolboxTelemetryConverterBootstrapper : Qualefen.BootstrapperApplication.Bootstrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ToolboxTelemetryConverterBootstrapper" /> class.
        /// </summary>
        public ToolboxTelemetryConverterBootstrapper()
        {
            // The only setting this bootstrapper changes from the shared base; it supplies the
            // privacy policy link shown during installation.
            this.OnlinePrivacyPolicyAddress = "https://www.vendor-legal.example/legal-policies/privacy-policy/";
        }
    }
}
