using System;
using System.Linq;
using System.Text;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Paths of the libraries folder under the roaming and local application data folders.
    /// </summary>
    static class ApplicationDataLocation
    {
        /// <summary>
        /// The location of the libraries relative to the application data folders.
        /// </summary>
        private const string m_librariesLocation = "\\Lorlaria Toolbox\\Advanced Math\\Libraries\\";

        /// <summary>
        /// Gets the Application Data directory.
        /// </summary>
        /// <value>The application data directory.</value>
        public static string ApplicationDataDirectory
        {
            get
            {
                // Result has the form "<roaming AppData>\Lorlaria Toolbox\Advanced
                // Math\Libraries\", always ending in a backslash.
                StringBuilder path = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                path.Append(m_librariesLocation);
                return path.ToString();
            }
        }

        /// <summary>
        /// Gets the Application Shadow directory.
        /// </summary>
        /// <value>The application shadow directory.</value>
        public static string ApplicationShadowDirectory
        {
            get
            {
                // Same subfolder under the local, non-roaming application data.
                StringBuilder path = new StringBuilder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                path.Append(m_librariesLocation);
                return path.ToString();
            }
        }
    }
}
