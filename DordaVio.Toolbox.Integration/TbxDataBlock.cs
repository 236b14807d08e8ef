/*
 * Wraps a native ITbxDataBlock as a DataBlock. The constructor caches the first and last times and
 * tries to learn the periodicity. The value and time arrays are fetched only on first use, and
 * their raw pointers let GetValueAtTime interpolate without copying. Values and Times fetch
 * nothing until DeterminePeriodicity has succeeded, and they return empty dummy arrays whenever
 * nothing is cached. Dispose disposes the native-backed arrays before it releases the COM block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;
using DordaVio.Toolbox.Integration.Native;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// An IValueArray with no values: Count is 0, the indexer always throws, and copies throw only
	/// for a positive count.
	/// </summary>
	internal class DummyValueArray : IValueArray
	{


		#region IValueArray Members

		public void CopyToArray(double[] destination, int sourceIndex, int destinationIndex, int count)
		{
			if (count > 0)
				throw new ArgumentOutOfRangeException("count");
		}

		public void CopyToBuffer(IntPtr buffer, int startIndex, int count)
		{
			if (count > 0)
				throw new ArgumentOutOfRangeException("count");
		}

		public double this[int nIndex]
		{
			get
			{
				throw new IndexOutOfRangeException();
			}
		}



		#endregion

		#region ICollection<double> Members

		public int Count
		{
			get 
			{
				return 0;
			}
		}

		#endregion

		#region IEnumerable<double> Members

		public System.Collections.Generic.IEnumerator<double> GetEnumerator()
		{
			return Enumerable.Empty<double>().GetEnumerator();
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return Enumerable.Empty<double>().GetEnumerator();
		}

		#endregion
	}



	/// <summary>
	/// Internal class used to wrap an native ITbxDataBlock interface.
	/// </summary>
	internal class TbxDataBlock : DataAnalysis.DataBlock
	{
		// Native interface.
		private ITbxDataBlock m_nativeBlock;

		// Cached values.
		private bool m_bPeriodic;
		/// <summary>
		/// Set only when get_Periodic succeeds, so a failed query is tried again on the next call.
		/// </summary>
		private bool m_bPeriodicityKnown;

		private bool m_bIsDisposed = false;
		private long m_nStartTime, m_nEndTime;
		/// <summary>
		/// Zero for aperiodic data.
		/// </summary>
		private long m_nInterval;
		private TbxValueArray m_aValues;
		/// <summary>
		/// Raw pointer into m_aValues, cached so GetValueAtTime can index values without going
		/// through the wrapper.
		/// </summary>
		private unsafe double* m_pValues;
		private int m_nValues;
		
		// Either of these can be used for times and preferences
		// will be for the PeriodicTimeArray.
		private ITimeArray m_aTimes;
		/// <summary>
		/// Set only for aperiodic blocks; it stays null when times come from a PeriodicTimeArray.
		/// </summary>
		private unsafe long* m_pTimes;
		private int m_nTimes;


		/// <summary>
		/// Internal construtor.
		/// </summary>
		internal TbxDataBlock(ITbxDataBlock block)
		{
			bool bJoin = false;
			block.get_Join(out bJoin);

			block.get_FirstTime(out m_nStartTime);
			block.get_LastTime(out m_nEndTime);

			m_nativeBlock = block;
			// Tried eagerly here; if it fails, Values and Times retry it later.
			DeterminePeriodicity();

			Join = bJoin;


		}

		#region Dispose

		/// <summary>
		/// Releases the cached arrays and the native block.
		/// </summary>
		protected override unsafe void Dispose(bool disposing)
		{
			if (disposing)
			{
				m_bIsDisposed = true;

				if (m_aValues != null)
				{
					m_aValues.Dispose();
					m_aValues = null;
					m_pValues = null;
					m_nValues = 0;
				}

				if (m_aTimes != null)
				{
					// Only the native-backed time array needs disposing, because it holds a lock
					// on the SAFEARRAY; a PeriodicTimeArray is plain managed data.
					TbxAperiodicTimeArray aTimes = m_aTimes as TbxAperiodicTimeArray;
					if (aTimes != null)
					{
						aTimes.Dispose();
					}
					m_aTimes = null;
				}
			}

			// Release the native block.

			if (m_nativeBlock != null)
			{
				// The COM release runs for both Dispose and the finalizer, unlike the array
				// cleanup above.
				using (new PreventReentrancy())
				{
					if (Marshal.IsComObject(m_nativeBlock))
						Marshal.ReleaseComObject(m_nativeBlock);
				}
				m_nativeBlock = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Destructor for TbxDataBlock class.
		/// </summary>
		~TbxDataBlock()
		{
			Dispose(false);
		}

		#endregion



		/// <summary>
		/// Gets the values of this data block.
		/// </summary>
		public override unsafe IValueArray Values
		{
			get
			{
				// If get__Values fails, m_aValues stays null and the next read tries again.
				if (m_aValues == null && DeterminePeriodicity())
				{
					using (new PreventReentrancy())
					{
						IntPtr pValues;
						if (m_nativeBlock.get__Values(out pValues) == 0)
						{
							m_aValues = new TbxValueArray(pValues);
							m_nValues = m_aValues.Count;
							m_pValues = m_aValues.RawValues;
						}
					}
				}

				IValueArray result = m_aValues;

				// Callers get an empty array rather than null.
				if (result == null)
					result = new DummyValueArray();

				return result;

			}
		}


		[Conditional("DEBUG")]
		private void CheckBlockStartEndTimesCorrespond()
		{
		}

		/// <summary>
		/// Gets the Times of this data block.
		/// </summary>
		public override unsafe ITimeArray Times
		{
			get
			{

				if (m_aTimes == null && DeterminePeriodicity())
				{
					if (m_bPeriodic)
					{
						// For start 100, end 190 and interval 10, (90 / 10) + 1 gives 10 times.
						// Integer division drops a partial last step, so end 195 also gives 10.
						int nCount = (int)((m_nEndTime - m_nStartTime) / m_nInterval) + 1;
						m_aTimes = new PeriodicTimeArray(m_nStartTime, m_nInterval, nCount);
					}
					else
					{
						// Ask the TbxDataBlock for its times if it is not periodic.
						if (m_nativeBlock != null)
						{
							using (new PreventReentrancy())
							{
								IntPtr pTimes;
								if (m_nativeBlock.get__Times(out pTimes) == 0)
								{
									TbxAperiodicTimeArray aTimes = new TbxAperiodicTimeArray(pTimes);

									m_aTimes = aTimes;
									// Cached for the binary search in GetValueAtTime.
									m_pTimes = aTimes.RawTimes;

									m_nTimes = m_aTimes.Count;
								}
							}
						}

					}
				}

				ITimeArray result = m_aTimes;
				
				// The dummy keeps start and end, so Intersects still works while the times are
				// unavailable.
				if (result == null)
					result = new DummyTimeArray(m_nStartTime, m_nEndTime);

				return result;

			}
		}

		/// <summary>
		/// Returns false outside [start, end] or when no values could be fetched. Reading Values
		/// here forces the lazy fetch that fills m_pValues.
		/// </summary>
		public override unsafe bool GetValueAtTime(long nTime, ref double dValue)
		{
			bool bResult = false;


			// By appropriate use of range check and caching, we can speed this up considerably

			if (nTime >= m_nStartTime && nTime <= m_nEndTime && Values != null && m_pValues != null)
			{
				if (m_bPeriodic)
				{
					long t = (nTime - m_nStartTime);
					// Start 100 and interval 10 with time 130 give t = 30, which is an exact
					// sample, so index 3 is used.
					if (t % m_nInterval == 0)
					{
						int tindex = (int)(t / m_nInterval);
						dValue = m_pValues[tindex];
					}
					else
					{
						// Time 135 gives t = 35, index 3, sample time 130, proportion 0.5, so the
						// result is halfway between values 3 and 4.
						int tindex = (int)(t / m_nInterval);
						long tindexTime = tindex * m_nInterval + m_nStartTime;
						double proportion = ((double)(nTime - tindexTime) / m_nInterval);
						double value0 = m_pValues[tindex];
						double value1 = m_pValues[tindex + 1];
						dValue = value0 + proportion * (value1 - value0);
					}
				}
				else
				{
					// Do a binary search
					ITimeArray times = Times;
					int lower = 0, upper = times.Count - 1;

					// Narrows lower and upper around nTime until they are adjacent or meet on an
					// exact match. For times [0, 10, 20, 30] and 25, it ends with lower 2 and
					// upper 3, and the result is interpolated at proportion 0.5.
					while (upper - lower > 1)
					{
						int middle = (upper + lower) / 2;
						long middleTime = m_pTimes[middle];
						if (nTime < middleTime)
							upper = middle;
						else if (nTime > middleTime)
							lower = middle;
						else
							lower = upper = middle;
					}

					// A one-element array starts with lower and upper both 0 and returns that
					// value.
					if (lower == upper)
						dValue = m_pValues[lower];
					else if (upper > lower)
					{
						long lowerT = m_pTimes[lower];
						long upperT = m_pTimes[upper];
						double proportion = ((double)nTime - lowerT) / ((double)(upperT - lowerT));
						double value0 = m_pValues[lower];
						double value1 = m_pValues[upper];
						dValue = value0 + proportion * (value1 - value0);
					}
				}

				bResult = true;
			}

			return bResult;

		}


		/// <summary>
		/// Queries the native block once and reads the interval only for periodic data. The return
		/// value tells whether periodicity is known yet.
		/// </summary>
		private bool DeterminePeriodicity()
		{
			// Work out whether our data is periodic.

			if (!m_bPeriodicityKnown && m_nativeBlock != null)
			{
				using (new PreventReentrancy())
				{
					if (m_nativeBlock.get_Periodic(out m_bPeriodic) == 0)
					{
						m_bPeriodicityKnown = true;
						if (m_bPeriodic)
						{
							m_nativeBlock.get_Interval(out m_nInterval);
						}
						else
							m_nInterval = 0;
					}
				}
			}
			
			return m_bPeriodicityKnown;

		}

	}
}
