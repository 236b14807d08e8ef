using System;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    /// <summary>
    /// Defines the direction or directions a map operates in.
    /// </summary>
    [Flags]
    public enum MapDirection
    {
        /// <summary>
        /// Defines an invalid map direction.
        /// </summary>
        Invalid = 0x00000000,
        /// <summary>
        /// Defines a map that is driven clockwise.
        /// </summary>
        Clockwise = 0x00000001,
        /// <summary>
        /// Defines a map that is driven anticlockwise.
        /// </summary>
        Anticlockwise = 0x00000002,
        /// <summary>
        /// Defines a map that can be driven in both a clockwise or anticlockwise direction.
        /// </summary>
        Both = 0x00000003
    }
}
