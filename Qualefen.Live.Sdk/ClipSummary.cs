using System;

namespace Qualefen.Live.Sdk
{
    /// <summary>
    /// A clip as listed by the service: where and when it was recorded and the video it shows.
    /// </summary>
    public class ClipSummary
    {
        #region Properties

        /// <summary>
        /// Given by the service when the clip is uploaded; it names the clip's public page.
        /// </summary>
        public string PublicID { get; set; }

        public DateTimeOffset TimeRecorded { get; set; }

        public string Location { get; set; }

        public string VideoID { get; set; }

        #endregion

        #region Constructors

        public ClipSummary() { }

        #endregion
    }
}
