using System.Windows;

namespace DordaVio.Toolbox.Controls.Utility
{
    /// <summary>
    /// Prepares WPF for the plug-ins' windows and controls in a host that is not a WPF program.
    /// </summary>
    public static class ControlsInitializer
    {
        /// <summary>
        /// Makes sure the process has a WPF <see cref="Application"/>, which the native host does
        /// not create: component resources (pack URIs) and Application.Current rest on it. Once one
        /// exists, later calls do nothing.
        /// </summary>
        public static void Initialize()
        {
            if (Application.Current == null)
            {
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            }
        }
    }
}
