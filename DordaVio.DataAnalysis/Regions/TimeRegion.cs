using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A span of time from <see cref="Start"/> to <see cref="End"/>, both included, in
	/// <see cref="Time"/> units. Regions are equal when their start and end are.
	/// </summary>
	[Serializable]
	public class TimeRegion : IEquatable<TimeRegion>
	{
		private static readonly TimeRegion s_entireOuting = new TimeRegion(long.MinValue, long.MaxValue, "Entire Outing", false);

		public TimeRegion(long start, long end)
			: this(start, end, string.Empty, false)
		{
		}

		public TimeRegion(long start, long end, string description, bool hidden)
			: this(start, end, description, hidden, double.NaN)
		{
		}

		/// <summary>
		/// Creates a region that carries an identifier, such as its lap number.
		/// </summary>
		public TimeRegion(long start, long end, string description, bool hidden, double identifier)
		{
			if (end < start)
			{
				throw new ArgumentException("The end of a region cannot be before its start", "end");
			}
			Start = start;
			End = end;
			Description = description;
			Hidden = hidden;
			Identifier = identifier;
			AverageSpeed = double.NaN;
		}

		/// <summary>
		/// The region that stands for all of an outing's data, whatever its times.
		/// </summary>
		public static TimeRegion EntireOuting
		{
			get { return s_entireOuting; }
		}

		public long Start { get; private set; }

		public long End { get; private set; }

		public long Range
		{
			get { return End - Start; }
		}

		public double RangeSeconds
		{
			get { return Time.ToSeconds(Range); }
		}

		public string Description { get; private set; }

		public bool Hidden { get; private set; }

		/// <summary>
		/// The region's identifier (a lap number, for example), or NaN when it has none.
		/// </summary>
		public double Identifier { get; private set; }

		public bool HasIdentifier
		{
			get { return !double.IsNaN(Identifier); }
		}

		/// <summary>
		/// The average speed over the region where the host has worked it out, else NaN.
		/// </summary>
		public double AverageSpeed { get; private set; }

		/// <summary>
		/// Whether the host has set the lap properties (<see cref="AverageSpeed"/>, <see cref="IsSlow"/>).
		/// </summary>
		public bool ExtendedPropertiesSet { get; private set; }

		/// <summary>
		/// Whether the slow-lap filter finds the region slow.
		/// </summary>
		public bool IsSlow { get; private set; }

		public void SetExtendedProperties(double averageSpeed, bool isSlow)
		{
			AverageSpeed = averageSpeed;
			IsSlow = isSlow;
			ExtendedPropertiesSet = true;
		}

		/// <summary>
		/// Whether the two regions share at least one instant.
		/// </summary>
		public bool Intersects(TimeRegion other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			return Start <= other.End && other.Start <= End;
		}

		/// <summary>
		/// The part of time both regions cover, or null when they do not meet.
		/// </summary>
		public TimeRegion Intersection(TimeRegion other)
		{
			if (!Intersects(other))
			{
				return null;
			}
			return new TimeRegion(Math.Max(Start, other.Start), Math.Min(End, other.End));
		}

		public bool Equals(TimeRegion other)
		{
			return !ReferenceEquals(other, null) && Start == other.Start && End == other.End;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as TimeRegion);
		}

		public override int GetHashCode()
		{
			return Start.GetHashCode() ^ (End.GetHashCode() * 31);
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(Description) ? Start + " - " + End : Description;
		}

		public static bool operator ==(TimeRegion left, TimeRegion right)
		{
			return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
		}

		public static bool operator !=(TimeRegion left, TimeRegion right)
		{
			return !(left == right);
		}
	}

	/// <summary>
	/// The regions (laps, segments...) of a data selection, in time order.
	/// </summary>
	public class TimeRegions : IReadOnlyList<TimeRegion>
	{
		private List<TimeRegion> m_regions = new List<TimeRegion>();

		public int Count
		{
			get { return m_regions.Count; }
		}

		public TimeRegion this[int index]
		{
			get { return m_regions[index]; }
		}

		/// <summary>
		/// Replaces the regions and raises <see cref="Changed"/>.
		/// </summary>
		public void Set(IEnumerable<TimeRegion> regions)
		{
			List<TimeRegion> sorted = new List<TimeRegion>(regions);
			sorted.Sort((a, b) => a.Start.CompareTo(b.Start));
			m_regions = sorted;
			OnChanged(EventArgs.Empty);
		}

		public IEnumerator<TimeRegion> GetEnumerator()
		{
			return m_regions.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public event EventHandler Changed;

		public event EventHandler ExtendedPropertiesChanged;

		public event EventHandler Terminating;

		protected virtual void OnChanged(EventArgs e)
		{
			EventHandler handler = Changed;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnExtendedPropertiesChanged(EventArgs e)
		{
			EventHandler handler = ExtendedPropertiesChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		protected virtual void OnTerminating(EventArgs e)
		{
			EventHandler handler = Terminating;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
