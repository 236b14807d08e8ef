/*
 * Wraps a native ITbxDataBlocks collection as IDataBlocks. The count is cached on first read, and
 * each TbxDataBlock wrapper is cached on first access in an array that grows as needed. The
 * indexer is 0-based while the native collection is 1-based. Dispose disposes every wrapper
 * created so far, then releases the native collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration.Native;

using DataAnalysis = DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// Managed implementation of IDataBlocks.
	/// </summary>
	internal class TbxDataBlocks : DataAnalysis.IDataBlocks
	{
		private ITbxDataBlocks m_nativeBlocks;
		
		/// <summary>
		/// -1 means the count has not been fetched yet.
		/// </summary>
		private int m_count = -1;
		/// <summary>
		/// Starts with 100 slots and grows when a higher index is requested.
		/// </summary>
		private TbxDataBlock[] m_dataBlocks = new TbxDataBlock[100];


		internal TbxDataBlocks(ITbxDataBlocks nativeBlocks)
		{
			m_nativeBlocks = nativeBlocks;
		}

		#region IDataBlocks Members

		public int Count
		{
			get
			{
				if (m_count == -1)
				{
					using (new PreventReentrancy())
					{
						m_nativeBlocks.get_Count(out m_count);
					}
				}
				return m_count;
			}
		}

		#region this[] property
		public DataAnalysis.DataBlock this[int nIndex]
		{
			get
			{
				if (m_dataBlocks.Length <= nIndex)
				{
					// Requesting index 150 with 100 slots creates 300 slots. Since every index
					// reaching here is at least the current length, doubling it always leaves
					// room.
					TbxDataBlock[] blocks = new TbxDataBlock[nIndex * 2];
					m_dataBlocks.CopyTo(blocks, 0);
					m_dataBlocks = blocks;
				}

				if (m_dataBlocks[nIndex] == null)
				{
					using (new PreventReentrancy())
					{
						ITbxDataBlock block;
						// The native collection is 1-based, so index 0 asks for item 1. On failure
						// nothing is cached and the call throws.
						if (m_nativeBlocks.Item(nIndex + 1, out block) == 0)
							m_dataBlocks[nIndex] = new TbxDataBlock(block);
						else
							throw new IndexOutOfRangeException();
					}
				}
				return m_dataBlocks[nIndex];
			}
		}
		#endregion

		#endregion

		#region IDisposable Members

		public void Dispose()
		{
			// After the first call the native reference is null, so any later call does nothing.
			if (m_nativeBlocks != null)
			{
				foreach (TbxDataBlock block in m_dataBlocks)
				{
					if (block != null)
					{
						block.Dispose();
					}
				}
				m_dataBlocks = null;

				using (new PreventReentrancy())
				{
					if (Marshal.IsComObject(m_nativeBlocks))
						Marshal.ReleaseComObject(m_nativeBlocks);
				}
				m_nativeBlocks = null;
			}
			GC.SuppressFinalize(this);
		}

		~TbxDataBlocks()
		{
		}

		#endregion



		#region IEnumerable<DataBlock> Members

		/// <summary>
		/// Yields through the indexer, so enumerating creates and caches every wrapper.
		/// </summary>
		System.Collections.Generic.IEnumerator<DataAnalysis.DataBlock> System.Collections.Generic.IEnumerable<DataAnalysis.DataBlock>.GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
			{
				yield return this[i];
			}
		}

		#endregion
	}
}
