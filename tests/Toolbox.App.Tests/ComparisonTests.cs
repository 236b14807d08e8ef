using AnalysisHost.Model;
using DordaVio;
using DordaVio.DataAnalysis;
using Qualefen.Toolbox;
using Xunit;

namespace Toolbox.App.Tests
{
    /// <summary>
    /// Current-versus-reference analysis: the cursor of one lap is matched to the time the other
    /// lap covered the same distance, as the comparison task source does for both cursors.
    /// </summary>
    public class ComparisonTests
    {
        private static readonly QuantifiedName s_distance = new QuantifiedName("Dist", Quantity.Length);

        private static DataSelection Selection(Task task, params string[] rows)
        {
            DataSelection dataSelection = task.AddDataSelection();
            dataSelection.Outing = Outings.Load("Dist[m]", rows);
            return dataSelection;
        }

        private static void TwoLaps(out DataSelection fast, out DataSelection slow)
        {
            Task task = new HostADM().Tasks.AddNew();
            fast = Selection(task, "0 0", "1 10", "2 20", "3 30", "4 40");
            slow = Selection(task, "0 0", "1 5", "2 10", "3 15", "4 20", "5 25", "6 30", "7 35", "8 40", "9 45");
        }

        [Fact]
        public void CursorOnOneLapMovesToTheTimeTheOtherLapCoveredTheSameDistance()
        {
            DataSelection fast, slow;
            TwoLaps(out fast, out slow);

            long matched = ComparisonTaskSource.FindCursorTimeMatchingValue(Time.FromSeconds(2), fast, slow, fast.GetChannel(s_distance), slow.GetChannel(s_distance));

            Assert.Equal(Time.FromSeconds(4), matched);
        }

        [Fact]
        public void DistanceBeyondTheOtherLapGoesToItsEndAndWithoutAChannelTheTimeStays()
        {
            DataSelection fast, slow;
            TwoLaps(out fast, out slow);
            Channel fastDistance = fast.GetChannel(s_distance);
            Channel slowDistance = slow.GetChannel(s_distance);

            // At 9 s the slow lap has covered 45 m, more than the whole fast lap.
            long fromSlow = ComparisonTaskSource.FindCursorTimeMatchingValue(Time.FromSeconds(9), slow, fast, slowDistance, fastDistance);
            Assert.Equal(fast.EndTime - fast.StartTime, fromSlow);

            Assert.Equal(Time.FromSeconds(3), ComparisonTaskSource.FindCursorTimeMatchingValue(Time.FromSeconds(3), fast, slow, fastDistance, null));
        }

        [Fact]
        public void TimeDeltaToTheDatumIsWorkedOutOverTheWholeLap()
        {
            var adm = new HostADM();
            adm.CommonChannels.LapDistance = s_distance;
            adm.CommonChannels.GlobalTime = s_distance;
            Task task = adm.Tasks.AddNew();
            // The first selection is the datum: 40 m in 4 s; the other lap covers 40 m in 8 s.
            Selection(task, "0 0", "1 10", "2 20", "3 30", "4 40");
            DataSelection slow = Selection(task, "0 0", "1 5", "2 10", "3 15", "4 20", "5 25", "6 30", "7 35", "8 40", "9 45");
            var delta = new TimeDelta { DataSelection = slow };

            double value = 0;
            Assert.True(delta.GetValueAtTime(slow.StartTime + Time.FromSeconds(8), ref value));
            Assert.Equal(4, value, 6);
        }
    }
}
