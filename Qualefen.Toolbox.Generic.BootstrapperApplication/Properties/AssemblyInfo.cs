using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// Burn's managed host creates the class this attribute names, in the assembly BootstrapperCore.config names.
[assembly: BootstrapperApplication(typeof(Qualefen.Toolbox.Generic.BootstrapperApplication.QualefenToolboxBootstrapper))]
