using System;
using System.Security.Permissions;

namespace DordaVio.DataAccess
{
	/// <summary>
	/// Defines a read-only, unmanaged version of a Split Marker
	/// </summary>
	[SecurityPermission(SecurityAction.InheritanceDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
	[SecurityPermission(SecurityAction.Demand, Flags=SecurityPermissionFlag.UnmanagedCode)]
	public class SplitMarker
	{
        private long m_id;
        private long m_time;
		private long m_timeOffset;		    // Time from start of lap
		private double m_distanceOffset;	// Distance from start of lap
		private byte m_splitCode;			// Split code

		/// <summary>
		/// Only this library can construct split markers. The pointer is read during this call and
		/// is not kept.
		/// </summary>
		unsafe internal SplitMarker(InternalSplitMarker* pSplitMarker)
		{
			FillFromInternal(pSplitMarker);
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
		/// Gets the time offset from the start of the lap which contains the split.
		/// </summary>
		public long TimeOffset
		{
			get
			{
				return m_timeOffset;
			}
		}

		/// <summary>
		/// Gets the distance offset from the start of the lap which contains the split.
		/// </summary>
		public double DistanceOffset
		{
			get
			{
				return m_distanceOffset;
			}
		}

		/// <summary>
		/// Gets the split code of the split marker.
		/// </summary>
		public byte SplitCode
		{
			// This is the raw byte as copied, with no range check.
			get
			{
				return m_splitCode;
			}
		}

		#endregion

		/// <summary>
		/// All five values are copied here and never written again, so the split marker is a fixed
		/// snapshot with no link back to native memory.
		/// </summary>
		unsafe private void FillFromInternal(InternalSplitMarker* pSplitMarker)
		{
			m_id = Module1.mb(pSplitMarker);
            m_time = Module1.ma(pSplitMarker);
            m_timeOffset = Module1.lz(pSplitMarker);
			m_distanceOffset = Module1.ly(pSplitMarker);
			m_splitCode = Module1.lx(pSplitMarker);
		}

	}
}
