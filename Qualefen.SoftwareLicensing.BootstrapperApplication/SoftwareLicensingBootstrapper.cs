namespace Qualefen.SoftwareLicensing.BootstrapperApplication
{
    /// <summary>
    /// Bootstrapper application for software licensing; all behaviour comes from the base class.
    /// </summary>
    public sealed class SoftwareLicensingBootstrapper : Qualefen.BootstrapperApplication.Bootstrapper 
    {
        /// <summary>
        /// Constructor(s)
        /// </summary>
        public SoftwareLicensingBootstrapper()
        {
        }
    }
}
