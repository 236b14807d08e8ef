using System;
using System.Collections.Generic;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// Class which represents a managed collection of points
	/// for use in mathematical displays
	/// </summary>
	public sealed class MathDataBlocks : IDataBlocks, IEnumerable<DataBlock>, System.Collections.IEnumerable, IDisposable
	{
		/// <summary>
		/// The data blocks
		/// </summary>
		private readonly List<MathDataBlock> m_blocks;

		/// <summary>
		/// Create a <see cref="MathDataBlocks"/> instance associated
		/// with a list of blocks
		/// </summary>
		/// <param name="blocks">The blocks to associate this object with</param>
		public MathDataBlocks(List<MathDataBlock> blocks)
		{
			// The list is kept by reference, not copied, so later changes by its owner show
			// through here, and Dispose below disposes and empties that same list.
			this.m_blocks = blocks;
		}
		#region IDisposable Members
		/// <summary>
		/// Dispose of the data blocks
		/// </summary>
		public void Dispose()
		{
			if (m_blocks != null)
			{
				for (int i = 0; i < m_blocks.Count; i++)
				{
					m_blocks[i].Dispose();
				}
				// Emptying after disposing means a second Dispose finds no blocks to dispose
				// again.
				m_blocks.Clear();
			}
		}
		#endregion

		/// <summary>
		/// Gets the number of data blocks stored in this collection
		/// </summary>
		public int Count
		{
			get 
			{
				// A null list counts as empty, so Count is zero and both enumerators yield nothing
				// instead of throwing.
				if (m_blocks == null)
				{
					return 0;
				}
				return m_blocks.Count;
			}
		}
		/// <summary>
		/// Gets the a data block by index
		/// </summary>
		/// <param name="index">The index of the block to gewt</param>
		/// <returns>The spcified block</returns>
		public DataBlock this[int index]
		{
			get 
			{
				if (m_blocks == null
					|| index < 0
					|| index >= m_blocks.Count)
				{
					throw new ArgumentOutOfRangeException("index");
				}
				return m_blocks[index];
			}
		}
		/// <summary>
		/// Check whether a data block is contained in this collection
		/// </summary>
		/// <param name="block">The data block to check</param>
		/// <returns>True if the list of data blocks contains the specified object,
		/// false otherwise</returns>
		internal bool Contains(DataBlock block)
		{
			if (m_blocks == null)
			{
				return false;
			}
			return m_blocks.Contains(block as MathDataBlock);
		}
		#region IEnumerable<DataBlock> Members

		IEnumerator<DataBlock> IEnumerable<DataBlock>.GetEnumerator()
		{
			// Count is read again on every step, so the loop follows the list's current length
			// rather than the length when enumeration began.
			for(int i=0;i<Count;i++)
			{
				yield return m_blocks[i];
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			for(int i=0;i<Count;i++)
			{
				yield return m_blocks[i];
			}
		}
		#endregion
	}
}
