/*
 * Defines timed performance metrics, each a fastest-sequence scalar measured against one speed or
 * distance threshold, plus the event set those metrics read. Every metric method goes through
 * CreateMetric, which looks up the events stored under the shared "Performance marker" name.
 * PerformanceMarkerEventSet is registered under that same name and builds markers from the Speed
 * and Outing Distance channels. That one constant links the producer to its consumers, and both
 * sides use the same static threshold instances.
 */
using System.Collections.Generic;
using Qualefen.Toolbox.Analysis;
using DordaVio;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.AnalysisTool
{
    class PerformanceTiming
    {
        /// <summary>
        /// Shared key: the EventSetInfo on PerformanceMarkerEventSet and the lookup in CreateMetric
        /// both use it, so renaming it changes both sides together.
        /// </summary>
        private const string PerformanceMarkersEventName = "Performance marker";
        private const string ZeroSixtyMphMetricName = "0-60 mph";
        private const string ZeroOneHundredMphMetricName = "0-100 mph";
        private const string ZeroOneHundredZeroMphMetricName = "0-100-0 mph";
        private const string EighthMileMetricName = "⅛ mile";
        private const string QuarterMileMetricName = "¼ mile";
        private const string ZeroOneHundredKphMetricName = "0-100 kph";
        private const string ZeroTwoHundredKphMetricName = "0-200 kph";
        private const string ZeroTwoHundredZeroKphMetricName = "0-200-0 kph";
        private const string TwoHundredMetresMetricName = "200 m";
        private const string FourHundredMetresMetricName = "400 m";

        #region Member Fields
        /// <summary>
        /// Zero velocity, used only as the halt threshold for the marker event set.
        /// </summary>
        private static readonly SiValue Stopped = new SiValue(Quantity.Velocity, Unit.Mps, 0);
        private static readonly SiValue SixtyMph = new SiValue(Quantity.Velocity, Unit.Mph, 60);
        private static readonly SiValue OneHundredMph = new SiValue(Quantity.Velocity, Unit.Mph, 100);
        /// <summary>
        /// One eighth of a mile is about 201.2 m, so it sits just above TwoHundredMetre.
        /// </summary>
        private static readonly SiValue EighthMile = new SiValue(Quantity.Distance, Unit.Mile, 1.0 / 8);
        private static readonly SiValue QuarterMile = new SiValue(Quantity.Distance, Unit.Mile, 0.25);
        private static readonly SiValue OneHundredKph = new SiValue(Quantity.Velocity, Unit.Kph, 100);
        private static readonly SiValue TwoHundredKph = new SiValue(Quantity.Velocity, Unit.Kph, 200);
        private static readonly SiValue TwoHundredMetre = new SiValue(Quantity.Distance, Unit.Metre, 200);
        private static readonly SiValue FourHundredMetre = new SiValue(Quantity.Distance, Unit.Metre, 400);
        #endregion

        /// <summary>
        /// Each MetricInfo takes this file's metric-name constant and a label, and reports a time
        /// in seconds; the trailing 2 is the same on every metric.
        /// </summary>
        [MetricInfo(ZeroSixtyMphMetricName,
            "0-60 mph time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar ZeroSixtyMph()
        {
            return CreateMetric(SixtyMph, false);
        }

        [MetricInfo(ZeroOneHundredMphMetricName,
            "0-100 mph time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar ZeroHundredMph()
        {
            return CreateMetric(OneHundredMph, false);
        }

        [MetricInfo(ZeroOneHundredZeroMphMetricName,
            "0-100-0 mphtime",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar ZeroHundredZeroMph()
        {
            // Passing true for includeHalt happens only here and in Zero200ZeroKph; every other
            // metric passes false.
            return CreateMetric(OneHundredMph, true);
        }

        [MetricInfo(EighthMileMetricName,
            "⅛ mile time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar EigthMileTime()
        {
            return CreateMetric(EighthMile, false);
        }

        [MetricInfo(QuarterMileMetricName,
            "¼ mile time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar QuarterMileTime()
        {
            return CreateMetric(QuarterMile, false);
        }

        [MetricInfo(ZeroOneHundredKphMetricName,
            "0-100 kph time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar Zero100Kph()
        {
            return CreateMetric(OneHundredKph, false);
        }

        [MetricInfo(ZeroTwoHundredKphMetricName,
            "0-200 kph time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar Zero200Kph()
        {
            return CreateMetric(TwoHundredKph, false);
        }

        [MetricInfo(ZeroTwoHundredZeroKphMetricName,
            "0-200-0 kph time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar Zero200ZeroKph()
        {
            return CreateMetric(TwoHundredKph, true);
        }

        [MetricInfo(TwoHundredMetresMetricName,
            "200 m time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar TwoHundredMetreTime()
        {
            return CreateMetric(TwoHundredMetre, false);
        }

        [MetricInfo(FourHundredMetresMetricName,
            "400 m time",
            Quantity.Time,
            Unit.Second,
            2)]
        public static Scalar FourHundredMetreTime()
        {
            return CreateMetric(FourHundredMetre, false);
        }

        /// <summary>
        /// Wraps FastestSequence over the marker events, handing on the threshold and halt flag
        /// unchanged; each caller passes one of the static instances that PerformanceMarkerEventSet
        /// also lists.
        /// </summary>
        private static Scalar CreateMetric(SiValue threshold, bool includeHalt)
        {
            return new FastestSequence(EventSet.GetEvents(PerformanceMarkersEventName), threshold, includeHalt);
        }

        [EventSetInfo(PerformanceMarkersEventName)]
        public static EventSet PerformanceMarkerEventSet()
        {
            // Channels are fetched by name with the quantity each is expected to carry: velocity
            // for speed, distance for outing distance.
            var speed = Channel.GetChannel("Speed", Quantity.Velocity);
            var outingDistance = Channel.GetChannel("Outing Distance", Quantity.Distance);

            var haltThreshold = Stopped;
            // Listed by ascending speed: 60 mph ≈ 26.8 m/s, 100 kph ≈ 27.8 m/s, 100 mph ≈ 44.7
            // m/s, 200 kph ≈ 55.6 m/s.
            var accelerationThresholds = new List<SiValue>
            {
                SixtyMph, OneHundredKph, OneHundredMph, TwoHundredKph
            };
            // Also ascending: 200 m, ⅛ mile ≈ 201.2 m, 400 m, ¼ mile ≈ 402.3 m. Together with the
            // speed list, this covers every threshold passed to CreateMetric.
            var distanceThresholds = new List<SiValue>
            {
                TwoHundredMetre, EighthMile, FourHundredMetre, QuarterMile
            };
            // The event set is registered under the same name CreateMetric queries, which is how
            // the metrics find these markers.
            return new PerformanceMarkers(PerformanceMarkersEventName, speed, outingDistance, haltThreshold, accelerationThresholds, distanceThresholds);
        }
    }
}
