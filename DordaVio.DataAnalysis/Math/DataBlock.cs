using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// Converts between seconds and the time unit of the data model: 100 ns ticks, as in
	/// <see cref="TimeSpan.Ticks"/>.
	/// </summary>
	public static class Time
	{
		public const long TicksPerSecond = TimeSpan.TicksPerSecond;

		public static double ToSeconds(long time)
		{
			return (double)time / TicksPerSecond;
		}

		public static long FromSeconds(double seconds)
		{
			return (long)Math.Round(seconds * TicksPerSecond);
		}
	}

	/// <summary>
	/// A run of samples: their times and values. <see cref="Join"/> tells whether the block
	/// continues the one before it without a break.
	/// </summary>
	public abstract class DataBlock : IDisposable
	{
		public abstract ITimeArray Times { get; }

		public abstract IValueArray Values { get; }

		public bool Join { get; protected set; }

		/// <summary>
		/// The value at a time inside the block, linear between samples.
		/// </summary>
		public virtual bool GetValueAtTime(long nTime, ref double dValue)
		{
			ITimeArray times = Times;
			int count = times.Count;
			if (count == 0 || nTime < times.Start || nTime > times.End)
			{
				return false;
			}
			int index = ChannelLookup.IndexAtOrBefore(times, nTime);
			IValueArray values = Values;
			if (times[index] == nTime || index == count - 1)
			{
				dValue = values[index];
			}
			else
			{
				dValue = ChannelLookup.Interpolate(times[index], values[index], times[index + 1], values[index + 1], nTime);
			}
			return true;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// The blocks of a channel, in time order.
	/// </summary>
	public interface IDataBlocks : IEnumerable<DataBlock>, IDisposable
	{
		int Count { get; }

		DataBlock this[int index] { get; }
	}

	/// <summary>
	/// Fills the values of a math block from <paramref name="startIndex"/> to
	/// <paramref name="endIndex"/> (both included).
	/// </summary>
	public delegate void InvalidBlockHandler(MathDataBlock block, ref double[] values, int startIndex, int endIndex);

	/// <summary>
	/// A data block the math engine owns: it can grow and be trimmed, and values marked dirty are
	/// worked out by its <see cref="BlockHandler"/> when they are read.
	/// </summary>
	public class MathDataBlock : DataBlock
	{
		private MathTimeArray m_times;
		private double[] m_values;
		private readonly InvalidBlockHandler m_handler;
		private int m_dirtyLowerBound = -1;
		private int m_dirtyUpperBound = -1;

		public MathDataBlock(ITimeArray times, double[] values, bool continuous)
			: this(times, values, continuous, null)
		{
		}

		public MathDataBlock(ITimeArray times, double[] values, bool continuous, InvalidBlockHandler handler)
		{
			if (times == null)
			{
				throw new ArgumentNullException("times");
			}
			if (values == null)
			{
				throw new ArgumentNullException("values");
			}
			if (values.Length < times.Count)
			{
				throw new ArgumentException("There must be a value for each time", "values");
			}
			m_times = MathTimeArray.From(times);
			m_values = values;
			m_handler = handler;
			Join = continuous;
		}

		public override ITimeArray Times
		{
			get { return m_times; }
		}

		/// <summary>
		/// The values, with any dirty ones worked out first.
		/// </summary>
		public override IValueArray Values
		{
			get { return GetValues(true); }
		}

		public InvalidBlockHandler BlockHandler
		{
			get { return m_handler; }
		}

		public bool Dirty
		{
			get { return m_dirtyLowerBound >= 0; }
		}

		public int DirtyLowerBound
		{
			get { return m_dirtyLowerBound; }
		}

		public int DirtyUpperBound
		{
			get { return m_dirtyUpperBound; }
		}

		internal double[] RawValues
		{
			get { return m_values; }
		}

		public int GetValuesSize()
		{
			return m_times.Count;
		}

		/// <summary>
		/// Gets the values; with <paramref name="calculate"/> the dirty ones are worked out first.
		/// </summary>
		public MathValueArray GetValues(bool calculate)
		{
			if (calculate && Dirty && m_handler != null)
			{
				int lower = m_dirtyLowerBound;
				int upper = m_dirtyUpperBound;
				m_dirtyLowerBound = m_dirtyUpperBound = -1;
				m_handler(this, ref m_values, lower, upper);
			}
			return new MathValueArray(this);
		}

		/// <summary>
		/// Marks values from <paramref name="lowerBound"/> to <paramref name="upperBound"/> for
		/// working out again; the dirty range grows to cover every range marked.
		/// </summary>
		public void MarkDirty(int lowerBound, int upperBound)
		{
			int count = GetValuesSize();
			if (count == 0)
			{
				return;
			}
			lowerBound = Math.Max(0, lowerBound);
			upperBound = Math.Min(count - 1, upperBound);
			if (upperBound < lowerBound)
			{
				return;
			}
			if (Dirty)
			{
				lowerBound = Math.Min(lowerBound, m_dirtyLowerBound);
				upperBound = Math.Max(upperBound, m_dirtyUpperBound);
			}
			m_dirtyLowerBound = lowerBound;
			m_dirtyUpperBound = upperBound;
		}

		/// <summary>
		/// Grows the block to <paramref name="size"/> samples; a periodic block's times run on at
		/// its interval, an aperiodic block's new times are to be copied in.
		/// </summary>
		public void Extend(int size)
		{
			if (size < GetValuesSize())
			{
				throw new ArgumentOutOfRangeException("size");
			}
			if (size > m_values.Length)
			{
				Array.Resize(ref m_values, size);
			}
			m_times.Resize(size);
		}

		/// <summary>
		/// Drops the samples before <paramref name="time"/>.
		/// </summary>
		public void TrimStart(long time, bool continuous)
		{
			int count = GetValuesSize();
			int remove = 0;
			while (remove < count && m_times[remove] < time)
			{
				remove++;
			}
			if (remove > 0)
			{
				double[] rest = new double[count - remove];
				Array.Copy(m_values, remove, rest, 0, rest.Length);
				m_values = rest;
				m_times.RemoveStart(remove);
				if (Dirty)
				{
					m_dirtyUpperBound -= remove;
					m_dirtyLowerBound = Math.Max(0, m_dirtyLowerBound - remove);
					if (m_dirtyUpperBound < 0)
					{
						m_dirtyLowerBound = m_dirtyUpperBound = -1;
					}
				}
			}
			Join = continuous;
		}

		/// <summary>
		/// Drops the samples after <paramref name="time"/>.
		/// </summary>
		public void TrimEnd(long time)
		{
			int count = GetValuesSize();
			while (count > 0 && m_times[count - 1] > time)
			{
				count--;
			}
			m_times.Resize(count);
			if (Dirty)
			{
				m_dirtyUpperBound = Math.Min(m_dirtyUpperBound, count - 1);
				if (m_dirtyUpperBound < m_dirtyLowerBound)
				{
					m_dirtyLowerBound = m_dirtyUpperBound = -1;
				}
			}
		}

		/// <summary>
		/// Finds the sample nearest <paramref name="time"/> in the direction of
		/// <paramref name="searchMode"/>: Next is the first after it, Previous the last before it,
		/// Nearest the closest. The sample must lie between the minimum and maximum times.
		/// </summary>
		public bool FindNearestValueTime(long time, SearchMode searchMode, long minTime, long maxTime, out int index)
		{
			index = ChannelLookup.Find(m_times, time, searchMode);
			if (index < 0 || m_times[index] < minTime || m_times[index] > maxTime)
			{
				index = -1;
				return false;
			}
			return true;
		}
	}
}
