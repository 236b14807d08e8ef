namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// Defines the type of <see cref="TrackSegment"/> a segment represents.
    /// </summary>
    public enum TrackSegmentType
    {
        /// <summary>
        /// The track <see cref="TrackSegment"/> is a straight.
        /// </summary>
        Straight,
        /// <summary>
        /// The track <see cref="TrackSegment"/> is a corner.
        /// </summary>
        Corner
    }
}
