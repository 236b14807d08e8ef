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

            Assert.Equal(309, ValueAt(calculated.AdjustDistance(odometer, 5), lap, 3), 6);
        }

        [Fact]
        public void CalculatedDistanceIsLeftAloneWhenTheOdometerDiffersByMoreThanTheAllowedError()
        {
            DataSelection lap = Lap();
            Channel calculated = lap.GetChannel(new QuantifiedName("Calc", Quantity.Length));
            Channel odometer = lap.GetChannel(new QuantifiedName("Odo", Quantity.Length));

            Assert.Equal(300, ValueAt(calculated.AdjustDistance(odometer, 1), lap, 3), 6);
        }
    }
}
