/*
 * Degree and radian conversion factors; e.g. 180 * DegreesToRadians gives Math.PI.
 */
using System;

namespace Qualefen.Infrastructure
{
    public static class MathConstants
    {
        public const double DegreesToRadians = Math.PI / 180.0;

        public const double RadiansToDegrees = 180.0 / Math.PI;
    }
}
