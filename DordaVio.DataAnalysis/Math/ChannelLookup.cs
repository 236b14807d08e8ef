using System;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// Searches and interpolation over sample times.
	/// </summary>
	internal static class ChannelLookup
	{
		/// <summary>
		/// The index of the last sample at or before <paramref name="time"/>, or -1.
		/// </summary>
		public static int IndexAtOrBefore(ITimeArray times, long time)
		{
			int low = 0;
			int high = times.Count - 1;
			int result = -1;
			while (low <= high)
			{
				int middle = low + (high - low) / 2;
				if (times[middle] <= time)
				{
					result = middle;
					low = middle + 1;
				}
				else
				{
					high = middle - 1;
				}
			}
			return result;
		}

		/// <summary>
		/// Next: the first sample after the time; Previous: the last sample before it; Nearest: the
		/// closest, the earlier one on a tie. -1 when there is none.
		/// </summary>
		public static int Find(ITimeArray times, long time, SearchMode mode)
		{
			int count = times.Count;
			if (count == 0)
			{
				return -1;
			}
			int atOrBefore = IndexAtOrBefore(times, time);
			switch (mode)
			{
				case SearchMode.Next:
					return atOrBefore + 1 < count ? atOrBefore + 1 : -1;
				case SearchMode.Previous:
					if (atOrBefore >= 0 && times[atOrBefore] == time)
					{
						atOrBefore--;
					}
					return atOrBefore;
				default:
					if (atOrBefore < 0)
					{
						return 0;
					}
					if (atOrBefore == count - 1)
					{
						return atOrBefore;
					}
					return time - times[atOrBefore] <= times[atOrBefore + 1] - time ? atOrBefore : atOrBefore + 1;
			}
		}

		public static double Interpolate(long t0, double v0, long t1, double v1, long time)
		{
			if (t1 == t0)
			{
				return v0;
			}
			return v0 + (v1 - v0) * ((double)(time - t0) / (t1 - t0));
		}

		/// <summary>
		/// The value at <paramref name="time"/> between the samples (t0, v0) and (t1, v1), with
		/// t0 &lt; time &lt; t1, in the given mode.
		/// </summary>
		public static double Between(long t0, double v0, long t1, double v1, long time, InterpolationMode mode)
		{
			switch (mode)
			{
				case InterpolationMode.Zoh:
					return v0;
				case InterpolationMode.NearPreferNext:
					return time - t0 < t1 - time ? v0 : v1;
				case InterpolationMode.ClosestSample:
					return time - t0 <= t1 - time ? v0 : v1;
				case InterpolationMode.AbsoluteAccuracyValueThenStart:
					return v1;
				default:
					return Interpolate(t0, v0, t1, v1, time);
			}
		}
	}
}
