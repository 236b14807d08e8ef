/*
 * Starts each bootstrapper edition the way Burn's managed host does, in a separate application
 * domain. The domain uses the test output folder as its base, and its configuration file is the
 * BootstrapperCore.config in a subfolder named after the edition's assembly. A HostProbe is
 * created inside that domain and calls BootstrapperApplicationFactory there. Only the full name of
 * the created application's type comes back. The domain is unloaded whether or not the assertion
 * passes.
 */
using System;
using System.IO;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Xunit;

namespace Bootstrapper.Tests
{
    /// <summary>
    /// Burn's managed host starts a bootstrapper application by creating an application domain
    /// whose configuration file is the BootstrapperCore.config shipped beside the assembly, and
    /// asking BootstrapperCore's factory there for the class the assembly's attribute names.
    /// </summary>
    public class BurnHostTests
    {
        [Theory]
        [InlineData("DordaVio.Toolbox.BootstrapperApplication", "DordaVio.Toolbox.BootstrapperApplication.ToolboxBootstrapper")]
        [InlineData("Qualefen.Toolbox.Generic.BootstrapperApplication", "Qualefen.Toolbox.Generic.BootstrapperApplication.QualefenToolboxBootstrapper")]
        [InlineData("Qualefen.Toolbox.GM.BootstrapperApplication", "Qualefen.Toolbox.GM.BootstrapperApplication.GMToolboxBootstrapper")]
        [InlineData("Qualefen.SoftwareLicensing.BootstrapperApplication", "Qualefen.SoftwareLicensing.BootstrapperApplication.SoftwareLicensingBootstrapper")]
        [InlineData("DordaVio.Toolbox.TelemetryConverter.BootstrapperApplication", "DordaVio.Toolbox.TelemetryConverter.BootstrapperApplication.ToolboxTelemetryConverterBootstrapper")]
        public void HostCreatesTheEditionItsConfigNames(string assemblyName, string expectedType)
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            AppDomainSetup setup = new AppDomainSetup
            {
                ApplicationBase = baseDirectory,
                ConfigurationFile = Path.Combine(baseDirectory, assemblyName, "BootstrapperCore.config"),
            };
            AppDomain domain = AppDomain.CreateDomain(assemblyName, null, setup);
            try
            {
                // HostProbe derives from MarshalByRefObject, so CreateApplication runs in the new
                // domain and reads that domain's configuration. Only the returned string crosses
                // back.
                HostProbe probe = (HostProbe)domain.CreateInstanceAndUnwrap(typeof(HostProbe).Assembly.FullName, typeof(HostProbe).FullName);
                Assert.Equal(expectedType, probe.CreateApplication());
            }
            finally
            {
                // Unloading in finally frees the domain even when the assertion throws.
                AppDomain.Unload(domain);
            }
        }

        public sealed class HostProbe : MarshalByRefObject
        {
            public string CreateApplication()
            {
                // The factory is given a null engine and a default command. Only the type of what
                // it returns is checked.
                Command command = default(Command);
                return new BootstrapperApplicationFactory().Create(null, ref command).GetType().FullName;
            }
        }
    }
}
