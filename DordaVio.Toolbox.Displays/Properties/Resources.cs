// The texts and images of this assembly's trees and tool bars: the texts come from
// Properties/Resources.resx, the images are embedded as DordaVio.Toolbox.Displays.Resources.*.png.
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace DordaVio.Toolbox.Displays.Properties
{
    /// <summary>
    /// Gives each text and image of the assembly a property. Texts are looked up again on every
    /// read, so a change of Culture applies from the next read on.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // The manager is built on the first read and reused after that, so the assembly's
                // resources are opened only when a text is first needed.
                if (s_resourceManager == null)
                {
                    s_resourceManager = new ResourceManager("DordaVio.Toolbox.Displays.Properties.Resources", typeof(Resources).Assembly);
                }
                return s_resourceManager;
            }
        }

        /// <summary>
        /// A null Culture makes ResourceManager.GetString use the current UI culture.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        private static string GetString(string name)
        {
            // ResourceManager.GetString returns null for a name the resources do not hold, so a
            // missing entry reads as null, not as an exception.
            return ResourceManager.GetString(name, Culture);
        }

        /// <summary>"All {0}"</summary>
        internal static string AllX { get { return GetString("AllX"); } }
        /// <summary>"Available {0}"</summary>
        internal static string AvailableX { get { return GetString("AvailableX"); } }
        /// <summary>"Channels"</summary>
        internal static string Channels { get { return GetString("Channels"); } }
        /// <summary>"Displayed {0}"</summary>
        internal static string DisplayedX { get { return GetString("DisplayedX"); } }
        /// <summary>"Matching {0}"</summary>
        internal static string MatchingX { get { return GetString("MatchingX"); } }
        /// <summary>"Metrics"</summary>
        internal static string Metrics { get { return GetString("Metrics"); } }
        /// <summary>"No Display"</summary>
        internal static string NoDisplay { get { return GetString("NoDisplay"); } }
        /// <summary>"No Displayed {0}"</summary>
        internal static string NoDisplayedX { get { return GetString("NoDisplayedX"); } }
        /// <summary>"No Matching {0}"</summary>
        internal static string NoMatchingX { get { return GetString("NoMatchingX"); } }
        /// <summary>"No Task"</summary>
        internal static string NoTask { get { return GetString("NoTask"); } }
        /// <summary>"No {0}"</summary>
        internal static string NoX { get { return GetString("NoX"); } }
        /// <summary>"Selected {0}"</summary>
        internal static string SelectedX { get { return GetString("SelectedX"); } }

        /// <summary>
        /// Each read loads a new Bitmap from the embedded stream named after
        /// BaseConfigurationPageTree's namespace plus the given name, so every call returns a
        /// separate image that the caller owns and should dispose.
        /// </summary>
        internal static Bitmap MoveDown { get { return new Bitmap(typeof(BaseConfigurationPageTree), "Resources.MoveDown.png"); } }
        internal static Bitmap MoveUp { get { return new Bitmap(typeof(BaseConfigurationPageTree), "Resources.MoveUp.png"); } }
        internal static Bitmap SortAscending { get { return new Bitmap(typeof(BaseConfigurationPageTree), "Resources.SortAscending.png"); } }
        internal static Bitmap SortDescending { get { return new Bitmap(typeof(BaseConfigurationPageTree), "Resources.SortDescending.png"); } }
    }
}
