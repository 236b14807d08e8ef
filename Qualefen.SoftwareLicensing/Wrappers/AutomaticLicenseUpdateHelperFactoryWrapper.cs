/*
 * Factory that supplies AutomaticLicenseUpdateHelperWrapper instances through the
 * IAutomaticLicenseUpdateHelperFactory interface.
 */
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
     public class AutomaticLicenseUpdateHelperFactoryWrapper : IAutomaticLicenseUpdateHelperFactory
     {
          /// <summary>
          /// Each call returns a new instance, so callers never share one.
          /// </summary>
          public IAutomaticLicenseUpdateHelper Create() => new AutomaticLicenseUpdateHelperWrapper();
     }
}
