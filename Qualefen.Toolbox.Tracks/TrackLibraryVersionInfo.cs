using System;

namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// This class stores version information about we need to get an up to date version of the track library
    /// eg. Minmum toolbox version and downlod url
    /// </summary> 
    public class TrackLibraryVersionInfo
    {
        /// <summary>
        /// An integer library version, separate from MinimumToolboxVersion, which is compared as a
        /// dotted version.
        /// </summary>
        public int     Version                { get; set; }
        public Version MinimumToolboxVersion  { get; set; }
        public string  DownloadUrl            { get; set; }
    }
}
