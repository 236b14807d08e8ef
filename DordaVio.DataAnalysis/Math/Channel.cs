using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A channel: values over time, held in data blocks. The look-ups work on <see cref="Data"/>;
	/// the operators make math channels.
	/// </summary>
	public abstract class Channel : ValueProvider, IData<QuantifiedName, IDataBlocks>
	{
		private bool m_cacheResults;
		private bool m_key;

		protected Channel(params DataProvider[] sources)
			: base(sources)
		{
		}

		public virtual QuantifiedName Name
		{
			get { return new QuantifiedName(GetType().Name); }
		}

		public abstract IDataBlocks Data { get; }

		/// <summary>
		/// Whether a math channel keeps its results rather than working them out on each read.
		/// </summary>
		public virtual bool CacheResults
		{
			get { return m_cacheResults; }
			set { m_cacheResults = value; }
		}

		/// <summary>
		/// Whether this channel's sample times are the ones a math channel built on it uses.
		/// </summary>
		public virtual bool Key
		{
			get { return m_key; }
			set { m_key = value; }
		}

		#region Look-ups

		public override bool GetValueAtTime(long time, ref double value)
		{
			double result;
			bool exact;
			if (GetValueAtTime(time, InterpolationMode.Linear, out result, out exact))
			{
				value = result;
				return true;
			}
			return false;
		}

		/// <summary>
		/// The value at <paramref name="time"/>. Between two samples of a block, or across a gap to a
		/// block that joins the one before it, the mode decides; <see cref="InterpolationMode.Connected"/>
		/// bridges any gap. Outside the data there is no value.
		/// </summary>
		public virtual bool GetValueAtTime(long time, InterpolationMode mode, out double value, out bool exactSample)
		{
			value = double.NaN;
			exactSample = false;
			IDataBlocks blocks = Data;
			if (blocks == null)
			{
				return false;
			}
			for (int b = 0; b < blocks.Count; b++)
			{
				DataBlock block = blocks[b];
				ITimeArray times = block.Times;
				if (times.Count == 0)
				{
					continue;
				}
				if (time > times.End)
				{
					continue;
				}
				if (time >= times.Start)
				{
					int index = ChannelLookup.IndexAtOrBefore(times, time);
					IValueArray values = block.Values;
					if (times[index] == time)
					{
						value = values[index];
						exactSample = true;
						return true;
					}
					value = ChannelLookup.Between(times[index], values[index], times[index + 1], values[index + 1], time, mode);
					return true;
				}
				// The time falls in the gap before this block.
				if (b == 0 || !(block.Join || mode == InterpolationMode.Connected))
				{
					return false;
				}
				DataBlock previous = blocks[b - 1];
				ITimeArray previousTimes = previous.Times;
				if (previousTimes.Count == 0)
				{
					return false;
				}
				int last = previousTimes.Count - 1;
				value = ChannelLookup.Between(previousTimes[last], previous.Values[last], times.Start, block.Values[0], time, mode);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The value at the time, or else the value of the sample nearest it.
		/// </summary>
		public bool GetValueAtOrNearestToTime(long time, out double value)
		{
			return GetValueAtOrNearestToTime(time, InterpolationMode.Linear, out value);
		}

		public bool GetValueAtOrNearestToTime(long time, InterpolationMode mode, out double value)
		{
			bool exact;
			if (GetValueAtTime(time, mode, out value, out exact))
			{
				return true;
			}
			int block, point;
			if (FindNearestValueTime(time, SearchMode.Nearest, long.MinValue, long.MaxValue, out block, out point))
			{
				value = Data[block].Values[point];
				return true;
			}
			value = double.NaN;
			return false;
		}

		public virtual bool GetNextValue(ref long nTime, ref double dSampleValue)
		{
			bool discontinuity;
			return GetNextValue(ref nTime, ref dSampleValue, out discontinuity);
		}

		/// <summary>
		/// Moves to the first sample after <paramref name="nTime"/>; <paramref name="bDiscontinuity"/>
		/// tells whether it starts a block that does not join the one before.
		/// </summary>
		public virtual bool GetNextValue(ref long nTime, ref double dSampleValue, out bool bDiscontinuity)
		{
			bDiscontinuity = false;
			IDataBlocks blocks = Data;
			if (blocks == null)
			{
				return false;
			}
			for (int b = 0; b < blocks.Count; b++)
			{
				ITimeArray times = blocks[b].Times;
				if (times.Count == 0 || times.End <= nTime)
				{
					continue;
				}
				int index = ChannelLookup.Find(times, nTime, SearchMode.Next);
				bDiscontinuity = index == 0 && b > 0 && !blocks[b].Join;
				nTime = times[index];
				dSampleValue = blocks[b].Values[index];
				return true;
			}
			return false;
		}

		public virtual bool GetPreviousValue(ref long nTime, ref double dSampleValue)
		{
			bool discontinuity;
			return GetPreviousValue(ref nTime, ref dSampleValue, out discontinuity);
		}

		/// <summary>
		/// Moves to the last sample before <paramref name="nTime"/>; <paramref name="bDiscontinuity"/>
		/// tells whether a break between blocks lies between the two.
		/// </summary>
		public virtual bool GetPreviousValue(ref long nTime, ref double dSampleValue, out bool bDiscontinuity)
		{
			bDiscontinuity = false;
			IDataBlocks blocks = Data;
			if (blocks == null)
			{
				return false;
			}
			for (int b = blocks.Count - 1; b >= 0; b--)
			{
				ITimeArray times = blocks[b].Times;
				if (times.Count == 0 || times.Start >= nTime)
				{
					continue;
				}
				int index = ChannelLookup.Find(times, nTime, SearchMode.Previous);
				bDiscontinuity = index == times.Count - 1 && b + 1 < blocks.Count && nTime > times.End && !blocks[b + 1].Join && nTime >= blocks[b + 1].Times.Start;
				nTime = times[index];
				dSampleValue = blocks[b].Values[index];
				return true;
			}
			return false;
		}

		/// <summary>
		/// The first time in the region at which the channel has <paramref name="value"/>: a sample
		/// with that value, or a crossing between two samples, placed by the mode.
		/// </summary>
		public virtual bool GetTimeAtValue(double value, TimeRegion searchRegion, InterpolationMode mode, out long time, out bool exactSample)
		{
			time = 0;
			exactSample = false;
			IDataBlocks blocks = Data;
			if (blocks == null)
			{
				return false;
			}
			TimeRegion region = searchRegion ?? TimeRegion.EntireOuting;
			bool havePrevious = false;
			long previousTime = 0;
			double previousValue = 0;
			foreach (DataBlock block in blocks)
			{
				ITimeArray times = block.Times;
				IValueArray values = block.Values;
				if (!block.Join && mode != InterpolationMode.Connected)
				{
					havePrevious = false;
				}
				for (int i = 0; i < times.Count; i++)
				{
					long t = times[i];
					if (t < region.Start)
					{
						continue;
					}
					if (t > region.End)
					{
						return false;
					}
					double v = values[i];
					if (v == value)
					{
						time = t;
						exactSample = true;
						return true;
					}
					if (havePrevious && (previousValue - value) * (v - value) < 0)
					{
						if (mode == InterpolationMode.Zoh || mode == InterpolationMode.AbsoluteAccuracyValueThenStart)
						{
							time = t;
						}
						else
						{
							time = previousTime + (long)Math.Round((t - previousTime) * (value - previousValue) / (v - previousValue));
						}
						return true;
					}
					havePrevious = true;
					previousTime = t;
					previousValue = v;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the sample nearest <paramref name="nTime"/> in the search direction, between the
		/// minimum and maximum times: its block and its index in the block.
		/// </summary>
		public virtual bool FindNearestValueTime(long nTime, SearchMode searchMode, long nMinTime, long nMaxTime, out int nBlock, out int nPoint)
		{
			nBlock = -1;
			nPoint = -1;
			IDataBlocks blocks = Data;
			if (blocks == null)
			{
				return false;
			}
			long bestDistance = long.MaxValue;
			for (int b = 0; b < blocks.Count; b++)
			{
				ITimeArray times = blocks[b].Times;
				int index = ChannelLookup.Find(times, nTime, searchMode);
				if (index < 0)
				{
					continue;
				}
				long t = times[index];
				if (t < nMinTime || t > nMaxTime)
				{
					continue;
				}
				long distance = Math.Abs(t - nTime);
				if (distance < bestDistance)
				{
					bestDistance = distance;
					nBlock = b;
					nPoint = index;
				}
			}
			return nBlock >= 0;
		}

		/// <summary>
		/// The block holding <paramref name="nTime"/>, else the nearest one in the search direction,
		/// or -1.
		/// </summary>
		public virtual int GetIndexOfNearestBlock(long nTime, bool bSearchForwards)
		{
			IDataBlocks blocks = Data;
			if (blocks == null)
			{
				return -1;
			}
			if (bSearchForwards)
			{
				for (int b = 0; b < blocks.Count; b++)
				{
					if (blocks[b].Times.Count > 0 && blocks[b].Times.End >= nTime)
					{
						return b;
					}
				}
			}
			else
			{
				for (int b = blocks.Count - 1; b >= 0; b--)
				{
					if (blocks[b].Times.Count > 0 && blocks[b].Times.Start <= nTime)
					{
						return b;
					}
				}
			}
			return -1;
		}

		#endregion

		#region Conversion

		public virtual Channel Convert(Unit unitFrom, Unit unitTo)
		{
			return Convert(Name.Quantity, unitFrom, unitTo);
		}

		/// <summary>
		/// The channel's values converted between two units of a quantity.
		/// </summary>
		public virtual Channel Convert(Quantity quantity, Unit unitFrom, Unit unitTo)
		{
			UnitsDatabase units = UnitsDatabase.Instance;
			return new UnaryChannelOperator(this, delegate(double v) { return units.Convert(v, quantity, unitFrom, unitTo); });
		}

		#endregion

		#region Statics

		/// <summary>
		/// A channel of the data selection it is given, by name, in any quantity.
		/// </summary>
		public static Channel GetChannel(string name)
		{
			return new NamedChannel(new QuantifiedName(name), true);
		}

		public static Channel GetChannel(string name, Quantity quantity)
		{
			return new NamedChannel(new QuantifiedName(name, quantity));
		}

		public static Channel GetChannel(QuantifiedName name)
		{
			return new NamedChannel(name);
		}

		/// <summary>
		/// The channel that plays a common role in the data selection it is given.
		/// </summary>
		public static Channel GetCommonChannel(CommonChannel channel)
		{
			return new NamedChannel(channel);
		}

		#endregion

		#region Operators

		public static Channel operator +(Channel a, Channel b) { return BinaryChannelOperator.Create(a, b, (x, y) => x + y); }
		public static Channel operator -(Channel a, Channel b) { return BinaryChannelOperator.Create(a, b, (x, y) => x - y); }
		public static Channel operator *(Channel a, Channel b) { return BinaryChannelOperator.Create(a, b, (x, y) => x * y); }
		public static Channel operator /(Channel a, Channel b) { return BinaryChannelOperator.Create(a, b, (x, y) => x / y); }
		public static Channel operator +(Channel a, Scalar b) { return BinaryChannelOperator.Create(a, b, (x, y) => x + y); }
		public static Channel operator -(Channel a, Scalar b) { return BinaryChannelOperator.Create(a, b, (x, y) => x - y); }
		public static Channel operator *(Channel a, Scalar b) { return BinaryChannelOperator.Create(a, b, (x, y) => x * y); }
		public static Channel operator /(Channel a, Scalar b) { return BinaryChannelOperator.Create(a, b, (x, y) => x / y); }
		public static Channel operator +(Scalar a, Channel b) { return BinaryChannelOperator.Create(b, a, (x, y) => y + x); }
		public static Channel operator -(Scalar a, Channel b) { return BinaryChannelOperator.Create(b, a, (x, y) => y - x); }
		public static Channel operator *(Scalar a, Channel b) { return BinaryChannelOperator.Create(b, a, (x, y) => y * x); }
		public static Channel operator /(Scalar a, Channel b) { return BinaryChannelOperator.Create(b, a, (x, y) => y / x); }
		public static Channel operator +(Channel a, double b) { return new UnaryChannelOperator(a, x => x + b); }
		public static Channel operator -(Channel a, double b) { return new UnaryChannelOperator(a, x => x - b); }
		public static Channel operator *(Channel a, double b) { return new UnaryChannelOperator(a, x => x * b); }
		public static Channel operator /(Channel a, double b) { return new UnaryChannelOperator(a, x => x / b); }
		public static Channel operator +(double a, Channel b) { return new UnaryChannelOperator(b, x => a + x); }
		public static Channel operator -(double a, Channel b) { return new UnaryChannelOperator(b, x => a - x); }
		public static Channel operator *(double a, Channel b) { return new UnaryChannelOperator(b, x => a * x); }
		public static Channel operator /(double a, Channel b) { return new UnaryChannelOperator(b, x => a / x); }
		public static Channel operator -(Channel a) { return new UnaryChannelOperator(a, x => -x); }

		public static Channel operator <(Channel a, Channel b) { return BinaryChannelOperator.Create(a, b, (x, y) => x < y ? 1 : 0); }
		public static Channel operator >(Channel a, Channel b) { return BinaryChannelOperator.Create(a, b, (x, y) => x > y ? 1 : 0); }
		public static Channel operator <=(Channel a, Channel b) { return BinaryChannelOperator.Create(a, b, (x, y) => x <= y ? 1 : 0); }
		public static Channel operator >=(Channel a, Channel b) { return BinaryChannelOperator.Create(a, b, (x, y) => x >= y ? 1 : 0); }
		public static Channel operator <(Channel a, double b) { return new UnaryChannelOperator(a, x => x < b ? 1 : 0); }
		public static Channel operator >(Channel a, double b) { return new UnaryChannelOperator(a, x => x > b ? 1 : 0); }
		public static Channel operator <=(Channel a, double b) { return new UnaryChannelOperator(a, x => x <= b ? 1 : 0); }
		public static Channel operator >=(Channel a, double b) { return new UnaryChannelOperator(a, x => x >= b ? 1 : 0); }

		#endregion
	}
}
