/*
 * Tests analysis channels built on outings loaded from text rows through Outings.Load.
 * AdjustDistance rescales a calculated distance to an odometer, and PerformanceMarkers marks
 * launch, speed and distance thresholds, and halt. Each test builds its own HostADM, task and data
 * selection.
 */
using System.Collections.Generic;
using System.Linq;
using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox.Analysis;
using Xunit;

namespace Toolbox.App.Tests
{
    /// <summary>
    /// The derived channels of the analysis: a calculated distance corrected by the odometer.
    /// </summary>
    public class AnalysisTests
    {
        /// <summary>
        /// The channel is bound to the selection before reading because GetValueAtTime reads
        /// through it. The time is offset from StartTime so that seconds count from the start of
        /// the lap, and the read must succeed before the value is returned.
        /// </summary>
        private static double ValueAt(Channel channel, DataSelection dataSelection, double seconds)
        {
            channel.DataSelection = dataSelection;
            double value = 0;
            Assert.True(channel.GetValueAtTime(dataSelection.StartTime + Time.FromSeconds(seconds), ref value));
            return value;
        }

        private static DataSelection Lap()
        {
            DataSelection dataSelection = new HostADM().Tasks.AddNew().AddDataSelection();
            // The odometer read 3 % more than the distance integrated from speed.
            dataSelection.Outing = Outings.Load("Calc[m] Odo[m]", "0 0 0", "1 100 103", "2 200 206", "3 300 309", "4 400 412");
            return dataSelection;
        }

        [Fact]
        public void CalculatedDistanceIsScaledToTheOdometerWithinTheAllowedError()
        {
            DataSelection lap = Lap();
            Channel calculated = lap.GetChannel(new QuantifiedName("Calc", Quantity.Length));
            Channel odometer = lap.GetChannel(new QuantifiedName("Odo", Quantity.Length));

            // At 3 s the calculated distance is 300 and the odometer reads 309. With an allowed
            // error of 5 the 3 % gap is accepted, and the calculated channel is scaled by 1.03 to
            // read 309.
            Assert.Equal(309, ValueAt(calculated.AdjustDistance(odometer, 5), lap, 3), 6);
        }

        [Fact]
        public void CalculatedDistanceIsLeftAloneWhenTheOdometerDiffersByMoreThanTheAllowedError()
        {
            DataSelection lap = Lap();
            Channel calculated = lap.GetChannel(new QuantifiedName("Calc", Quantity.Length));
            Channel odometer = lap.GetChannel(new QuantifiedName("Odo", Quantity.Length));

            // With an allowed error of 1 the 3 % gap is too large, so the channel keeps its own
            // 300.
            Assert.Equal(300, ValueAt(calculated.AdjustDistance(odometer, 1), lap, 3), 6);
        }

        /// <summary>
        /// One step jumps past both speed thresholds, and the distance threshold is crossed while
        /// the speed reads the same as before: every milestone of the run is marked.
        /// </summary>
        [Fact]
        public void PerformanceMarkersMarkEveryThresholdOfARun()
        {
            DataSelection lap = new HostADM().Tasks.AddNew().AddDataSelection();
            // Speed goes 0, 10, 30, 30, 0. Between 1 s and 2 s it jumps from 10 to 30, past both
            // 15 and 25 in one step. Distance passes 40 m between 2 s (25 m) and 3 s (55 m) while
            // speed stays at 30. Speed leaves 0 for the launch and returns to 0 at 4 s for the
            // halt.
            lap.Outing = Outings.Load("Speed[m/s] Dist[m]", "0 0 0", "1 10 5", "2 30 25", "3 30 55", "4 0 70");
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
    }
}
