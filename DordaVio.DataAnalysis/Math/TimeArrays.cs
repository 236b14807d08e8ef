using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// The sample times of a data block, in <see cref="Time"/> units.
	/// </summary>
	public interface ITimeArray : IEnumerable<long>
	{
		long Start { get; }
		long End { get; }
		/// <summary>The time between samples of a periodic array.</summary>
		long Interval { get; }
		bool Periodic { get; }
		int Count { get; }
		long this[int index] { get; }
		/// <summary>Whether the time lies between the first and last sample.</summary>
		bool Intersects(long time);
		void CopyToArray(long[] destination, int sourceIndex, int destinationIndex, int count);
		void CopyToBuffer(IntPtr buffer, int startIndex, int count);
		ITimeArray Clone();
	}

	/// <summary>
	/// The sample values of a data block.
	/// </summary>
	public interface IValueArray : IEnumerable<double>
	{
		int Count { get; }
		double this[int index] { get; }
		void CopyToArray(double[] destination, int sourceIndex, int destinationIndex, int count);
		void CopyToBuffer(IntPtr buffer, int startIndex, int count);
	}

	/// <summary>
	/// A time array the math engine can grow, trim and copy into.
	/// </summary>
	public abstract class MathTimeArray : ITimeArray
	{
		public abstract long Start { get; }
		public abstract long Interval { get; }
		public abstract bool Periodic { get; }
		public abstract int Count { get; }
		public abstract long this[int index] { get; }
		public abstract ITimeArray Clone();

		public long End
		{
			get { return Count == 0 ? Start : this[Count - 1]; }
		}

		public bool Intersects(long time)
		{
			return Count > 0 && time >= Start && time <= End;
		}

		public void CopyToArray(long[] destination, int sourceIndex, int destinationIndex, int count)
		{
			for (int i = 0; i < count; i++)
			{
				destination[destinationIndex + i] = this[sourceIndex + i];
			}
		}

		public void CopyToBuffer(IntPtr buffer, int startIndex, int count)
		{
			long[] copy = new long[count];
			CopyToArray(copy, startIndex, 0, count);
			System.Runtime.InteropServices.Marshal.Copy(copy, 0, buffer, count);
		}

		/// <summary>
		/// Copies the times of <paramref name="source"/> in from <paramref name="destinationIndex"/>
		/// on; a periodic array keeps its own times.
		/// </summary>
		public virtual void Copy(ITimeArray source, int destinationIndex)
		{
		}

		/// <summary>Sets the number of samples, keeping the first ones.</summary>
		internal abstract void Resize(int count);

		/// <summary>Drops the first <paramref name="count"/> samples.</summary>
		internal abstract void RemoveStart(int count);

		public IEnumerator<long> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// A math copy of any time array.
		/// </summary>
		internal static MathTimeArray From(ITimeArray times)
		{
			MathTimeArray math = times as MathTimeArray;
			if (math != null)
			{
				return math;
			}
			if (times.Periodic)
			{
				return new PeriodicTimeArray(times.Start, times.Interval, times.Count);
			}
			long[] copy = new long[times.Count];
			times.CopyToArray(copy, 0, 0, copy.Length);
			return new AperiodicTimeArray(copy);
		}
	}

	/// <summary>
	/// Samples at a fixed interval from a start time.
	/// </summary>
	public sealed class PeriodicTimeArray : MathTimeArray
	{
		private long m_start;
		private readonly long m_interval;
		private int m_count;

		public PeriodicTimeArray(long start, long interval, int count)
		{
			if (interval <= 0)
			{
				throw new ArgumentOutOfRangeException("interval");
			}
			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}
			m_start = start;
			m_interval = interval;
			m_count = count;
		}

		public override long Start { get { return m_start; } }
		public override long Interval { get { return m_interval; } }
		public override bool Periodic { get { return true; } }
		public override int Count { get { return m_count; } }

		public override long this[int index]
		{
			get
			{
				if (index < 0 || index >= m_count)
				{
					throw new IndexOutOfRangeException();
				}
				return m_start + index * m_interval;
			}
		}

		public override ITimeArray Clone()
		{
			return new PeriodicTimeArray(m_start, m_interval, m_count);
		}

		internal override void Resize(int count)
		{
			m_count = count;
		}

		internal override void RemoveStart(int count)
		{
			m_start += count * m_interval;
			m_count -= count;
		}
	}

	/// <summary>
	/// Samples at the times given, in increasing order.
	/// </summary>
	public sealed class AperiodicTimeArray : MathTimeArray
	{
		private long[] m_times;
		private int m_count;

		public AperiodicTimeArray(long[] times)
		{
			if (times == null)
			{
				throw new ArgumentNullException("times");
			}
			m_times = times;
			m_count = times.Length;
		}

		public override long Start { get { return m_count == 0 ? 0 : m_times[0]; } }

		/// <summary>The average interval between samples.</summary>
		public override long Interval { get { return m_count < 2 ? 0 : (End - Start) / (m_count - 1); } }

		public override bool Periodic { get { return false; } }
		public override int Count { get { return m_count; } }

		public override long this[int index]
		{
			get
			{
				if (index < 0 || index >= m_count)
				{
					throw new IndexOutOfRangeException();
				}
				return m_times[index];
			}
		}

		public override ITimeArray Clone()
		{
			long[] copy = new long[m_count];
			Array.Copy(m_times, copy, m_count);
			return new AperiodicTimeArray(copy);
		}

		public override void Copy(ITimeArray source, int destinationIndex)
		{
			if (destinationIndex + source.Count > m_count)
			{
				throw new ArgumentOutOfRangeException("destinationIndex");
			}
			source.CopyToArray(m_times, 0, destinationIndex, source.Count);
		}

		internal override void Resize(int count)
		{
			if (count > m_times.Length)
			{
				Array.Resize(ref m_times, count);
			}
			m_count = count;
		}

		internal override void RemoveStart(int count)
		{
			long[] rest = new long[m_count - count];
			Array.Copy(m_times, count, rest, 0, rest.Length);
			m_times = rest;
			m_count = rest.Length;
		}
	}

	/// <summary>
	/// The values of a math data block.
	/// </summary>
	public sealed class MathValueArray : IValueArray
	{
		private readonly MathDataBlock m_block;

		internal MathValueArray(MathDataBlock block)
		{
			m_block = block;
		}

		public int Count
		{
			get { return m_block.GetValuesSize(); }
		}

		public double this[int index]
		{
			get
			{
				if (index < 0 || index >= Count)
				{
					throw new IndexOutOfRangeException();
				}
				return m_block.RawValues[index];
			}
			set
			{
				if (index < 0 || index >= Count)
				{
					throw new IndexOutOfRangeException();
				}
				m_block.RawValues[index] = value;
			}
		}

		public void CopyToArray(double[] destination, int sourceIndex, int destinationIndex, int count)
		{
			Array.Copy(m_block.RawValues, sourceIndex, destination, destinationIndex, count);
		}

		public void CopyToBuffer(IntPtr buffer, int startIndex, int count)
		{
			System.Runtime.InteropServices.Marshal.Copy(m_block.RawValues, startIndex, buffer, count);
		}

		/// <summary>
		/// Copies all of <paramref name="source"/>'s values in from <paramref name="destinationIndex"/> on.
		/// </summary>
		public void Copy(IValueArray source, int destinationIndex)
		{
			if (destinationIndex + source.Count > Count)
			{
				throw new ArgumentOutOfRangeException("destinationIndex");
			}
			source.CopyToArray(m_block.RawValues, 0, destinationIndex, source.Count);
		}

		public IEnumerator<double> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return m_block.RawValues[i];
			}
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
