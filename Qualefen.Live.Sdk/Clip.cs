/*
 * Holds per-clip figures on top of the inherited ClipSummary fields: duration, whether it is a
 * full lap, a latitude/longitude bounding box, starting altitude, and peak speed, lateral
 * acceleration and pedal-time figures.
 */
using System;

namespace Qualefen.Live.Sdk
{
    public class Clip : ClipSummary
    {
        #region Properties

        public bool IsFullLap { get; set; }

        public TimeSpan Duration { get; set; }
        
        /// <summary>
        /// These four edge values together form the clip's geographic bounding box.
        /// </summary>
        public double SouthLatitudeDegrees { get; set; }

        public double WestLongitudeDegrees { get; set; }

        public double NorthLatitudeDegrees { get; set; }

        public double EastLongitudeDegrees { get; set; }

        public double StartingAltitudeSi { get; set; }

        public double MaxSpeedSi { get; set; }

        public double MaxAbsLatAccelSi { get; set; }

        public double ProportionTimeOnBrakesSi { get; set; }

        public double ProportionTimeOnThrottleSi { get; set; }

        #endregion

        #region Constructors

        public Clip() { }

        #endregion
    }
}
