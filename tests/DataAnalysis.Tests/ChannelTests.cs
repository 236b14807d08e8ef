/*
 * Checks Channel's look-ups and arithmetic on channels built from TestChannel blocks. The shared
 * sample has a first block, a second block joined to it and a separate third block. The tests show
 * that interpolation crosses a gap only into a joined block unless the mode is Connected. They
 * also cover next and previous values with their discontinuity flag, finding the time of a value,
 * nearest-value searches, arithmetic between channels and constants, and unit conversion.
 */
using System.Linq;
using DordaVio.DataAnalysis;
using Xunit;

namespace DataAnalysis.Tests
{
	public class ChannelTests
	{
		// 0, 10, 20 at 0-2 s; a joined block 40, 50 at 4-5 s; a separate block 100 at 10 s.
		private static Channel Sample()
		{
			return new TestChannel(
				TestChannel.Periodic(0, false, 0, 10, 20),
				TestChannel.Periodic(4, true, 40, 50),
				TestChannel.Periodic(10, false, 100));
		}

		/// <summary>
		/// Returns null when GetValueAtTime reports no value, so the tests can assert that a time
		/// has no value.
		/// </summary>
		private static double? At(Channel channel, double seconds, InterpolationMode mode)
		{
			double value;
			bool exact;
			return channel.GetValueAtTime(Time.FromSeconds(seconds), mode, out value, out exact) ? value : (double?)null;
		}

		[Theory]
		[InlineData(InterpolationMode.Linear, 5.0)]
		[InlineData(InterpolationMode.Connected, 5.0)]
		[InlineData(InterpolationMode.Zoh, 0.0)]
		[InlineData(InterpolationMode.NearPreferNext, 10.0)]
		[InlineData(InterpolationMode.ClosestSample, 0.0)]
		[InlineData(InterpolationMode.AbsoluteAccuracyValueThenStart, 10.0)]
		public void AValueBetweenSamplesFollowsTheMode(InterpolationMode mode, double expected)
		{
			// At 0.5 s, halfway between 0 and 10: Linear and Connected give 5, and Zoh holds the
			// earlier 0. NearPreferNext breaks the tie towards 10, and ClosestSample gives 0.
			Assert.Equal(expected, At(Sample(), 0.5, mode));
		}

		[Fact]
		public void ASampleTimeGivesTheSampleExactly()
		{
			double value;
			bool exact;
			Assert.True(Sample().GetValueAtTime(Time.FromSeconds(1), InterpolationMode.Zoh, out value, out exact));
			Assert.True(exact);
			Assert.Equal(10, value);
		}

		[Fact]
		public void GapsAreBridgedOnlyToJoinedBlocksUnlessConnected()
		{
			var channel = Sample();

			// 3 s lies between 20 at 2 s and 40 at 4 s in the joined block, giving 30. 7 s lies
			// between 50 at 5 s and 100 at 10 s in a separate block: Linear gives nothing, while
			// Connected gives 50 + 50 × 2/5 = 70. Times before the first sample or after the last
			// give nothing even when Connected.
			Assert.Equal(30, At(channel, 3, InterpolationMode.Linear));
			Assert.Null(At(channel, 7, InterpolationMode.Linear));
			Assert.Equal(70, At(channel, 7, InterpolationMode.Connected));
			Assert.Null(At(channel, -1, InterpolationMode.Connected));
			Assert.Null(At(channel, 11, InterpolationMode.Connected));
		}

		[Fact]
		public void NextAndPreviousValuesReportBreaks()
		{
			var channel = Sample();
			long time = Time.FromSeconds(5);
			double value = 0;
			bool discontinuity;

			// From 5 s, the next value is 100 at 10 s, in a block that is not joined, so a
			// discontinuity is reported. time is moved to 10 s, after which there is no further
			// value.
			Assert.True(channel.GetNextValue(ref time, ref value, out discontinuity));
			Assert.Equal(100, value);
			Assert.True(discontinuity);
			Assert.False(channel.GetNextValue(ref time, ref value));

			time = Time.FromSeconds(4);
			// The previous value from 4 s is 20, and time is moved back to its 2 s.
			Assert.True(channel.GetPreviousValue(ref time, ref value, out discontinuity));
			Assert.Equal(Time.FromSeconds(2), time);
			Assert.Equal(20, value);
		}

		[Fact]
		public void TheTimeOfAValueIsInterpolatedBetweenSamples()
		{
			long time;
			bool exact;

			// 25 lies between 20 at 2 s and 40 at 4 s. Linear puts it at 2.5 s, not exact. Zoh
			// holds 20 until the step to 40 at 4 s. From 5 s on, the values are only 50 and 100.
			Assert.True(Sample().GetTimeAtValue(25, TimeRegion.EntireOuting, InterpolationMode.Linear, out time, out exact));
			Assert.Equal(Time.FromSeconds(2.5), time);
			Assert.False(exact);
			Assert.True(Sample().GetTimeAtValue(25, TimeRegion.EntireOuting, InterpolationMode.Zoh, out time, out exact));
			Assert.Equal(Time.FromSeconds(4), time);
			Assert.False(Sample().GetTimeAtValue(25, new TimeRegion(Time.FromSeconds(5), Time.FromSeconds(20)), InterpolationMode.Linear, out time, out exact));
		}

		[Fact]
		public void NearestValuesAreFoundOutsideTheData()
		{
			double value;
			// 30 s is past the data, so the last value, 100, is used.
			Assert.True(Sample().GetValueAtOrNearestToTime(Time.FromSeconds(30), out value));
			Assert.Equal(100, value);
			int block, point;
			// The next sample after 3.2 s is the first point of block 1, at 4 s.
			Assert.True(Sample().FindNearestValueTime(Time.FromSeconds(3.2), SearchMode.Next, long.MinValue, long.MaxValue, out block, out point));
			Assert.Equal(1, block);
			Assert.Equal(0, point);
			// 6 s falls between block 1, which ends at 5 s, and block 2 at 10 s. With true, index
			// 2 is returned.
			Assert.Equal(2, Sample().GetIndexOfNearestBlock(Time.FromSeconds(6), true));
		}

		[Fact]
		public void ArithmeticOnPeriodicAndAperiodicChannelsUsesTheLeftTimes()
		{
			var periodic = new TestChannel(TestChannel.Periodic(0, false, 1, 2, 3, 4, 5));
			var aperiodic = new TestChannel(TestChannel.Aperiodic(new[] { 0.0, 2, 4 }, new[] { 10.0, 20, 30 }, false));

			// The product is sampled at the periodic times, with the aperiodic channel
			// interpolated: 1×10, 2×15, 3×20, 4×25, 5×30. The quotient uses the aperiodic times 0,
			// 2 and 4 s: 10/1, 20/3, 30/5.
			var product = periodic * aperiodic;
			var quotient = aperiodic / periodic;

			Assert.Equal(new[] { 10.0, 30, 60, 100, 150 }, product.Data[0].Values);
			Assert.Equal(5, product.Data[0].Times.Count);
			Assert.Equal(new[] { 10.0, 20.0 / 3, 6 }, quotient.Data[0].Values);
			Assert.Equal(new[] { 2.0, 3, 4, 5, 6 }, (periodic + 1.0).Data[0].Values);
			// A comparison gives 1 where it holds and 0 where it does not.
			Assert.Equal(new[] { 1.0, 1, 0, 0, 0 }, (periodic <= 2.0).Data[0].Values);
		}

		[Fact]
		public void AConvertedChannelChangesUnits()
		{
			var kph = new TestChannel(TestChannel.Periodic(0, false, 36));
			// 36 kph is 36 / 3.6 = 10 m/s.
			Channel metresPerSecond = kph.Convert(DordaVio.Quantity.Velocity, DordaVio.Unit.Kph, DordaVio.Unit.SI);
			Assert.Equal(10, metresPerSecond.Data[0].Values[0], 9);
		}
	}
}
