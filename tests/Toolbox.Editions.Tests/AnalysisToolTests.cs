/*
 * Tests the channels and scalars of ConsumerMath, PerformanceMarkers with FastestSequence, and
 * AdjustDistance, each over an outing read from a small text file. The static constructor puts a
 * ChannelAliasResolver into a Unity container and sets it as PrismUnityContainer.Instance before
 * any test runs. Alias lookups in every test therefore go through it. Lap writes the file and
 * loads it into a data selection of a new HostADM task. At and Value attach a channel or scalar to
 * that selection and read one value from it, giving NaN when the read fails.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox;
using Qualefen.Toolbox.AnalysisTool;
using Qualefen.Toolbox.Infrastructure;
using Xunit;

namespace Toolbox.Editions.Tests
{
    /// <summary>
    /// The Consumer Data Analysis tool's channels, event sets and metrics over an outing of the
    /// analysis host stand-in; channel aliases come from the program's container as in the app.
    /// </summary>
    public class AnalysisToolTests
    {
        /// <summary>
        /// A static constructor runs once, before the class is first used, so every test sees the
        /// same resolver and the metric unit scheme.
        /// </summary>
        static AnalysisToolTests()
        {
            var container = new UnityContainer();
            var resolver = new ChannelAliasResolver { UnitSchemeManager = new UnitSchemeManager { UnitScheme = UnitScheme.Metric } };
            // "Lateral G" and "Raw Heading" are logged as LatG and Hdg; the "Speed" alias names a
            // channel of another quantity, so the plain name is looked up instead.
            resolver.Add("Lateral G", new ChannelDisplayProperties("Lateral G", "LatG", Quantity.Acceleration, Unit.g, Unit.g, Unit.g, 1, Color.Blue));
            resolver.Add("Raw Heading", new ChannelDisplayProperties("Raw Heading", "Hdg", Quantity.Angle, Unit.Radian, Unit.Radian, Unit.Radian, 1, Color.Blue));
            resolver.Add("Speed", new ChannelDisplayProperties("Speed", "Spd", Quantity.Length, Unit.Metre, Unit.Metre, Unit.Metre, 1, Color.Blue));
            container.RegisterInstance(resolver);
            PrismUnityContainer.Instance = container;
        }

        /// <summary>
        /// The file starts with "time" and the header, then one row per sample: seconds, then one
        /// value per header column. For example, Lap("Speed[m/s]", "0 10", "1 10") holds 10 m/s at
        /// 0 s and at 1 s.
        /// </summary>
        internal static DataSelection Lap(string header, params string[] rows)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllText(path, "time " + header + Environment.NewLine + string.Join(Environment.NewLine, rows) + Environment.NewLine);
            DataSelection dataSelection = new HostADM().Tasks.AddNew().AddDataSelection();
            dataSelection.Outing = new HostOutingFactory().GetOuting(path);
            return dataSelection;
        }

        private static double At(Channel channel, DataSelection lap, double seconds)
        {
            channel.DataSelection = lap;
            double value = double.NaN;
            // Times are seconds from the lap's start. The value is only used when GetValueAtTime
            // reports success.
            return channel.GetValueAtTime(lap.StartTime + Time.FromSeconds(seconds), ref value) ? value : double.NaN;
        }

        [Fact]
        public void CornerRadiusIsSpeedSquaredOverLateralAccelerationOfTheAliasedChannel()
        {
            // At 0 s, 30² / 9 = 100 m. At 1 s, 20² / -4 = -100 m, so the sign follows the lateral
            // acceleration. If the Spd column (1) were used as the speed, the radius would be 1 /
            // 9 m instead.
            DataSelection lap = Lap("Speed[m/s] Spd[m] LatG[m/s²]", "0 30 1 9", "1 20 1 -4");

            Assert.Equal(100, At(ConsumerMath.CornerRadius(), lap, 0), 6);
            Assert.Equal(-100, At(ConsumerMath.CornerRadius(), lap, 1), 6);
        }

        [Fact]
        public void WithoutAnOdometerTheOutingDistanceIsTheIntegratedSpeed()
        {
            DataSelection lap = Lap("Speed[m/s]", "0 10", "1 10", "2 10", "3 10");

            // A steady 10 m/s for 2 s integrates to 10 × 2 = 20 m.
            Assert.Equal(20, At(ConsumerMath.OutingDistance(), lap, 2), 6);
        }

        [Fact]
        public void AStationaryDistanceIsLeftUnscaledByTheOdometer()
        {
            DataSelection lap = Lap("Dist[m] Odo[m]", "0 5 7", "1 5 7", "2 5 7");
            Channel distance = lap.GetChannel(new QuantifiedName("Dist", Quantity.Length));
            Channel odometer = lap.GetChannel(new QuantifiedName("Odo", Quantity.Length));

            // Dist stays at 5 m while Odo stays at 7 m, so the adjusted value at 1 s remains the
            // raw 5 m.
            Assert.Equal(5, At(distance.AdjustDistance(odometer, 5), lap, 1), 6);
        }

        [Fact]
        public void GearCodesThirteenAndFifteenAreNeutralAndFourteenIsReverse()
        {
            DataSelection lap = Lap("Gear", "0 3", "1 13", "2 14", "3 15");

            // Codes map as 3 → 3, 13 → 0, 14 → -1 and 15 → 0.
            Assert.Equal(new[] { 3d, 0, -1, 0 }, new[] { 0, 1, 2, 3 }.Select(t => At(ConsumerMath.GearNumber(), lap, t)));
        }

        [Fact]
        public void HeadingsOutsideZeroToTwoPiAreGatedOut()
        {
            // 2π is about 6.283. So 0 and 6.2 pass, while 6.3 is above it and -0.1 is below zero.
            DataSelection lap = Lap("Hdg[rad]", "0 0", "1 6.2", "2 6.3", "3 -0.1");

            Assert.Equal(0, At(ConsumerMath.GatedHeading(), lap, 0));
            Assert.Equal(6.2, At(ConsumerMath.GatedHeading(), lap, 1));
            Assert.True(double.IsNaN(At(ConsumerMath.GatedHeading(), lap, 2)));
            Assert.True(double.IsNaN(At(ConsumerMath.GatedHeading(), lap, 3)));
        }
    
        [Fact]
        public void MaxLateralGCountsLeftAndRightCornering()
        {
            // The right-hand -2.1 has the larger magnitude of the three samples, so the maximum is
            // 2.1, returned as a positive value.
            DataSelection lap = Lap("LatG[m/s²]", "0 1.8", "1 -2.1", "2 0.5");
            Scalar max = ConsumerMath.MaxLateralG();
            max.DataSelection = lap;

            double value = 0;
            Assert.True(max.GetValue(ref value));
            Assert.Equal(2.1, value, 6);
        }

        /// <summary>
        /// A run from standstill to 40 m/s and back: the markers are a Launch, the crossings of
        /// 100 kph and 50 m, and a Halt; the fastest sequences are timed from the Launch.
        /// </summary>
        [Fact]
        public void PerformanceRunsAreTimedFromLaunchToTheThresholdOrToTheHalt()
        {
            // Speed rises 10 m/s each second to 40 m/s at 4 s, then falls back to 0 at 8 s. Dist
            // is the running distance in metres.
            DataSelection lap = Lap("Speed[m/s] Dist[m]",
                "0 0 0", "1 10 5", "2 20 20", "3 30 45", "4 40 80", "5 30 115", "6 20 140", "7 10 155", "8 0 160");
            Channel speed = lap.GetChannel(new QuantifiedName("Speed", Quantity.Velocity));
            Channel distance = lap.GetChannel(new QuantifiedName("Dist", Quantity.Length));
            var stopped = new SiValue(Quantity.Velocity, Unit.Mps, 0);
            var kph100 = new SiValue(Quantity.Velocity, Unit.Kph, 100);
            var metres50 = new SiValue(Quantity.Length, Unit.Metre, 50);
            // Arguments are the speed and distance channels, the standstill speed (0), the speed
            // thresholds to mark and the distance thresholds to mark.
            var markers = new PerformanceMarkers("Performance marker", speed, distance, stopped, new List<SiValue> { kph100 }, new List<SiValue> { metres50 });
            markers.DataSelection = lap;

            Assert.Equal(new[] { PerformanceMarkers.MessageForLaunch, kph100.TextWithUnit, metres50.TextWithUnit, PerformanceMarkers.MessageForHalt },
                markers.Data.Select(e => e.Message));
            // 100 kph is 27.78 m/s, which lies between 20 m/s at 2 s and 30 m/s at 3 s, so it is
            // reached at 2 + 7.78 / 10 ≈ 2.778 s. 50 m lies between 45 m at 3 s and 80 m at 4 s,
            // so it is reached at 3 + 5 / 35 ≈ 3.143 s. The markers come in time order, with
            // Launch at 0 s and Halt at 8 s.
            Assert.Equal(new[] { 0, 2 + (100 / 3.6 - 20) / 10, 3 + 5 / 35d, 8 }.Select(t => Math.Round(t, 6)),
                markers.Data.Select(e => Math.Round(Time.ToSeconds(e.Time - lap.StartTime), 6)));

            // Without the flag, the run is timed from Launch to 100 kph (2.778 s). With the flag,
            // it runs to the Halt (8 s). A 200 kph threshold is never reached, so the value is
            // NaN.
            Assert.Equal(2 + (100 / 3.6 - 20) / 10, Value(new FastestSequence(markers, kph100, false), lap), 6);
            Assert.Equal(8, Value(new FastestSequence(markers, kph100, true), lap), 6);
            Assert.True(double.IsNaN(Value(new FastestSequence(markers, new SiValue(Quantity.Velocity, Unit.Kph, 200), false), lap)));
        }

        [Fact]
        public void PerformanceMarkersMarkEveryThresholdOfARun()
        {
            // Both speed thresholds are passed within one sample step, between 10 m/s at 1 s and
            // 30 m/s at 2 s. Each still gets its own marker, in ascending order, and 40 m is
            // passed between 2 s and 3 s.
            DataSelection lap = Lap("Speed[m/s] Dist[m]", "0 0 0", "1 10 5", "2 30 25", "3 30 55", "4 0 70");
            var mps15 = new SiValue(Quantity.Velocity, Unit.Mps, 15);
            var mps25 = new SiValue(Quantity.Velocity, Unit.Mps, 25);
            var metres40 = new SiValue(Quantity.Length, Unit.Metre, 40);
            var markers = new PerformanceMarkers("Performance marker", lap.GetChannel(new QuantifiedName("Speed", Quantity.Velocity)),
                lap.GetChannel(new QuantifiedName("Dist", Quantity.Length)), new SiValue(Quantity.Velocity, Unit.Mps, 0),
                new List<SiValue> { mps15, mps25 }, new List<SiValue> { metres40 });
            markers.DataSelection = lap;

            Assert.Equal(new[] { PerformanceMarkers.MessageForLaunch, mps15.TextWithUnit, mps25.TextWithUnit, metres40.TextWithUnit, PerformanceMarkers.MessageForHalt },
                markers.Data.Select(e => e.Message));
        }

        /// <summary>
        /// Does for a scalar what At does for a channel: NaN when GetValue fails.
        /// </summary>
        private static double Value(Scalar scalar, DataSelection lap)
        {
            scalar.DataSelection = lap;
            double value = double.NaN;
            return scalar.GetValue(ref value) ? value : double.NaN;
        }
    }
}
