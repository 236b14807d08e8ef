using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaVio.DataAnalysis
{
	public delegate double UnaryOperation(double value);

	/// <summary>
	/// A channel worked out from its sources. Its blocks take the sample times of the key source
	/// (the channel source marked <see cref="Channel.Key"/>, else the first channel source); their
	/// values are filled by the invalid block handler when they are read. The blocks are built
	/// again after the sources' data or the data selection change.
	/// </summary>
	public abstract class MathChannel : Channel
	{
		private readonly DataBlockHelper m_blocks = new DataBlockHelper();
		private InvalidBlockHandler m_handler;
		private bool m_valid;

		protected MathChannel(params DataProvider[] sources)
			: base(sources)
		{
		}

		/// <summary>
		/// Sets the method that fills the values of the blocks.
		/// </summary>
		protected void SetInvalidBlockHandler(InvalidBlockHandler handler)
		{
			m_handler = handler;
			m_valid = false;
		}

		protected InvalidBlockHandler InvalidBlockHandler
		{
			get { return m_handler; }
		}

		protected DataBlockHelper Blocks
		{
			get { return m_blocks; }
		}

		public override IDataBlocks Data
		{
			get
			{
				if (!m_valid)
				{
					m_valid = true;
					CheckDataSelectionsAreTheSame(DataSelection);
					m_blocks.Clear();
					Calculate();
				}
				return m_blocks.DataBlocks;
			}
		}

		/// <summary>
		/// Builds the blocks: one per block of the key source inside the region, all dirty.
		/// </summary>
		protected virtual void Calculate()
		{
			Channel key = KeyChannel;
			if (key == null || key.Data == null)
			{
				return;
			}
			List<MathDataBlock> blocks = new List<MathDataBlock>();
			TimeRegion region = EffectiveRegion;
			foreach (DataBlock source in key.Data)
			{
				MathDataBlock block = CopyTimes(source, region, m_handler);
				if (block != null)
				{
					blocks.Add(block);
				}
			}
			if (blocks.Count > 0)
			{
				m_blocks.Append(blocks);
			}
		}

		/// <summary>
		/// A dirty block with the sample times of <paramref name="source"/> that lie in the region.
		/// </summary>
		internal static MathDataBlock CopyTimes(DataBlock source, TimeRegion region, InvalidBlockHandler handler)
		{
			ITimeArray times = source.Times;
			int first = 0;
			int last = times.Count - 1;
			while (first <= last && times[first] < region.Start)
			{
				first++;
			}
			while (last >= first && times[last] > region.End)
			{
				last--;
			}
			int count = last - first + 1;
			if (count <= 0)
			{
				return null;
			}
			ITimeArray copy;
			if (times.Periodic)
			{
				copy = new PeriodicTimeArray(times[first], times.Interval, count);
			}
			else
			{
				long[] copiedTimes = new long[count];
				times.CopyToArray(copiedTimes, first, 0, count);
				copy = new AperiodicTimeArray(copiedTimes);
			}
			MathDataBlock block = new MathDataBlock(copy, new double[count], source.Join, handler);
			block.MarkDirty(0, count - 1);
			return block;
		}

		/// <summary>
		/// The source whose times the blocks take.
		/// </summary>
		protected Channel KeyChannel
		{
			get
			{
				Channel first = null;
				foreach (DataProvider source in Sources)
				{
					Channel channel = source as Channel;
					if (channel == null)
					{
						continue;
					}
					if (channel.Key)
					{
						return channel;
					}
					if (first == null)
					{
						first = channel;
					}
				}
				return first;
			}
		}

		/// <summary>
		/// Throws when a source works on another data selection than this channel.
		/// </summary>
		protected virtual void CheckDataSelectionsAreTheSame(DataSelection dataSelection)
		{
			foreach (DataProvider source in Sources)
			{
				if (source != null && !ReferenceEquals(source.DataSelection, dataSelection))
				{
					throw new InvalidOperationException("The sources of a math channel must use its data selection");
				}
			}
		}

		/// <summary>
		/// Makes the blocks be built again on the next read.
		/// </summary>
		protected void Invalidate()
		{
			m_valid = false;
		}

		protected override void DataSelectionChanged(DataSelection newDataSelection)
		{
			m_valid = false;
			base.DataSelectionChanged(newDataSelection);
		}

		public override TimeRegion TimeRegion
		{
			get { return base.TimeRegion; }
			set
			{
				m_valid = false;
				base.TimeRegion = value;
			}
		}

		protected override void SourceDataChanged(object sender, DataChangedEventArgs e)
		{
			m_valid = false;
			base.SourceDataChanged(sender, e);
		}

		protected override void SourceStateChanged(object sender, StateChangedEventArgs e)
		{
			m_valid = false;
			base.SourceStateChanged(sender, e);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_blocks.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// A math channel that makes its blocks itself, in <see cref="ProcessDirtyRange"/>.
	/// </summary>
	public abstract class CustomBlocksMathChannel : MathChannel
	{
		private LapMarkers m_lapMarkers;

		protected CustomBlocksMathChannel(params DataProvider[] sources)
			: base(sources)
		{
		}

		protected override void Calculate()
		{
			TimeRegion region = EffectiveRegion;
			ProcessDirtyRange(region.Start, region.End, false);
		}

		/// <summary>
		/// Makes the blocks from <paramref name="startTime"/> to <paramref name="endTime"/> and inserts
		/// them, or appends them. The base makes the key source's blocks filled by the invalid block
		/// handler.
		/// </summary>
		public virtual bool ProcessDirtyRange(long startTime, long endTime, bool append)
		{
			List<DataBlock>[] sources;
			int keyIndex;
			if (!GetSourceChannelsDataBlocks(out sources, out keyIndex, startTime, endTime) || keyIndex < 0)
			{
				return false;
			}
			List<MathDataBlock> blocks = new List<MathDataBlock>();
			TimeRegion region = new TimeRegion(startTime, endTime);
			foreach (DataBlock source in sources[keyIndex])
			{
				MathDataBlock block = CopyTimes(source, region, InvalidBlockHandler);
				if (block != null)
				{
					blocks.Add(block);
				}
			}
			if (blocks.Count == 0)
			{
				return false;
			}
			if (append)
			{
				AppendBlocks(blocks);
			}
			else
			{
				InsertBlocks(blocks, true, startTime, endTime);
			}
			return true;
		}

		/// <summary>
		/// The blocks of each channel source that meet the time range, and the index of the key
		/// source among them.
		/// </summary>
		protected virtual bool GetSourceChannelsDataBlocks(out List<DataBlock>[] aSources, out int nKeyIndex, long minTime, long maxTime)
		{
			aSources = new List<DataBlock>[Sources.Count];
			nKeyIndex = -1;
			Channel key = KeyChannel;
			for (int i = 0; i < Sources.Count; i++)
			{
				aSources[i] = new List<DataBlock>();
				Channel channel = Sources[i] as Channel;
				if (channel == null || channel.Data == null)
				{
					continue;
				}
				if (ReferenceEquals(channel, key))
				{
					nKeyIndex = i;
				}
				foreach (DataBlock block in channel.Data)
				{
					if (block.Times.Count > 0 && block.Times.Start <= maxTime && block.Times.End >= minTime)
					{
						aSources[i].Add(block);
					}
				}
			}
			return nKeyIndex >= 0;
		}

		protected void InsertBlocks(List<MathDataBlock> blocks, bool continuous, long eraseStart, long eraseEnd)
		{
			Blocks.Insert(blocks, continuous, eraseStart, eraseEnd);
		}

		protected void AppendBlocks(List<MathDataBlock> blocks)
		{
			Blocks.Append(blocks);
		}

		/// <summary>
		/// The lap markers of the data selection, or null.
		/// </summary>
		protected LapMarkers LapMarkers
		{
			get { return m_lapMarkers; }
		}

		/// <summary>
		/// The lap markers' channel data times changed: the blocks are built again.
		/// </summary>
		protected virtual void LapMarkersChannelDataTimesChanged(object sender, TimesChangedEventArgs e)
		{
			Invalidate();
			OnDataChanged(new DataChangedEventArgs(this, e.Region));
		}

		protected override void DataSelectionChanged(DataSelection newDataSelection)
		{
			if (m_lapMarkers != null)
			{
				m_lapMarkers.ChannelDataTimesChanged -= LapMarkersChannelDataTimesChanged;
			}
			m_lapMarkers = newDataSelection == null ? null : newDataSelection.LapMarkers;
			if (m_lapMarkers != null)
			{
				m_lapMarkers.ChannelDataTimesChanged += LapMarkersChannelDataTimesChanged;
			}
			base.DataSelectionChanged(newDataSelection);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && m_lapMarkers != null)
			{
				m_lapMarkers.ChannelDataTimesChanged -= LapMarkersChannelDataTimesChanged;
				m_lapMarkers = null;
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// A channel whose each value is an operation on the source's value at that sample.
	/// </summary>
	public class UnaryChannelOperator : MathChannel
	{
		private readonly UnaryOperation m_operation;

		public UnaryChannelOperator(Channel source, UnaryOperation operation)
			: base(source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			if (operation == null)
			{
				throw new ArgumentNullException("operation");
			}
			m_operation = operation;
			SetInvalidBlockHandler(CalculateBlock);
		}

		public override QuantifiedName Name
		{
			get { return ((Channel)Sources[0]).Name; }
		}

		private void CalculateBlock(MathDataBlock block, ref double[] values, int startIndex, int endIndex)
		{
			Channel source = (Channel)Sources[0];
			for (int i = startIndex; i <= endIndex; i++)
			{
				double value;
				bool exact;
				values[i] = source.GetValueAtTime(block.Times[i], InterpolationMode.Linear, out value, out exact)
					? m_operation(value) : double.NaN;
			}
		}

		public override object Clone()
		{
			return new UnaryChannelOperator((Channel)CloneSource(0), m_operation);
		}
	}

	/// <summary>
	/// A channel whose values combine the key channel's samples with another provider's value at
	/// the same times (NaN where it has none).
	/// </summary>
	internal sealed class BinaryChannelOperator : MathChannel
	{
		private readonly Func<double, double, double> m_operation;

		private BinaryChannelOperator(Channel key, ValueProvider other, Func<double, double, double> operation)
			: base(key, other)
		{
			m_operation = operation;
			SetInvalidBlockHandler(CalculateBlock);
		}

		public static Channel Create(Channel key, ValueProvider other, Func<double, double, double> operation)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			return new BinaryChannelOperator(key, other, operation);
		}

		public override QuantifiedName Name
		{
			get { return ((Channel)Sources[0]).Name; }
		}

		private void CalculateBlock(MathDataBlock block, ref double[] values, int startIndex, int endIndex)
		{
			Channel key = (Channel)Sources[0];
			ValueProvider other = (ValueProvider)Sources[1];
			for (int i = startIndex; i <= endIndex; i++)
			{
				long time = block.Times[i];
				double a;
				bool exact;
				double b = double.NaN;
				if (key.GetValueAtTime(time, InterpolationMode.Linear, out a, out exact) && other.GetValueAtTime(time, ref b))
				{
					values[i] = m_operation(a, b);
				}
				else
				{
					values[i] = double.NaN;
				}
			}
		}

		public override object Clone()
		{
			return new BinaryChannelOperator((Channel)CloneSource(0), (ValueProvider)CloneSource(1), m_operation);
		}
	}

	/// <summary>
	/// A channel of the data selection found by its name, or by its common role, when the data
	/// selection is set.
	/// </summary>
	internal sealed class NamedChannel : Channel
	{
		private readonly QuantifiedName m_name;
		private readonly bool m_anyQuantity;
		private readonly CommonChannel? m_common;
		private Channel m_channel;

		public NamedChannel(QuantifiedName name)
			: this(name, false)
		{
		}

		/// <summary>
		/// With <paramref name="anyQuantity"/>, the channel of that name in the quantity the data
		/// selection has it in (the quantity of the name itself first).
		/// </summary>
		public NamedChannel(QuantifiedName name, bool anyQuantity)
		{
			m_name = name;
			m_anyQuantity = anyQuantity;
		}

		public NamedChannel(CommonChannel common)
		{
			m_common = common;
		}

		public override QuantifiedName Name
		{
			get
			{
				if (m_name != null && !(m_anyQuantity && m_channel != null))
				{
					return m_name;
				}
				return m_channel != null ? m_channel.Name : new QuantifiedName(m_common.ToString());
			}
		}

		public override IDataBlocks Data
		{
			get { return m_channel != null ? m_channel.Data : new MathDataBlocks(null); }
		}

		public override DataState State
		{
			get { return m_channel != null ? m_channel.State : DataState.NoData; }
		}

		public override DataAvailability Availability
		{
			get { return m_channel != null ? m_channel.Availability : DataAvailability.NotAvailable; }
		}

		protected override void DataSelectionChanged(DataSelection newDataSelection)
		{
			if (m_channel != null)
			{
				m_channel.DataChanged -= SourceDataChanged;
				m_channel.StateChanged -= SourceStateChanged;
			}
			m_channel = null;
			QuantifiedName name = m_name;
			if (name == null && newDataSelection != null && newDataSelection.ADM != null && newDataSelection.ADM.CommonChannels != null)
			{
				name = CommonName(newDataSelection.ADM.CommonChannels, m_common.Value);
			}
			if (m_anyQuantity && newDataSelection != null && newDataSelection.ChannelNames != null && !newDataSelection.ChannelNames.Contains(name))
			{
				name = newDataSelection.ChannelNames.FirstOrDefault(n => n.Name == m_name.Name) ?? name;
			}
			if (name != null && newDataSelection != null)
			{
				m_channel = newDataSelection.GetChannel(name);
			}
			if (m_channel != null)
			{
				m_channel.DataChanged += SourceDataChanged;
				m_channel.StateChanged += SourceStateChanged;
			}
			base.DataSelectionChanged(newDataSelection);
		}

		private static QuantifiedName CommonName(CommonChannels channels, CommonChannel common)
		{
			switch (common)
			{
				case CommonChannel.Distance: return channels.Distance;
				case CommonChannel.LapDistance: return channels.LapDistance;
				case CommonChannel.Speed: return channels.Speed;
				case CommonChannel.Latitude: return channels.Latitude;
				case CommonChannel.Longitude: return channels.Longitude;
				case CommonChannel.Altitude: return channels.Altitude;
				case CommonChannel.Heading: return channels.Heading;
				default: return channels.GlobalTime;
			}
		}

		public override object Clone()
		{
			return m_name != null ? new NamedChannel(m_name, m_anyQuantity) : new NamedChannel(m_common.Value);
		}
	}
}
