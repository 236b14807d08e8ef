using System;
using System.Diagnostics;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// OutingInfo
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{OutingName}")]
    public class OutingInfo
    {
        /// <summary>
        /// Outing name
        /// </summary>
        public string OutingName { get; set; }

        /// <summary>
        /// Outing date
        /// </summary>
        public string OutingDate { get; set; }

        /// <summary>
        /// File, last opened date
        /// </summary>
        public DateTime FileLastOpenedDate { get; set; }

        /// <summary>
        /// File location
        /// </summary>
        public string FileLocation { get; set; }

        /// <summary>
        /// Is favorite
        /// </summary>
        public bool IsFavorite { get; set; }
    }
}
