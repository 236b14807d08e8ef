using System;

namespace Qualefen.Toolbox.GM.BootstrapperApplication {

	/// <summary>
	/// Class that defines specific appearence and operations of the Toolbox when performing installation
	/// </summary>
	public sealed class GMToolboxBootstrapper : Qualefen.BootstrapperApplication.Bootstrapper {

		public GMToolboxBootstrapper() {
			// Pack URIs resolve only while the assembly keeps this name and Theme.xaml and
			// licence.rtf stay built into it as resources.
			this.Theme = new Uri(@"/Qualefen.Toolbox.GM.BootstrapperApplication;component/Theme.xaml", UriKind.Relative);
			this.LicenseAgreement = new Uri(@"/Qualefen.Toolbox.GM.BootstrapperApplication;component/licence.rtf", UriKind.Relative);
			this.OnlineLicenseAddress = "www.vendor.example/toolbox-license";
		}
	}
}
