/*
 * Checks the Statistics and PiMath functions on small channels made by TestChannel, mostly the
 * five one-second samples 3, 1, 4, 1, 5. Statistics return Scalar values, which are read through
 * Value; that helper fails the test if GetValue reports no value. Channel results are compared
 * through the values of their first block. Events, gates, integrals, time in range and scalar
 * arithmetic are each checked against hand-worked numbers.
 */
using System;
using System.Linq;
using DordaVio.DataAnalysis;
using Xunit;

namespace DataAnalysis.Tests
{
	public class StatisticsTests
	{
		// 3, 1, 4, 1, 5 at 0-4 s.
		private static Channel Sample()
		{
			return new TestChannel(TestChannel.Periodic(0, false, 3, 1, 4, 1, 5));
		}

		private static double Value(Scalar scalar)
		{
			// Starting at NaN means a call that reports success without writing leaves NaN, which
			// the caller's assertion then catches.
			double value = double.NaN;
			Assert.True(scalar.GetValue(ref value));
			return value;
		}

		[Fact]
		public void ChannelStatistics()
		{
			var channel = Sample();

			// Mean is 14/5 = 2.8. Squared deviations are 0.04 + 3.24 + 1.44 + 3.24 + 4.84 = 12.8,
			// divided by 5 for the biased and by 4 for the standard deviation. Difference is last
			// minus first, 5 − 3 = 2, and the maximum 5 sits at 4 s.
			Assert.Equal(1, Value(Statistics.Min(channel)));
			Assert.Equal(5, Value(Statistics.Max(channel)));
			Assert.Equal(2.8, Value(Statistics.Mean(channel)), 9);
			Assert.Equal(3, Value(Statistics.Initial(channel)));
			Assert.Equal(2, Value(Statistics.Difference(channel)));
			Assert.Equal(Math.Sqrt(12.8 / 5), Value(Statistics.BiasedStandardDeviation(channel)), 9);
			Assert.Equal(Math.Sqrt(12.8 / 4), Value(Statistics.StandardDeviation(channel)), 9);
			Assert.Equal(4, Value(Statistics.Standard(channel).TimeOfMax));
		}

		[Fact]
		public void StatisticsFollowTheScalarsRegion()
		{
			var max = Statistics.Max(Sample());
			// The 4 at the region's end belongs to the region that starts there.
			max.TimeRegion = new TimeRegion(0, Time.FromSeconds(2));
			// Only 3 at 0 s and 1 at 1 s fall in 0–2 s, so the maximum is 3.
			Assert.Equal(3, Value(max));
			// No samples there: NaN is the value.
			max.TimeRegion = new TimeRegion(Time.FromSeconds(10), Time.FromSeconds(20));
			Assert.True(double.IsNaN(Value(max)));
		}

		[Fact]
		public void TimeInRangeCountsEachSampleUntilTheNext()
		{
			// Edges 0, 2 and 10 make two bands, and each sample counts for the second until the
			// next sample. The 1s at 1 s and 3 s give band 0 two seconds. The 3 at 0 s and the 4
			// at 2 s give band 1 two seconds, and the final 5 adds nothing because no sample
			// follows it.
			TimeInRange bands = Statistics.TimeInRange(Sample(), new[] { 0.0, 2, 10 }, InterpolationMode.Linear);
			Assert.Equal(2, Value(bands[0]));
			Assert.Equal(2, Value(bands[1]));
			Assert.Equal(0.5, Value(bands[0] / (bands[0] + bands[1])));
		}

		[Fact]
		public void ScalarArithmeticAndComparisons()
		{
			Scalar three = (Scalar)3.0;
			// Comparisons give 1 or 0 as scalars, so their product acts as a logical and: 3 ≥ 2
			// and 3 ≤ 3 both hold, giving 1. The 1 km constant reads back as 1000, that is in
			// metres.
			Assert.Equal(1, Value((three >= (Scalar)2.0) * (three <= (Scalar)3.0)));
			Assert.Equal(0, Value(PiMath.Equal(three, (Scalar)2.0)));
			Assert.Equal(1.5, Value(three / (Scalar)2.0));
			Assert.Equal(1000, Value(Scalar.Constant(1, DordaVio.Quantity.Length, DordaVio.Unit.Kilometre)), 9);
		}

		[Fact]
		public void IntegralRunsFromEitherEnd()
		{
			var two = new TestChannel(TestChannel.Periodic(0, false, 2, 2, 2, 2, 2));

			// A constant 2 sampled each second adds 2 per sample. Ascending starts at 0 and
			// reaches 8 at the last sample; descending runs from the end, so the last sample is 0
			// and the first holds 8.
			Assert.Equal(new[] { 0.0, 2, 4, 6, 8 }, PiMath.Integral(two, IntegralMode.Ascending).Data[0].Values);
			Assert.Equal(new[] { 8.0, 6, 4, 2, 0 }, PiMath.Integral(two, IntegralMode.Descending).Data[0].Values);
		}

		[Fact]
		public void EventsAtChangesAndValues()
		{
			var channel = Sample();
			// Steps are 3→1 (fall at 1 s), 1→4 (rise at 2 s), 4→1 (fall at 3 s) and 1→5 (rise at 4
			// s). That gives rises at 2 s and 4 s, four changes in all, and the value 1 is met at
			// 1 s and 3 s.
			EventSet rises = PiMath.EventAtChange(channel, ChangeMode.Increasing);
			EventSet entries = PiMath.EventAtValue(channel, 1, 1, true);

			Assert.Equal(new[] { 2.0, 4 }, rises.Data.Select(e => Time.ToSeconds(e.Time)));
			Assert.Equal(4, PiMath.EventAtChange(channel, ChangeMode.Both).Count);
			Assert.Equal(new[] { 1.0, 3 }, entries.Data.Select(e => Time.ToSeconds(e.Time)));
			Assert.Equal(new[] { 1.0, 2, 3, 4 }, PiMath.Union(rises, entries).Data.Select(e => Time.ToSeconds(e.Time)));
			Assert.Equal(2, Value(Statistics.Count(rises)));
			// The rises are 2 s apart. From 3 s, with true, the nearest-event call gives index 1,
			// the rise at 4 s.
			Assert.Equal(2, Value(Statistics.MinInterval(rises)));
			Assert.Equal(1, rises.GetNearestEvent(Time.FromSeconds(3), true));
		}

		[Fact]
		public void GatesAndLogic()
		{
			var channel = Sample();
			// The gate keeps samples between 2 and 4, so 3 and 4 remain and 1, 1 and 5 become NaN.
			// Subtracting the channel from 0 negates it, and Abs restores the original values.
			var gated = PiMath.GateTest(channel, PiMath.LogicalAnd(channel >= 2.0, channel <= 4.0));

			Assert.Equal(new[] { 3.0, double.NaN, 4, double.NaN, double.NaN }, gated.Data[0].Values);
			Assert.Equal(new[] { 3.0, 1, 4, 1, 5 }, PiMath.Abs(0.0 - channel).Data[0].Values);
		}
	}
}
