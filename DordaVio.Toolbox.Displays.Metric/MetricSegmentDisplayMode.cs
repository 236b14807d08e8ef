namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// The various display modes for <see cref="MetricSegmentsDisplay"/> and <see cref="SegmentsMetricsControl"/>.
    /// </summary>
    [System.Obsolete("Required for loading workbooks containing segments displays that were persisted before the enum was renamed to SegmentsMode.")]
    public enum MetricSegmentDisplayMode
    {
        /// <summary>
        /// Create straights when detecting lap segments.
        /// </summary>
        Straights,

        /// <summary>
        /// Create corners when detecting lap segments.
        /// </summary>
        Corners,

        /// <summary>
        /// Create both corners and straights.
        /// </summary>
        Both,
    }
}
