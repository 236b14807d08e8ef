/*
 * Sets the bootstrapper's theme, embedded license document and online license address in its
 * constructor.
 */
using System;

namespace Qualefen.Toolbox.Generic.BootstrapperApplication
{
    public sealed class QualefenToolboxBootstrapper : Qualefen.BootstrapperApplication.Bootstrapper
    {
        public QualefenToolboxBootstrapper()
        {
            // Specify the theme name and license agreement to use for this
            // bootstrapper application.
            this.Theme = new Uri("/Qualefen.Toolbox.Generic.BootstrapperApplication;component/Theme.xaml",
                                 UriKind.Relative);

            // Both URIs point at resources compiled into this assembly, so renaming or moving
            // those files breaks loading.
            this.LicenseAgreement = new Uri(
                "/Qualefen.Toolbox.Generic.BootstrapperApplication;component/licence.rtf", UriKind.Relative);

            // Unlike the theme and license, this address is a plain string.
            this.OnlineLicenseAddress = "www.toolbox-vendor.example/toolbox-license";
        }
    }
}
