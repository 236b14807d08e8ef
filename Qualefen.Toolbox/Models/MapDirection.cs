namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// Describes the direction that a track takes.
    /// </summary>
    /// <remarks>
    /// This is treated as a flag enum as a track could include Clockwise and Anticlockwise,
    /// if it is designed to be used in both directions.
    /// </remarks>
    [System.Flags]
    public enum MapDirection
    {
        /// <summary>
        /// Not a valid value.
        /// </summary>
        /// <remarks>
        /// Used to indicate circumstances when there is not yet valid information.
        /// </remarks>
        Invalid = 0,

        /// <summary>
        /// The track is intended for use in a clockwise direction.
        /// </summary>
        Clockwise = 0x0001,

        /// <summary>
        /// The track is intended for use in a anticlockwise direction.
        /// </summary>
        Anticlockwise = 0x0002,

        /// <summary>
        /// Shortcut to the common case of both directions.
        /// </summary>
        Both = Clockwise | Anticlockwise
    }
}
