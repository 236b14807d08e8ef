/*
 * LibraryProperties holds a library source path and whether that library is used. The
 * parameterless constructor sets Use to true, and ShadowSource derives a second path from Source.
 */
using System;

namespace DordaVio.Toolbox.AdvancedMath
{
    [Serializable()]
    [System.Diagnostics.DebuggerDisplay("{Source} ({Use})")]
    public sealed class LibraryProperties
    {
        public LibraryProperties()
        { 
            Use = true;
        }

        public LibraryProperties(string source, bool use)
        {
            this.Source = source;
            this.Use = use;
        }

        public string Source { get; set; }

        public string ShadowSource
        {
            // Every occurrence of the application data directory text in Source is replaced by the
            // shadow directory. For example, "<data>\x.lib" becomes "<shadow>\x.lib". A Source
            // that does not contain it comes back unchanged, and a null Source throws.
            get { return this.Source.Replace(ApplicationDataLocation.ApplicationDataDirectory, ApplicationDataLocation.ApplicationShadowDirectory); }
        }

        public bool Use { get; set; }
    }
}
