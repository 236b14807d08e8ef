using System;
using System.Security.Permissions;

namespace DordaVio.DataAccess
{
	/// <summary>
	/// Defines a read-only, unmanaged version of a Region Marker
	/// </summary>
	[SecurityPermission(SecurityAction.InheritanceDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
	[SecurityPermission(SecurityAction.Demand, Flags=SecurityPermissionFlag.UnmanagedCode)]
	public class RegionMarker
	{
		private long m_id;
	    private long m_time;
		private long m_timeOffset;			// time from lap start
		private double m_distanceOffset;	// distance along track from lap start
		private int m_number;
		private byte m_fromRealBeacon;

		/// <summary>
		/// Only this library can construct markers. The pointer is read during this call and is not
		/// kept.
		/// </summary>
		unsafe internal RegionMarker(InternalRegionMarker* pRegionMarker)
		{
			FillFromInternal(pRegionMarker);
		}

		#region Properties
		public long Id
		{
			get
			{
				return m_id;
			}
		}

		public long Time
		{
			get
			{
				return m_time;
			}
		}

		/// <summary>
		/// Gets the time offset from the start of the lap which contains this marker.
		/// </summary>
		public long TimeOffset
		{
			get
			{
				return m_timeOffset;
			}
		}

		/// <summary>
		/// Gets the distance offset from the start of the lap which contains this marker.
		/// </summary>
		public double DistanceOffset
		{
			get
			{
				return m_distanceOffset;
			}
		}

		/// <summary>
		/// Gets the lap number of the lap this marker is contained within.
		/// </summary>
		[Obsolete("Use the Number property instead", true)]
		public int LapNumber
		{
			// Returns the same field as Number. Any use fails to compile because the Obsolete
			// attribute is marked as an error.
			get
			{
				return m_number;
			}
		}

		public int Number
		{
			get
			{
				return m_number;
			}
		}

		/// <summary>
		/// Gets which beacon channel (1-4) that this marker was triggered by.
		/// </summary>
		[Obsolete("Use the FromRealBeacon property instead", true)]
		public byte FromRealLapBeacon
		{
			// Returns the same field as FromRealBeacon, and using it is likewise a compile error.
			get
			{
				return m_fromRealBeacon;
			}
		}

		public byte FromRealBeacon
		{
			get
			{
				return m_fromRealBeacon;
			}
		}

		#endregion

		/// <summary>
		/// Every value is copied once here, so the marker never changes afterwards and holds no
		/// reference into native memory.
		/// </summary>
		unsafe private void FillFromInternal(InternalRegionMarker* pRegionMarker)
		{
			m_id = Module1.mh(pRegionMarker);
			m_time = Module1.mg(pRegionMarker);
			m_timeOffset = Module1.mf(pRegionMarker);
			m_distanceOffset = Module1.me(pRegionMarker);
			m_number = Module1.md(pRegionMarker);
			m_fromRealBeacon = Module1.mc(pRegionMarker);
		}
	}
}
