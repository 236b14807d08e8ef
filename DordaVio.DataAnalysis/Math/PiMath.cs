using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// The math functions scripts build channels, event sets and scalars with.
	/// </summary>
	public static class PiMath
	{
		public static Channel Abs(Channel channel)
		{
			return new UnaryChannelOperator(channel, Math.Abs);
		}

		/// <summary>
		/// 1 where both channels are non-zero, else 0.
		/// </summary>
		public static Channel LogicalAnd(Channel a, Channel b)
		{
			return BinaryChannelOperator.Create(a, b, (x, y) => x != 0 && y != 0 ? 1 : 0);
		}

		/// <summary>
		/// The channel's values where the gate is non-zero, NaN elsewhere.
		/// </summary>
		public static Channel GateTest(Channel channel, Channel gate)
		{
			return BinaryChannelOperator.Create(channel, gate, (x, g) => g != 0 ? x : double.NaN);
		}

		public static Channel Equal(Channel channel, double value)
		{
			return new UnaryChannelOperator(channel, x => x == value ? 1 : 0);
		}

		public static Scalar Equal(Scalar a, Scalar b)
		{
			return new BinaryScalar(a, b, (x, y) => x == y ? 1 : 0);
		}

		public static Scalar Equal(Scalar a, double b)
		{
			return new BinaryScalar(a, null, (x, y) => x == b ? 1 : 0);
		}

		/// <summary>
		/// The running integral over time in seconds (trapezium rule): from the start of the data
		/// with <see cref="IntegralMode.Ascending"/>, to its end with Descending. Breaks between
		/// blocks add nothing.
		/// </summary>
		public static Channel Integral(Channel channel, IntegralMode mode)
		{
			return new ComputedChannel(channel, blocks =>
			{
				List<double[]> results = new List<double[]>();
				double total = 0;
				foreach (DataBlock block in blocks)
				{
					ITimeArray times = block.Times;
					IValueArray values = block.Values;
					double[] sums = new double[times.Count];
					for (int i = 0; i < times.Count; i++)
					{
						if (i > 0)
						{
							total += (values[i] + values[i - 1]) / 2 * Time.ToSeconds(times[i] - times[i - 1]);
						}
						sums[i] = total;
					}
					results.Add(sums);
				}
				if (mode == IntegralMode.Descending)
				{
					foreach (double[] sums in results)
					{
						for (int i = 0; i < sums.Length; i++)
						{
							sums[i] = total - sums[i];
						}
					}
				}
				return results;
			});
		}

		/// <summary>
		/// An event each time the channel comes into the band from low to high (or, with
		/// <paramref name="entering"/> false, leaves it).
		/// </summary>
		public static EventSet EventAtValue(Channel channel, Scalar low, Scalar high, bool entering)
		{
			return new ComputedEventSet("Event At Value", sources =>
			{
				double lowValue = double.NaN;
				double highValue = double.NaN;
				List<long> times = new List<long>();
				if (!((Scalar)sources[1]).GetValue(ref lowValue) || !((Scalar)sources[2]).GetValue(ref highValue))
				{
					return times;
				}
				bool? wasInside = null;
				foreach (KeyValuePair<long, double> sample in Statistics.Samples((Channel)sources[0], TimeRegion.EntireOuting))
				{
					bool inside = sample.Value >= lowValue && sample.Value <= highValue;
					if (wasInside.HasValue && inside != wasInside.Value && inside == entering)
					{
						times.Add(sample.Key);
					}
					wasInside = inside;
				}
				return times;
			}, channel, low, high);
		}

		public static EventSet EventAtValue(Channel channel, double low, double high, bool entering)
		{
			return EventAtValue(channel, (Scalar)low, (Scalar)high, entering);
		}

		/// <summary>
		/// An event at each sample whose value differs from the one before, in the direction of
		/// <paramref name="mode"/>.
		/// </summary>
		public static EventSet EventAtChange(Channel channel, ChangeMode mode)
		{
			return new ComputedEventSet("Event At Change", sources =>
			{
				List<long> times = new List<long>();
				bool first = true;
				double previous = 0;
				foreach (KeyValuePair<long, double> sample in Statistics.Samples((Channel)sources[0], TimeRegion.EntireOuting))
				{
					if (!first && ((sample.Value > previous && mode != ChangeMode.Decreasing) || (sample.Value < previous && mode != ChangeMode.Increasing)))
					{
						times.Add(sample.Key);
					}
					first = false;
					previous = sample.Value;
				}
				return times;
			}, channel);
		}

		/// <summary>
		/// The events of both sets, in time order.
		/// </summary>
		public static EventSet Union(EventSet a, EventSet b)
		{
			return new ComputedEventSet(a.Name, sources =>
			{
				List<long> times = new List<long>();
				foreach (DataProvider source in sources)
				{
					foreach (Event e in ((EventSet)source).Data)
					{
						times.Add(e.Time);
					}
				}
				return times;
			}, a, b);
		}

		/// <summary>
		/// A channel holding a scalar's value: over the whole data selection, or over each of its
		/// time regions (two samples, at its start and end, per region).
		/// </summary>
		public static Channel ScalarAsChannel(Scalar scalar, ScalarAsChannelRegionMode mode)
		{
			return new ScalarChannel(scalar, mode);
		}
	}

	/// <summary>
	/// A channel whose values a function works out from all of the key channel's blocks at once.
	/// </summary>
	internal sealed class ComputedChannel : MathChannel
	{
		private readonly Func<IDataBlocks, List<double[]>> m_function;

		public ComputedChannel(Channel source, Func<IDataBlocks, List<double[]>> function)
			: base(source)
		{
			m_function = function;
		}

		public override QuantifiedName Name
		{
			get { return ((Channel)Sources[0]).Name; }
		}

		protected override void Calculate()
		{
			IDataBlocks source = ((Channel)Sources[0]).Data;
			if (source == null || source.Count == 0)
			{
				return;
			}
			List<double[]> values = m_function(source);
			List<MathDataBlock> blocks = new List<MathDataBlock>();
			for (int b = 0; b < source.Count; b++)
			{
				if (source[b].Times.Count > 0)
				{
					blocks.Add(new MathDataBlock(source[b].Times.Clone(), values[b], source[b].Join));
				}
			}
			if (blocks.Count > 0)
			{
				Blocks.Append(blocks);
			}
		}

		public override object Clone()
		{
			return new ComputedChannel((Channel)CloneSource(0), m_function);
		}
	}

	internal sealed class ScalarChannel : MathChannel
	{
		private readonly ScalarAsChannelRegionMode m_mode;
		private bool m_calculating;

		public ScalarChannel(Scalar scalar, ScalarAsChannelRegionMode mode)
			: base(scalar)
		{
			m_mode = mode;
		}

		protected override void CheckDataSelectionsAreTheSame(DataSelection dataSelection)
		{
		}

		protected override void Calculate()
		{
			DataSelection selection = DataSelection;
			if (selection == null)
			{
				return;
			}
			Scalar scalar = (Scalar)Sources[0];
			List<TimeRegion> regions = new List<TimeRegion>();
			if (m_mode == ScalarAsChannelRegionMode.EntireOuting || selection.TimeRegions.Count == 0)
			{
				regions.Add(new TimeRegion(selection.StartTime, selection.EndTime));
			}
			else
			{
				regions.AddRange(selection.TimeRegions);
			}
			TimeRegion saved = scalar.TimeRegion;
			List<MathDataBlock> blocks = new List<MathDataBlock>();
			m_calculating = true;
			try
			{
				foreach (TimeRegion region in regions)
				{
					scalar.TimeRegion = region;
					double value = double.NaN;
					scalar.GetValue(ref value);
					long[] times = region.End > region.Start ? new[] { region.Start, region.End } : new[] { region.Start };
					double[] values = times.Length == 2 ? new[] { value, value } : new[] { value };
					blocks.Add(new MathDataBlock(new AperiodicTimeArray(times), values, false));
				}
			}
			finally
			{
				scalar.TimeRegion = saved;
				m_calculating = false;
			}
			if (blocks.Count > 0)
			{
				Blocks.Append(blocks);
			}
		}

		/// <summary>
		/// The scalar's region changes while the channel is worked out are its own doing.
		/// </summary>
		protected override void SourceDataChanged(object sender, DataChangedEventArgs e)
		{
			if (!m_calculating)
			{
				base.SourceDataChanged(sender, e);
			}
		}

		public override object Clone()
		{
			return new ScalarChannel((Scalar)CloneSource(0), m_mode);
		}
	}

	/// <summary>
	/// An event set whose event times a function works out from its sources.
	/// </summary>
	internal sealed class ComputedEventSet : CalculatedEventSet
	{
		private readonly string m_name;
		private readonly Func<IList<DataProvider>, List<long>> m_function;

		public ComputedEventSet(string name, Func<IList<DataProvider>, List<long>> function, params DataProvider[] sources)
			: base(sources)
		{
			m_name = name;
			m_function = function;
		}

		public override string Name
		{
			get { return m_name; }
		}

		protected override void CalculateEvents()
		{
			foreach (long time in m_function(Sources))
			{
				AddEvent(time, m_name, string.Empty);
			}
		}

		public override object Clone()
		{
			DataProvider[] sources = new DataProvider[Sources.Count];
			for (int i = 0; i < sources.Length; i++)
			{
				sources[i] = CloneSource(i);
			}
			return new ComputedEventSet(m_name, m_function, sources);
		}
	}
}
