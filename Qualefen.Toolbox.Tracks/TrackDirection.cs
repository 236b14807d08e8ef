using System;

namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// Describes the direction of a <see cref="Track"/>.
    /// </summary>
    [Flags]
    public enum TrackDirection
    {
        /// <summary>
        /// Indicates an invalid track direction.
        /// </summary>
        Invalid = 0x00000000,
        /// <summary>
        /// No direction: the name the map conversions use for <see cref="Invalid"/>.
        /// </summary>
        None = Invalid,
        /// <summary>
        /// The track is built for clockwise direction.
        /// </summary>
        Clockwise = 0x00000001,
        /// <summary>
        /// The track is built for anticlockwise direction.
        /// </summary>
        Anticlockwise = 0x00000002,
        /// <summary>
        /// The track can be driven in both directions.
        /// </summary>
        Both = 0x00000003
    }
}
