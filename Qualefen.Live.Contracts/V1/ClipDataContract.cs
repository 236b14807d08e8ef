/*
 * Defines two clip shapes: a summary with an identifier, recording time, location and video ID,
 * and a full record that extends it with lap, duration, bounding-box and peak or proportion
 * figures.
 */
using System;

namespace Qualefen.Live.Contracts.V1
{
    public class ClipSummaryDataContract
    {
        public string PublicID { get; set; }
        /// <summary>
        /// DateTimeOffset keeps the UTC offset along with the recorded time.
        /// </summary>
        public DateTimeOffset TimeRecorded { get; set; }
        public string Location { get; set; }
        public string VideoID { get; set; }
    }

    public class ClipDataContract : ClipSummaryDataContract
    {
        public bool IsFullLap { get; set; }
        /// <summary>
        /// Duration is held as a raw tick count, not as a TimeSpan.
        /// </summary>
        public Int64 DurationTicks { get; set; }
        /// <summary>
        /// The next four fields give the south, west, north and east edges in degrees.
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
    }
}
