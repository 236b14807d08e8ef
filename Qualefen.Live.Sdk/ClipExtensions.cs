/*
 * Two mirror-image extension methods copy every clip field one to one between the SDK's Clip and
 * the service's ClipDataContract. The receiver type decides which one runs, so clip.Translate()
 * builds the upload body and dataContract.Translate() rebuilds the stored clip from the answer.
 * Nothing is checked or converted except Duration.
 */
using System;
using Qualefen.Live.Contracts.V1;

namespace Qualefen.Live.Sdk
{
    /// <summary>
    /// Copies clips between the SDK model and the service's data contract; the duration travels as
    /// ticks.
    /// </summary>
    internal static class ClipExtensions
    {
        /// <summary>
        /// A null clip throws NullReferenceException on its first property read, which is why
        /// Service.UploadClipAsync checks for null first.
        /// </summary>
        public static ClipDataContract Translate(this Clip clip)
        {
            // A field added to Clip or ClipDataContract must be copied here and in the reverse
            // method, or it is silently lost in that direction.
            return new ClipDataContract
            {
                PublicID = clip.PublicID,
                TimeRecorded = clip.TimeRecorded,
                Location = clip.Location,
                VideoID = clip.VideoID,
                IsFullLap = clip.IsFullLap,
                DurationTicks = clip.Duration.Ticks,
                SouthLatitudeDegrees = clip.SouthLatitudeDegrees,
                WestLongitudeDegrees = clip.WestLongitudeDegrees,
                NorthLatitudeDegrees = clip.NorthLatitudeDegrees,
                EastLongitudeDegrees = clip.EastLongitudeDegrees,
                StartingAltitudeSi = clip.StartingAltitudeSi,
                MaxSpeedSi = clip.MaxSpeedSi,
                MaxAbsLatAccelSi = clip.MaxAbsLatAccelSi,
                ProportionTimeOnBrakesSi = clip.ProportionTimeOnBrakesSi,
                ProportionTimeOnThrottleSi = clip.ProportionTimeOnThrottleSi
            };
        }

        public static Clip Translate(this ClipDataContract dataContract)
        {
            // Ticks keep a TimeSpan exactly: 1 min 23.456 s is 834,560,000 ticks and comes back
            // unchanged.
            return new Clip
            {
                PublicID = dataContract.PublicID,
                TimeRecorded = dataContract.TimeRecorded,
                Location = dataContract.Location,
                VideoID = dataContract.VideoID,
                IsFullLap = dataContract.IsFullLap,
                Duration = TimeSpan.FromTicks(dataContract.DurationTicks),
                SouthLatitudeDegrees = dataContract.SouthLatitudeDegrees,
                WestLongitudeDegrees = dataContract.WestLongitudeDegrees,
                NorthLatitudeDegrees = dataContract.NorthLatitudeDegrees,
                EastLongitudeDegrees = dataContract.EastLongitudeDegrees,
                StartingAltitudeSi = dataContract.StartingAltitudeSi,
                MaxSpeedSi = dataContract.MaxSpeedSi,
                MaxAbsLatAccelSi = dataContract.MaxAbsLatAccelSi,
                ProportionTimeOnBrakesSi = dataContract.ProportionTimeOnBrakesSi,
                ProportionTimeOnThrottleSi = dataContract.ProportionTimeOnThrottleSi
            };
        }
    }
}
