/*
 * Each Create call returns a new AutomaticLicenseUpdateHelperWrapper, and all of them share the
 * one IC2VUploadService given to the constructor.
 */
using Qualefen.SoftwareLicensing.Interfaces;

namespace Qualefen.SoftwareLicensing.Wrappers
{
    public class AutomaticLicenseUpdateHelperFactory : IAutomaticLicenseUpdateHelperFactory
    {
        private readonly IC2VUploadService m_c2vUploadService;

        public AutomaticLicenseUpdateHelperFactory(IC2VUploadService c2vUploadService)
        {
            m_c2vUploadService = c2vUploadService;
        }

        public IAutomaticLicenseUpdateHelper Create()
        {
            return new AutomaticLicenseUpdateHelperWrapper(m_c2vUploadService);
        }
    }
}
