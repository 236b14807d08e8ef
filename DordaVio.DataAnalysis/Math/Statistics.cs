using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// Statistics of channels and event sets over the scalar's region (the data selection's
	/// region when none is set). NaN samples are left out.
	/// </summary>
	public static class Statistics
	{
		internal static IEnumerable<KeyValuePair<long, double>> Samples(Channel channel, TimeRegion region)
		{
			IDataBlocks blocks = channel.Data;
			if (blocks == null)
			{
				yield break;
			}
			// Laps meet at their markers: a sample at a region's end belongs to the region that
			// starts there, unless it is the channel's last sample (the last lap keeps its end).
			long last = long.MinValue;
			foreach (DataBlock block in blocks)
			{
				last = block.Times.Count > 0 ? Math.Max(last, block.Times.End) : last;
			}
			foreach (DataBlock block in blocks)
			{
				ITimeArray times = block.Times;
				if (times.Count == 0 || times.End < region.Start || times.Start > region.End)
				{
					continue;
				}
				IValueArray values = block.Values;
				for (int i = 0; i < times.Count; i++)
				{
					long t = times[i];
					if (t >= region.Start && (t < region.End || t == region.End && t == last) && !double.IsNaN(values[i]))
					{
						yield return new KeyValuePair<long, double>(t, values[i]);
					}
				}
			}
		}

		private static Scalar OfSamples(Channel channel, Func<List<KeyValuePair<long, double>>, double> function)
		{
			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}
			return new FunctionStatistic(s =>
			{
				List<KeyValuePair<long, double>> samples = new List<KeyValuePair<long, double>>(Samples((Channel)s.Source(0), s.Region));
				return samples.Count == 0 ? double.NaN : function(samples);
			}, channel);
		}

		public static Scalar Min(Channel channel)
		{
			return OfSamples(channel, samples => Extreme(samples, -1).Value);
		}

		public static Scalar Max(Channel channel)
		{
			return OfSamples(channel, samples => Extreme(samples, 1).Value);
		}

		/// <summary>
		/// The mean of the samples.
		/// </summary>
		public static Scalar Mean(Channel channel)
		{
			return OfSamples(channel, samples =>
			{
				double sum = 0;
				foreach (KeyValuePair<long, double> sample in samples)
				{
					sum += sample.Value;
				}
				return sum / samples.Count;
			});
		}

		public static Scalar Initial(Channel channel)
		{
			return OfSamples(channel, samples => samples[0].Value);
		}

		public static Scalar Final(Channel channel)
		{
			return OfSamples(channel, samples => samples[samples.Count - 1].Value);
		}

		/// <summary>
		/// The final value less the initial one.
		/// </summary>
		public static Scalar Difference(Channel channel)
		{
			return OfSamples(channel, samples => samples[samples.Count - 1].Value - samples[0].Value);
		}

		/// <summary>
		/// The sample standard deviation (divided by n - 1).
		/// </summary>
		public static Scalar StandardDeviation(Channel channel)
		{
			return OfSamples(channel, samples => samples.Count < 2 ? double.NaN : Math.Sqrt(SumOfSquares(samples) / (samples.Count - 1)));
		}

		/// <summary>
		/// The population standard deviation (divided by n).
		/// </summary>
		public static Scalar BiasedStandardDeviation(Channel channel)
		{
			return OfSamples(channel, samples => Math.Sqrt(SumOfSquares(samples) / samples.Count));
		}

		/// <summary>
		/// The number of events in the region.
		/// </summary>
		public static Scalar Count(EventSet events)
		{
			if (events == null)
			{
				throw new ArgumentNullException("events");
			}
			return new FunctionStatistic(s => EventTimes((EventSet)s.Source(0), s.Region).Count, events);
		}

		/// <summary>
		/// The shortest time in seconds between two successive events of the region.
		/// </summary>
		public static Scalar MinInterval(EventSet events)
		{
			if (events == null)
			{
				throw new ArgumentNullException("events");
			}
			return new FunctionStatistic(s =>
			{
				List<long> times = EventTimes((EventSet)s.Source(0), s.Region);
				double minimum = double.NaN;
				for (int i = 1; i < times.Count; i++)
				{
					double interval = Time.ToSeconds(times[i] - times[i - 1]);
					if (double.IsNaN(minimum) || interval < minimum)
					{
						minimum = interval;
					}
				}
				return minimum;
			}, events);
		}

		/// <summary>
		/// The length of the region in seconds; for the entire outing, the data selection's length.
		/// </summary>
		public static Scalar TimeDifference()
		{
			return new FunctionStatistic(s =>
			{
				TimeRegion region = s.Region;
				if (region == TimeRegion.EntireOuting)
				{
					return s.DataSelection == null ? double.NaN : Time.ToSeconds(s.DataSelection.EndTime - s.DataSelection.StartTime);
				}
				return Time.ToSeconds(region.Range);
			});
		}

		/// <summary>
		/// The seconds the channel spends in each band: band i runs from bounds[i] (included) to
		/// bounds[i + 1]. Each sample's value holds until the next sample; with
		/// <see cref="InterpolationMode.Connected"/> also across a break between blocks.
		/// </summary>
		public static TimeInRange TimeInRange(Channel channel, double[] bounds, InterpolationMode mode)
		{
			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}
			if (bounds == null || bounds.Length < 2)
			{
				throw new ArgumentException("At least two bounds are needed", "bounds");
			}
			Scalar[] bands = new Scalar[bounds.Length - 1];
			for (int band = 0; band < bands.Length; band++)
			{
				double low = bounds[band];
				double high = bounds[band + 1];
				bands[band] = new FunctionStatistic(s =>
				{
					long total = 0;
					Channel source = (Channel)s.Source(0);
					TimeRegion region = s.Region;
					foreach (DataBlock block in source.Data)
					{
						ITimeArray times = block.Times;
						IValueArray values = block.Values;
						for (int i = 0; i < times.Count; i++)
						{
							long end;
							if (i + 1 < times.Count)
							{
								end = times[i + 1];
							}
							else
							{
								continue;
							}
							long start = Math.Max(times[i], region.Start);
							end = Math.Min(end, region.End);
							if (end > start && values[i] >= low && values[i] < high)
							{
								total += end - start;
							}
						}
					}
					if (mode == InterpolationMode.Connected)
					{
						IDataBlocks blocks = source.Data;
						for (int b = 1; b < blocks.Count; b++)
						{
							ITimeArray previous = blocks[b - 1].Times;
							if (previous.Count == 0 || blocks[b].Times.Count == 0)
							{
								continue;
							}
							double value = blocks[b - 1].Values[previous.Count - 1];
							long start = Math.Max(previous.End, region.Start);
							long end = Math.Min(blocks[b].Times.Start, region.End);
							if (end > start && value >= low && value < high)
							{
								total += end - start;
							}
						}
					}
					return Time.ToSeconds(total);
				}, channel);
			}
			return new TimeInRange(bands);
		}

		/// <summary>
		/// The minimum, maximum and mean of a channel and the times (in seconds) at which the
		/// minimum and maximum first occur.
		/// </summary>
		public static StandardStatistics Standard(Channel channel)
		{
			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}
			return new StandardStatistics(
				Min(channel),
				Max(channel),
				Mean(channel),
				OfSamples(channel, samples => Time.ToSeconds(Extreme(samples, -1).Key)),
				OfSamples(channel, samples => Time.ToSeconds(Extreme(samples, 1).Key)));
		}

		/// <summary>
		/// The channel's value at the time a scalar gives in seconds.
		/// </summary>
		public static Scalar ValueAtTime(Channel channel, Scalar time)
		{
			if (channel == null)
			{
				throw new ArgumentNullException("channel");
			}
			if (time == null)
			{
				throw new ArgumentNullException("time");
			}
			return new FunctionStatistic(s =>
			{
				double seconds = double.NaN;
				if (!((Scalar)s.Source(1)).GetValue(ref seconds))
				{
					return double.NaN;
				}
				double value;
				bool exact;
				return ((Channel)s.Source(0)).GetValueAtTime(Time.FromSeconds(seconds), InterpolationMode.Linear, out value, out exact) ? value : double.NaN;
			}, channel, time);
		}

		private static KeyValuePair<long, double> Extreme(List<KeyValuePair<long, double>> samples, int sign)
		{
			KeyValuePair<long, double> best = samples[0];
			foreach (KeyValuePair<long, double> sample in samples)
			{
				if (sign * sample.Value > sign * best.Value)
				{
					best = sample;
				}
			}
			return best;
		}

		private static double SumOfSquares(List<KeyValuePair<long, double>> samples)
		{
			double mean = 0;
			foreach (KeyValuePair<long, double> sample in samples)
			{
				mean += sample.Value;
			}
			mean /= samples.Count;
			double sum = 0;
			foreach (KeyValuePair<long, double> sample in samples)
			{
				sum += (sample.Value - mean) * (sample.Value - mean);
			}
			return sum;
		}

		private static List<long> EventTimes(EventSet events, TimeRegion region)
		{
			List<long> times = new List<long>();
			IList<Event> data = events.Data;
			if (data != null)
			{
				foreach (Event e in data)
				{
					if (e.Time >= region.Start && e.Time <= region.End)
					{
						times.Add(e.Time);
					}
				}
			}
			times.Sort();
			return times;
		}
	}

	/// <summary>
	/// The time a channel spends in each band of values, in seconds.
	/// </summary>
	public sealed class TimeInRange
	{
		private readonly Scalar[] m_bands;

		internal TimeInRange(Scalar[] bands)
		{
			m_bands = bands;
		}

		public int Count
		{
			get { return m_bands.Length; }
		}

		public Scalar this[int band]
		{
			get { return m_bands[band]; }
		}
	}

	public sealed class StandardStatistics
	{
		internal StandardStatistics(Scalar min, Scalar max, Scalar mean, Scalar timeOfMin, Scalar timeOfMax)
		{
			Min = min;
			Max = max;
			Mean = mean;
			TimeOfMin = timeOfMin;
			TimeOfMax = timeOfMax;
		}

		public Scalar Min { get; private set; }
		public Scalar Max { get; private set; }
		public Scalar Mean { get; private set; }
		public Scalar TimeOfMin { get; private set; }
		public Scalar TimeOfMax { get; private set; }
	}
}
