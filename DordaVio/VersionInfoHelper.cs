/*****************************************************
/// <summary>
/// Provides version and other information about the application
/// </summary>
*****************************************************/

using System;
using System.Globalization;
using System.Reflection;
using System.Linq;

namespace DordaVio
{
    /// <summary>
    /// Version information helper methods
    /// </summary>
    public static class VersionInfoHelper
    {
        public static void GetAppVersionInfo(out string title, out string shortVersion, out string fullVersion, out string copyright)
        {
            Assembly thisAssembly = Assembly.GetEntryAssembly();

            if (thisAssembly != null)
                GetVersionInfo(Assembly.GetEntryAssembly(), out title, out shortVersion, out fullVersion, out copyright, false);
            else
            {
                title = "";
                shortVersion = "";
                fullVersion = "";
                copyright = "";
            }
        }

        /// <summary>
        /// Same as the overload above, but passes includeProductState through, so fullVersion can
        /// carry the text found in parentheses in the product attribute.
        /// </summary>
        public static void GetAppVersionInfo(out string title, out string shortVersion, out string fullVersion, out string copyright, bool includeProductState)
        {
            Assembly thisAssembly = Assembly.GetEntryAssembly();

            if (thisAssembly != null)
                GetVersionInfo(Assembly.GetEntryAssembly(), out title, out shortVersion, out fullVersion, out copyright, includeProductState);
            else
            {
                title = "";
                shortVersion = "";
                fullVersion = "";
                copyright = "";
            }
        }

        /// <summary>
        /// GetExecutingAssembly is the assembly that holds this helper, so these overloads describe
        /// the library itself, not the application that calls them.
        /// </summary>
        public static void GetAssemblyVersionInfo(out string title, out string shortVersion, out string fullVersion, out string copyright)
        {
            VersionInfoHelper.GetVersionInfo(Assembly.GetExecutingAssembly(), out title, out shortVersion, out fullVersion, out copyright, false);
        }

        public static void GetAssemblyVersionInfo(out string title, out string shortVersion, out string fullVersion, out string copyright, bool includeProductState)
        {
            VersionInfoHelper.GetVersionInfo(Assembly.GetExecutingAssembly(), out title, out shortVersion, out fullVersion, out copyright, includeProductState);
        }

        /// <summary>
        /// Forwards with includeProductState false, so fullVersion never shows a product state.
        /// </summary>
        public static void GetVersionInfo(Assembly assembly, out string title, out string shortVersion, out string fullVersion, out string copyright)
        {
            GetVersionInfo(assembly, out title, out shortVersion, out fullVersion, out copyright, false);
        }

        public static void GetVersionInfo(Assembly assembly, out string title, out string shortVersion, out string fullVersion, out string copyright, bool includeProductState)
        {
            // get the assembly name info
            AssemblyName assemblyName = assembly.GetName();

            // defaults
            title = "Application";
            copyright = "Copyright";

            // set by the custom attributes (title and copyright)
            string productState = null;

            // get any custom attributes from the assembly, which can
            // have the title and copyright
            object[] attributes = assembly.GetCustomAttributes(false);

            // When several attributes of one kind are present, the one met last in this loop wins.
            foreach (object attribute in attributes)
            {
                if (attribute is AssemblyTitleAttribute)
                    title = ((AssemblyTitleAttribute)attribute).Title;
                else if (attribute is AssemblyCopyrightAttribute)
                    copyright = ((AssemblyCopyrightAttribute)attribute).Copyright;
                else if (attribute is AssemblyProductAttribute)
                {
                    if (includeProductState)
                    {
                        // Splitting on both parentheses makes the last non-empty piece the product
                        // state: "Widget (Beta 2)" gives "Widget ", "Beta 2" and "", so the state
                        // is "Beta 2"; a product with no parentheses gives one piece and leaves
                        // the state null.
                        var productPieces = ((AssemblyProductAttribute)attribute).Product.Split('(', ')');

                        if (productPieces.Length > 1)
                            productState = productPieces.Last(s => !string.IsNullOrEmpty(s));
                    }
                }
            }

            // build the version strings that we are going to output
            shortVersion = String.Format(CultureInfo.InvariantCulture, "{0}.{1}", assemblyName.Version.Major, assemblyName.Version.Minor);
            fullVersion = FormatVersionNumber(assemblyName.Version.Major, assemblyName.Version.Minor, assemblyName.Version.Build, assemblyName.Version.Revision, productState, true, false);
        }

        public static void GetVersion(Assembly assembly, out Version version, out bool isBeta)
        {
            // get the assembly name info
            AssemblyName assemblyName = assembly.GetName();

            version = assemblyName.Version;
            isBeta = false;

            // detect beta status (for revision = 0)
            if (version.Revision == 0)
            {
                // get the product attribute from the assembly, which can
                // hold the product state
                Object[] productAttributes = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                // FirstOrDefault leaves null when the assembly has no product attribute, and
                // isBeta then stays false.
                AssemblyProductAttribute productAttribute = productAttributes.FirstOrDefault() as AssemblyProductAttribute;

                if (productAttribute != null && productAttribute.Product != null)
                    isBeta = productAttribute.Product.EndsWith(")");
            }
        }

        public static void GetAppVersion(out Version version, out bool isBeta)
        {
            Assembly thisAssembly = Assembly.GetEntryAssembly();
            VersionInfoHelper.GetVersion(thisAssembly, out version, out isBeta);
        }

        /// <summary>
        /// Always includes the "Version" prefix and the build; for example 4, 2, 100, 3 gives
        /// "Version 4.2 (Build 100 - Update 3)".
        /// </summary>
        public static string FormatFullVersionNumber(int major, int minor, int build, int serviceRelease)
        {
            return FormatVersionNumber(major, minor, build, serviceRelease, null, true, false);
        }

        public static string FormatFullVersionNumber(int major, int minor, int build, int serviceRelease, string productState)
        {
            return FormatVersionNumber(major, minor, build, serviceRelease, productState, true, false);
        }

        /// <summary>
        /// The cases are tried in a fixed order. majorMinorOnly wins over everything, then a
        /// non-empty productState, which drops the revision, then a non-zero revision shown as an
        /// update, and otherwise only the build. With 4, 2, 100, 3 and state "Beta" the result is
        /// "Version 4.2 (Build 100) (Beta)". Digits are formatted with the current culture, unlike
        /// shortVersion in GetVersionInfo.
        /// </summary>
        public static string FormatVersionNumber(int major, int minor, int build, int revision, string productState, bool includeVersionStringPrefix, bool majorMinorOnly)
        {
            string versionString;

            // check if we are displaying the short version
            if (majorMinorOnly)
                versionString = includeVersionStringPrefix ? String.Format(CultureInfo.CurrentCulture, "Version {0}.{1}", major, minor) : String.Format(CultureInfo.CurrentCulture, "{0}.{1}", major, minor);
            else
            {
                // check if we are a beta release of the product
                if (!String.IsNullOrEmpty(productState))
                    versionString = includeVersionStringPrefix ? String.Format(CultureInfo.CurrentCulture, "Version {0}.{1} (Build {2}) ({3})", major, minor, build, productState) : String.Format(CultureInfo.CurrentCulture, "{0}.{1} (Build {2}) ({3})", major, minor, build, productState);
                else if (revision != 0)
                    versionString = includeVersionStringPrefix ? String.Format(CultureInfo.CurrentCulture, "Version {0}.{1} (Build {2} - Update {3})", major, minor, build, revision) : String.Format(CultureInfo.CurrentCulture, "{0}.{1} (Build {2} - Update {3})", major, minor, build, revision);
                else
                    versionString = includeVersionStringPrefix ? String.Format(CultureInfo.CurrentCulture, "Version {0}.{1} (Build {2})", major, minor, build) : String.Format(CultureInfo.CurrentCulture, "{0}.{1} (Build {2})", major, minor, build);
            }

            return versionString;
        }
    }
}
