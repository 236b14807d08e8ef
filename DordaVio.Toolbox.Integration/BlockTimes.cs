/*
 * Provides two ITimeArray implementations for data blocks. TbxAperiodicTimeArray reads 64-bit
 * times straight out of a native SAFEARRAY: its constructor locks the array's data and keeps a
 * pointer to it, and Dispose or the finalizer unlocks it. DummyTimeArray has a start and an end
 * but no stored times. The native-backed count comes from the first dimension's bounds, and it
 * stays or becomes zero if a bound query or the lock fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.Toolbox.Integration.Native;


namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// Exposes a native SAFEARRAY of 64-bit times as an ITimeArray. Reads go through a raw pointer
	/// into the array's data and are not copied into managed memory; the array stays locked until
	/// Dispose, so its data cannot be freed or moved while it is read.
	/// </summary>
	internal class TbxAperiodicTimeArray : DataAnalysis.ITimeArray, IDisposable
	{

		/// <summary>
		/// Handle to the SAFEARRAY, kept so Dispose can pass it back to UnaccessData.
		/// </summary>
		private IntPtr m_ptrTimes;
		/// <summary>
		/// Points into the locked SAFEARRAY data; null until AccessData succeeds and again after
		/// Dispose.
		/// </summary>
		private unsafe long* m_pTimes;
		private int m_nCount;


		internal unsafe TbxAperiodicTimeArray(IntPtr ptrTimes)
		{
			m_ptrTimes = ptrTimes;
			int nLower = 0, nUpper = 0;

			uint nHr;
			if ((nHr = SafeArray.GetLBound(m_ptrTimes, 1, ref nLower)) == 0 &&
				(nHr = SafeArray.GetUBound(m_ptrTimes, 1, ref nUpper)) == 0 )
			{
				// Bounds are inclusive, so lower 0 and upper 9 give 10 elements. An empty
				// SAFEARRAY with lower 0 reports upper -1, which gives 0.
				m_nCount = nUpper - nLower + 1;
				void* pvoid = null;
				// AccessData locks the array, so the pointer stays valid until the matching
				// UnaccessData in Dispose.
				if ((nHr = SafeArray.AccessData(m_ptrTimes, ref pvoid)) == 0)
				{
					// The data is read as 64-bit integers, so each element must be 8 bytes wide.
					m_pTimes = (long*)pvoid;
				}
				else
					m_nCount = 0;
			}
		}

		public unsafe void Dispose()
		{
			// The array is unlocked only if the constructor locked it. Clearing the pointer makes
			// any later call skip the unlock.
			if (m_pTimes != null)
			{
				SafeArray.UnaccessData(m_ptrTimes);
				m_pTimes = null;
			}
			m_ptrTimes = IntPtr.Zero;
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// If Dispose was never called, this still unlocks the native array.
		/// </summary>
		~TbxAperiodicTimeArray()
		{
			Dispose();
		}


		#region ITimeArray Members

		/// <summary>
		/// Copies every element into managed memory, so the clone stays usable after this wrapper
		/// is disposed.
		/// </summary>
		unsafe DataAnalysis.ITimeArray DataAnalysis.ITimeArray.Clone()
		{
			long[] aTimes = new long[m_nCount];
			for (int i=0; i<m_nCount; i++)
				aTimes[i] = m_pTimes[i];

			return new DataAnalysis.AperiodicTimeArray(aTimes);
		}


		unsafe long DataAnalysis.ITimeArray.Start
		{
			get 
			{
				// An empty array answers 0, as DataAnalysis.AperiodicTimeArray does.
				if (m_nCount <= 0 || m_pTimes == null)
					return 0;
				return *m_pTimes;
			}
		}

		unsafe long DataAnalysis.ITimeArray.End
		{
			get 
			{
				if (m_nCount <= 0 || m_pTimes == null)
					return 0;
				return m_pTimes[m_nCount - 1];
			}
		}

		long DataAnalysis.ITimeArray.Interval
		{
			get 
			{
				return 0;
			}
		}

		bool DataAnalysis.ITimeArray.Periodic
		{
			get 
			{
				return false;
			}
		}

		unsafe bool DataAnalysis.ITimeArray.Intersects(long nTime)
		{
			// Treats the first and last elements as the covered range, inclusive at both ends.
			return m_nCount > 0 && m_pTimes != null && nTime >= *m_pTimes && nTime <= m_pTimes[m_nCount - 1];
		}

		void DataAnalysis.ITimeArray.CopyToBuffer(IntPtr buffer, int startIndex, int endIndex)
		{
			throw new InvalidOperationException("This method should not be called on TbxAperiodic blocks");
		}

		unsafe void DataAnalysis.ITimeArray.CopyToArray(long[] destination, int sourceIndex, int destinationIndex, int count)
		{
			if (sourceIndex < 0)
				throw new ArgumentOutOfRangeException("sourceIndex");
			if (destinationIndex < 0)
				throw new ArgumentOutOfRangeException("destinationIndex");
			// With 10 elements, sourceIndex 8 and count 3 reach index 10, which is past the end,
			// so this throws.
			if (sourceIndex + count > m_nCount)
				throw new ArgumentException("More data has been requested than is stored in the array", "count");
			if (destination.Length < destinationIndex + count)
				throw new ArgumentException("destination is not big enough to hold the requested data", "destination");

			for (int i=0; i<count; i++)
				destination[destinationIndex + i] = m_pTimes[sourceIndex + i];

		}

		public int Count
		{
			get 
			{
				return m_nCount;
			}
		}
		#endregion


		#region IList<long> Members

		public unsafe long this[int nIndex]
		{
			get
			{
				// The check is against m_nCount, so a failed lock (count 0) makes every index
				// throw.
				if (nIndex >= 0 && nIndex < m_nCount)
				{
					return m_pTimes[nIndex];
				}
				else
					throw new IndexOutOfRangeException();

			}
			// Assignments are discarded; the times cannot be changed through this wrapper.
			set
			{
			}
		}

		/// <summary>
		/// TbxDataBlock indexes this pointer directly for its binary search. It is only valid until
		/// Dispose.
		/// </summary>
		internal unsafe long* RawTimes
		{
			get 
			{ 
				return m_pTimes;
			}
		}

		#endregion

		#region IEnumerable<long> Members

		/// <summary>
		/// Goes through the bounds-checked indexer one element at a time.
		/// </summary>
		System.Collections.Generic.IEnumerator<long> System.Collections.Generic.IEnumerable<long>.GetEnumerator()
		{
			for (int i=0; i<Count; i++)
			{
				yield return this[i];
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			for (int i=0; i<Count; i++)
			{
				yield return this[i];
			}
		}

		#endregion
	}


	/// <summary>
	/// An empty time array that still reports a start and an end, so Intersects answers range
	/// checks even though Count is 0 and every index throws.
	/// </summary>
	internal class DummyTimeArray : DataAnalysis.ITimeArray
	{
		public DummyTimeArray(long start, long end)
		{
			Start = start;
			End = end;
		}
		#region ITimeArray Members


		public DataAnalysis.ITimeArray Clone()
		{
			return new DummyTimeArray(Start, End);
		}

		/// <summary>
		/// Copying zero or fewer elements is accepted as a no-op; any positive count throws.
		/// </summary>
		public void CopyToArray(long[] destination, int sourceIndex, int destinationIndex, int count)
		{
			if (count > 0)
				throw new ArgumentOutOfRangeException("count");
		}

		public void CopyToBuffer(IntPtr buffer, int startIndex, int count)
		{
			if (count > 0)
				throw new ArgumentOutOfRangeException("count");
		}

		public long Start
		{
			get;
		}

		public long End
		{
			get;
		}


		public long Interval
		{
			get 
			{
				return 0;
			}
		}

		public bool Periodic
		{
			get 
			{
				return false;
			}
		}

		/// <summary>
		/// Uses the stored bounds, inclusive, even though no times are stored.
		/// </summary>
		public bool Intersects(long nTime)
		{
			return nTime >= Start && nTime <= End;
		}
		#endregion

		#region IList<long> Members

		public long this[int nIndex]
		{
			get
			{
				throw new IndexOutOfRangeException();
			}
		}

		#endregion

		#region ICollection<long> Members

		public int Count
		{
			get 
			{
				return 0;
			}
		}


		#endregion

		#region IEnumerable<long> Members

		public System.Collections.Generic.IEnumerator<long> GetEnumerator()
		{
			return Enumerable.Empty<long>().GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return Enumerable.Empty<long>().GetEnumerator();
		}


		#endregion
	}


}
