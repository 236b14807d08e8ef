/*
 * Sets the inherited title, subtitle and privacy-policy address in the constructor.
 */
namespace DordaVio.Toolbox.BootstrapperApplication
{
    public class ToolboxBootstrapper : Qualefen.BootstrapperApplication.Bootstrapper
    {
        public ToolboxBootstrapper()
            : base()
        {

            // These run after base(), so they replace any values the base constructor assigned.
            TitleProperty = "InstallerTitle";
            SubtitleProperty = "Brand";
            OnlinePrivacyPolicyAddress = "https://vendor.example/legal-policies/privacy-policy/";
        }

    }
}
