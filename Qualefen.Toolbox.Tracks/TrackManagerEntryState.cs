namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// Where a <see cref="TrackManagerEntry"/> stands in loading its track file.
    /// </summary>
    public enum TrackManagerEntryState
    {
        /// <summary>
        /// The file is known and its track is still being read.
        /// </summary>
        Loading,
        /// <summary>
        /// The track has been read and can be used.
        /// </summary>
        Available,
        /// <summary>
        /// The name the track views use for <see cref="Available"/>.
        /// </summary>
        Loaded = Available,
        /// <summary>
        /// The file could not be read as a track.
        /// </summary>
        Unavailable
    }
}
