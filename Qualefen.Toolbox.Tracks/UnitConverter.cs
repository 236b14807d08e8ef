using System;

namespace Qualefen.Toolbox.Tracks
{
    /// <summary>
    /// Angle conversions used by the GPX distance and heading calculations.
    /// </summary>
    internal static class UnitConverter
    {
        public const double DegreesToRadians = Math.PI / 180.0;
        public const double RadiansToDegrees = 180.0 / Math.PI;
    }
}
