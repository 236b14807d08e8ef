using System.Diagnostics;
using System.Reflection;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Maintains container version information.
    /// </summary>
    public sealed class VersionInformation
    {
        /// <summary>
        /// Gets version information about installed binaries.
        /// </summary>
        /// <returns><see cref="FileVersionInfo"/>.</returns>
        public static unsafe FileVersionInfo GetVersionInformation()
        {
            FileVersionInfo version = null;

            // The native call returns a path as a null-terminated wide string, or null when none
            // is available.
            char* result = global::Module1.sb();
            
            if (result != null)
            {
                // The string is copied into managed memory before the native buffer is released,
                // so the pointer must not be used after the next line.
                version = FileVersionInfo.GetVersionInfo(new string(result));
                // The native buffer is released only when it was non-null; a null result returns
                // null, which FormatVersion formats as an empty string.
                global::Module1.lp((void*)result);
            }

            return version;
        }

        /// <summary>
        /// Gets version information about the API binary.
        /// </summary>
        /// <returns><see cref="FileVersionInfo"/>.</returns>
        public static FileVersionInfo GetAPIVersionInformation()
        {
            // Reads the file version of the assembly holding this code, not the calling
            // application.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Gets formatted version information about installed binaries.
        /// </summary>
        /// <returns>Formatted version information string.</returns>
        public static string GetFormattedVersionInformation()
        {
            return FormatVersion(GetVersionInformation());
        }

        /// <summary>
        /// Gets formatted version information about the API binary.
        /// </summary>
        /// <returns>Formatted version information string.</returns>
        public static string GetFormattedAPIVersionInformation()
        {
            return FormatVersion(GetAPIVersionInformation());
        }

        private static string FormatVersion(FileVersionInfo versionInfo)
        {
            if (versionInfo == null)
            {
                return string.Empty;
            }

            // Product name followed by the four product version parts, for example major 2, minor
            // 1, build 0, private 5.
            return string.Format("{0} {1}", versionInfo.ProductName, VersionInfoHelper.FormatFullVersionNumber(
                versionInfo.ProductMajorPart, versionInfo.ProductMinorPart, versionInfo.ProductBuildPart, versionInfo.ProductPrivatePart));
        }
    }
}
