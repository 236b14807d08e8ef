/*
 * Merges a theme resource dictionary into the application's resources, but only in design mode; at
 * run time Load does nothing. The theme file name comes from ThemeLoader. The static m_themeUri
 * remembers the last merged URI, so repeated calls with the same theme add nothing and a new theme
 * replaces the old dictionary.
 */
using System;
using System.Linq;
using System.Windows;

namespace DordaVio.Icd.Controls
{
    public class ResourceLoader
    {
        #region Static fields

        /// <summary>
        /// Source of the dictionary merged last; null until the first design-time load.
        /// </summary>
        private static Uri m_themeUri;

        #endregion

        #region Public methods

        #region Load

        /// <summary>
        /// Loads this instance.
        /// </summary>
        public static void Load()
        {
            // NOTE: make sure you never set below resources more than once, even at design time.
            // This causes unexplainable WPF/Blend crashes after repeated use.
            if (DesignTimeHelpers.IsInDesignMode)
            {
                var themeUri = new Uri(ThemeLoader.GetThemeFileName(), UriKind.Absolute);
                // Uri equality compares values, so an unchanged theme name skips the reload.
                if (themeUri != m_themeUri)
                {
                    if (m_themeUri != null)
                    {
                        // Remove previous theme.
                        Unload(m_themeUri);
                    }

                    m_themeUri = themeUri;

                    Load(themeUri);
                }
            }
        }

        #endregion

        #endregion

        #region Private methods

        #region Load

        private static void Load(Uri uri)
        {
            var resourceDictionary = new ResourceDictionary { Source = uri };
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);
        }

        #endregion

        #region Unload

        private static void Unload(Uri uri)
        {
            var resources = Application.Current.Resources;
            var mergedDictionaries = Application.Current.Resources.MergedDictionaries;

            // Matches on the Source that Load gave the dictionary when creating it.
            var existing = mergedDictionaries.FirstOrDefault(rd => rd.Source == uri);
            if (existing != null)
            {
                Application.Current.Resources.MergedDictionaries.Remove(existing);
            }
        }

        #endregion

        #endregion
    }
}
