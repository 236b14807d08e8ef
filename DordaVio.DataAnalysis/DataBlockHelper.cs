using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A class which encapsulates a list of <see cref="MathDataBlock"/>, and provides methods
	/// which can modify the list.
	/// </summary>
	public class DataBlockHelper : IDisposable
	{
		/// <summary>
		/// The maximum number of samples a merged block can have
		/// </summary>
		private const int s_maximumBlockSize = 8100;
		/// <summary>
		/// The period which should elapse between attempts to merge blocks
		/// </summary>
		private const int s_mergePeriod = 20;

		/// <summary>
		/// The list of managed blocks
		/// </summary>
		private List<MathDataBlock> m_aBlocks;
		/// <summary>
		/// A threshold time for merge, after which the helper time will
		/// attempt to merge blocks
		/// </summary>
		private int m_mergeThreshold = s_mergePeriod;
		/// <summary>
		/// The block count at which blocks were most recently merged. Negative 
		/// values indicate that the blocks have not been merged yet
		/// </summary>
		private int m_blocksMerged = -1;
		#region IDisposable Members

		/// <summary>
		/// Dispose the data block helper
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose if the explicit input is true
		/// </summary>
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Dispose the blocks
				Clear();
			}
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets a value indicating whether the helper contains no blocks
		/// </summary>
		public bool Empty
		{
			get {return m_aBlocks == null || m_aBlocks.Count == 0;}
		}
		/// <summary>
		/// Gets an object which represents te collection of data blocks
		/// </summary>
		public MathDataBlocks DataBlocks
		{
			get
			{
				return new MathDataBlocks(m_aBlocks);
			}
		}
		#endregion

		#region Public members
		/// <summary>
		/// Signals that the data has changed in some way
		/// </summary>
		public event EventHandler Changed;
		/// <summary>
		/// Called when the data changes
		/// </summary>
		/// <param name="e">Event data associated with the event</param>
		protected void OnChanged(EventArgs e)
		{
			if (e == null)
			{
				throw new ArgumentNullException("e");
			}
			if (Changed != null)
			{
				Changed(this, e);
			}
		}
		/// <summary>
		/// Clears the contents of this collection
		/// </summary>
		public void Clear()
		{
			if (m_aBlocks != null)
			{
				foreach(MathDataBlock block in m_aBlocks)
				{
					block.Dispose();
				}

				m_aBlocks = null;
			}
		}
		/// <summary>
		/// Clears the start of the data to the point which is prior to the specified time.
		/// This will remove all then-completed sections from the underlying data collection
		/// </summary>
		/// <param name="time">The time prior to which data should be removed</param>
		public void RemoveBefore(long time)
		{
			if (m_aBlocks != null && m_aBlocks.Count > 0)
			{
				// Find the block for the before time
				int indexLastPreceedingBlock = FindAffectedBlock(0, (uint) (m_aBlocks.Count - 1), 
					time, false);
				if (indexLastPreceedingBlock < 0)
				{
					indexLastPreceedingBlock = m_aBlocks.Count;
				}
				if (indexLastPreceedingBlock > 0)
				{
					for (int i = 0; i < indexLastPreceedingBlock; i++)
					{
						m_aBlocks[i].Dispose();
					}
					// Remove those blocks
					m_aBlocks.RemoveRange(0, indexLastPreceedingBlock);
				}
			}
			return;
		}
		/// <summary>
		/// Gets the last time for which the collection has data
		/// </summary>
		public long LastTime
		{
			get
			{
				long lastTime = long.MinValue;
				if (m_aBlocks != null && m_aBlocks.Count > 0)
				{
					lastTime = m_aBlocks[m_aBlocks.Count - 1]
						.Times.End;
				}
				return lastTime;
			}
		}
		/// <summary>
		/// Clears the end of the data points so that only data before the specified time exist in the data set
		/// </summary>
		/// <param name="time"></param>
		public void RemoveDataAfter(long time)
		{
			if (m_aBlocks != null && m_aBlocks.Count > 0 && time != long.MaxValue)
			{
				// Find the block for the after time
				int indexLastRequiredBlock = FindAffectedBlock(0, (uint) (m_aBlocks.Count - 1), 
					time + 1, false);
				// Only do anything if find an appropriate block
				if (indexLastRequiredBlock > -1)
				{
					// Convert the block to the first to remove
					if (time >= m_aBlocks[indexLastRequiredBlock].Times.Start)
					{
						m_aBlocks[indexLastRequiredBlock].TrimEnd(time);
						indexLastRequiredBlock++;
					}
					// Check if something needs removing
					if (indexLastRequiredBlock != m_aBlocks.Count)
					{
						// Remove the blocks
						for (int i = indexLastRequiredBlock; i < m_aBlocks.Count; i++)
						{
							m_aBlocks[i].Dispose();
						}
						m_aBlocks.RemoveRange(indexLastRequiredBlock, m_aBlocks.Count - indexLastRequiredBlock);
					}
				}
			}
		}
		/// <summary>
		/// Merge data blocks
		/// </summary>
		/// <remarks>
		/// This method will insert tag blocks similarly to the <see cref="Insert"/> method. Only
		/// blocks which are greater than a certain block size are permitted to be merged </remarks>
		public void Merge()
		{
			if (m_aBlocks != null)
			{
				int currentBlockCount = m_aBlocks.Count;
				if (currentBlockCount > m_mergeThreshold)
				{
					// Begin at the block at which a merge was done previously, if one was, or if the block count has
					// decreased somehow, then start the attempt at the last block
					if (m_blocksMerged >= currentBlockCount)
					{
						m_blocksMerged = currentBlockCount - 1;
					}
					int indexStartSearch = m_blocksMerged -1;
					if (indexStartSearch > 0)
					{
						indexStartSearch += 0;
					}
					else
					{
						indexStartSearch = 0;
					}					
					// Create the list which will contain the blocks for a single new merged block
					int indexStartFirstBlock = m_aBlocks.Count;

					// Go through the remaining blocks to see if they merge
					if (indexStartSearch < m_aBlocks.Count - 2)
					{
						List<MathDataBlock> mergedBlocks = 
							new List<MathDataBlock>(currentBlockCount - indexStartSearch + 1);

						MathDataBlock firstBlock = m_aBlocks[indexStartSearch];
						int numSamplesMergedBlock = firstBlock.GetValuesSize();
						bool firstBlockTimePeriodic = firstBlock.Times.Periodic;
						long firstBlockTimeInterval = 
							(firstBlockTimePeriodic) ? firstBlock.Times.Interval : long.MaxValue;
						long firstBlockTimeEnd = firstBlock.Times.End;

						// Start searching messages after the first block
						indexStartSearch++;
						for(; indexStartSearch < m_aBlocks.Count; indexStartSearch++)
						{
							// Get the next data block
							MathDataBlock nextBlock = m_aBlocks[indexStartSearch];
							
							bool nextBlockTimePeriodic = nextBlock.Times.Periodic;

							bool nextBlockJoinPrevious = nextBlock.Join;
							long nextBlockTimeStart = nextBlock.Times.Start;
							long nextBlockTimeInterval = (nextBlockTimePeriodic) ? nextBlock.Times.Interval : long.MaxValue;
						
							bool notProcessed = true;
							// Can merge blocks only if the next block joins the previous one...
							if (nextBlockJoinPrevious)
							{
								// ... and only if both blocks if the periodicity, and same rate
								if (firstBlockTimePeriodic == nextBlockTimePeriodic
									&& (!nextBlockTimePeriodic
									|| (firstBlockTimeInterval == nextBlockTimeInterval
									&& firstBlockTimeEnd + nextBlockTimeInterval == nextBlockTimeStart)))
								{
									// Check how large the merge would be, if less than the threshold, then merge
									int numNewSamplesToAdd = nextBlock.GetValuesSize();
									if (numSamplesMergedBlock + numNewSamplesToAdd <= s_maximumBlockSize)
									{
										numSamplesMergedBlock += numNewSamplesToAdd;
										// If this is the first time one has merged,
										// store the start block as a merged block
										if (indexStartFirstBlock == m_aBlocks.Count)
										{
											indexStartFirstBlock = indexStartSearch;
											mergedBlocks.Add(m_aBlocks[indexStartSearch - 1]);
										}
										mergedBlocks.Add(nextBlock);
										notProcessed = false;
									}
								}
							}
							// If not merged, ensure to complete the blocks merged
							if (notProcessed)
							{
								// Attempt to merge blocks
								if (indexStartFirstBlock != m_aBlocks.Count)
								{
									// Remove the blocks to be merged
									m_aBlocks.RemoveRange(indexStartFirstBlock, indexStartSearch - indexStartFirstBlock);
									indexStartSearch = indexStartFirstBlock;
									indexStartFirstBlock = m_aBlocks.Count;
									ProcessMergeList(mergedBlocks, numSamplesMergedBlock);							 
								}
								numSamplesMergedBlock = nextBlock.GetValuesSize();							
							}
							firstBlockTimeEnd = nextBlock.Times.End;
							firstBlockTimeInterval = nextBlockTimeInterval;
							firstBlockTimePeriodic = nextBlockTimePeriodic;
						}
						if (indexStartFirstBlock != m_aBlocks.Count)
						{
							// Remove the blocks to be merged
							m_aBlocks.RemoveRange(indexStartFirstBlock, m_aBlocks.Count - indexStartFirstBlock);
							ProcessMergeList(mergedBlocks, numSamplesMergedBlock);										
						}
						m_blocksMerged = m_aBlocks.Count - 1;
					}

					// Update the merge threshold
					m_mergeThreshold = DataBlocks.Count + s_mergePeriod;
				}
			}
			return;
		}
		/// <summary>
		/// Merge a list of blocks together
		/// </summary>
		/// <param name="mergeBlocks">The list of <see cref="MathDataBlock"/>s to merge together into a single block</param>
		/// <param name="numSamples">The number of samples in the merged block</param>
		private static void ProcessMergeList(List<MathDataBlock> mergeBlocks, int numSamples)
		{
			if (mergeBlocks.Count > 1)
			{
				VerifyMerge(mergeBlocks);

				// Get the first block
				MathDataBlock firstBlock = mergeBlocks[0];
			
				// Extend to the first block to required number of elements
				int startMergeSize = firstBlock.GetValuesSize();
				firstBlock.Extend(numSamples);

				IValueArray mergedValues = firstBlock.GetValues(false);
				ITimeArray mergedTimes = null;

				// If the merged block has discontinuous times then store the mergedTimes
				bool executedMerge = true;
				if (!firstBlock.Times.Periodic)
				{
					mergedTimes = firstBlock.Times;
					executedMerge = mergedTimes != null;
				}
				// Update the array pointers
				int indexBeginWrite = startMergeSize;
				// Merge the remaining arrays
				if (executedMerge && mergedValues != null)
				{
					for (int i = 1; i < mergeBlocks.Count; i++)
					{
						// Get the new block
						MathDataBlock newBlock = mergeBlocks[i];
						int addedBlockSize = newBlock.GetValuesSize();					
						firstBlock.GetValues(false).Copy(newBlock.GetValues(false), indexBeginWrite);						
						if (newBlock.Dirty)
						{
							firstBlock.MarkDirty(indexBeginWrite + newBlock.DirtyLowerBound, 
								indexBeginWrite + newBlock.DirtyUpperBound);
						}
						// Copy the times
						if (!newBlock.Times.Periodic)
						{
							((MathTimeArray)firstBlock.Times).Copy(newBlock.Times, indexBeginWrite);			
						}
						indexBeginWrite += addedBlockSize;
						newBlock.Dispose();
					}
				}
				else
				{
                    StackTrace stackTrace = new StackTrace();

                    System.Windows.Forms.MessageBox.Show("Lorlaria Toolbox has encountered a non-recoverable situation while trying to merge data" + 
                        Environment.NewLine +
                        "and needs to exit." + stackTrace.ToString());
                    System.Windows.Forms.Application.Exit();
    
				}
			}
			mergeBlocks.Clear();
		}
		[Conditional("DEBUG")]
		private static void VerifyMerge(List<MathDataBlock> mergeBlocks)
		{
#if DEBUG
			long preceedingBlockInterval = -1;
			long preceedingBlockValue = -1;
			long preceedingBlockStart = -1;
			int preceedingBlockSize = -1;
			foreach(MathDataBlock block in mergeBlocks)
			{
				if (preceedingBlockSize > 0)
				{
					Debug.Assert(preceedingBlockStart + 
						preceedingBlockValue * preceedingBlockInterval
						== 
						block.Times.Start);
				}
				preceedingBlockInterval = block.Times.Interval;
				preceedingBlockValue = block.GetValuesSize();
				preceedingBlockStart = block.Times.Start;
				preceedingBlockSize = block.GetValuesSize();
			}
#endif
		}
		/// <summary>
		/// Inserts new data into the a <see cref="DataBlockHelper"/>. Insertion can only be done 
		/// once per block at a single time (as subsequent insertions would be split across two separate blocks).
		/// </summary>
		/// <param name="newBlocks">The new data blocks to be inserted</param>
		/// <param name="continuous">The new blocks should be marked as continuous</param>
		/// <param name="timeEraseStart">The time at which data is to be repaced - this must occur at or before any insertion</param>
		/// <param name="timeEraseEnd">The time at which data following insertion resumes</param>
		/// <returns>A boolean value indicating whether the insertion was successful. A value of false
		/// indicates that erasing earlier or later data can overcome the problem</returns>
		public bool Insert(
			List<MathDataBlock>	newBlocks,
			bool				continuous,
			long				timeEraseStart, 
			long				timeEraseEnd)
		{
			if (newBlocks == null)
			{
				throw new ArgumentNullException("newBlocks");
			}
			if (newBlocks.Count == 0)
			{
				throw new ArgumentException("It is not valid to insert an empty array of blocks", "newBlocks");
			}
			if (timeEraseEnd < timeEraseStart)
			{
				throw new ArgumentException("The start and end erase times specific an invalid region of time", "timeEraseEnd");
			}			
			if (timeEraseStart > newBlocks[0].Times.Start || timeEraseEnd < newBlocks[newBlocks.Count - 1].Times.End)
			{
				throw new ArgumentException("The region of time to erase must be at least as large as, and encompass, the region for which new data is supplied", "timeEraseEnd");
			}
			bool bInsertSuccessful = false;
			if (m_aBlocks != null && m_aBlocks.Count > 0)
			{
				int indexFirstAffectedBlock, indexLastAffectedBlock;
				// Get the first and last affected blocks
				FindAffectedBlockRange(timeEraseStart, timeEraseEnd, out indexFirstAffectedBlock, out indexLastAffectedBlock);

				// Save the number of blocks prior to insert
				int initialBlockCount = m_aBlocks.Count;
				// Determine the range to remove and the insertion points
				if (indexFirstAffectedBlock >= 0)								
				{
					int indexBlockBeforeInsert = initialBlockCount;
					if (indexLastAffectedBlock != initialBlockCount)
					{
						MathDataBlock firstBlock = m_aBlocks[indexFirstAffectedBlock];		
						MathDataBlock lastBlock;
						if (indexLastAffectedBlock < 0)
						{
							int indexTempLastBlock = m_aBlocks.Count - 1;
							// If the time occurs after the end, then the end block is the 
							// last block
							if (timeEraseEnd > m_aBlocks[indexTempLastBlock].Times.End)
							{
								lastBlock = m_aBlocks[indexTempLastBlock];
							}
							else
							{
								lastBlock = m_aBlocks[0];
							}
						}
						else
						{
							lastBlock = m_aBlocks[indexLastAffectedBlock];
						}
						if (indexFirstAffectedBlock == indexLastAffectedBlock)
						{
							// All new data is contained in the block
							if (timeEraseStart > firstBlock.Times.Start)
							{
								// Data ends in the block after trimming, need to split the
								// remaining data out to a new block
								if (timeEraseEnd < firstBlock.Times.End)
								{								
									// Need to find the next time erase end and set the time to that value
									int indexNearestValue;
									if (firstBlock.FindNearestValueTime(timeEraseEnd, 
										SearchMode.Next, 
										long.MinValue, 
										long.MaxValue, out indexNearestValue))
									{
										long newBlockStartTime = firstBlock.Times[indexNearestValue];
										bool timesPeriodic = firstBlock.Times.Periodic;
										int newBlockValueSize = firstBlock.GetValuesSize() - indexNearestValue;
										ITimeArray newTimes;
										// Create the new times structure
										if (timesPeriodic)
										{
											newTimes = new PeriodicTimeArray(newBlockStartTime, 
												firstBlock.Times.Interval, newBlockValueSize);
										}
										else
										{
											long[] newTimesArray = new long[newBlockValueSize];
											firstBlock.Times.CopyToArray(newTimesArray, indexNearestValue, 0, newBlockValueSize);
											newTimes = new AperiodicTimeArray(newTimesArray);
										}
										double[] newValuesArray = new double[newBlockValueSize];
										firstBlock.GetValues(false).CopyToArray(newValuesArray, indexNearestValue, 
											0, newBlockValueSize);
										MathDataBlock endBlock = null;
										if (firstBlock.BlockHandler != null)
										{
											endBlock = new MathDataBlock(newTimes, newValuesArray, 
												continuous, firstBlock.BlockHandler);
										}
										else
										{
											endBlock = new MathDataBlock(newTimes, newValuesArray, 
												continuous);
										}
										// Set the dirty state of the new block
										if (firstBlock.Dirty)
										{
											int dirtyLowerBound = firstBlock.DirtyLowerBound - indexNearestValue;
											int dirtyUpperBound = firstBlock.DirtyUpperBound - indexNearestValue;
											if (dirtyUpperBound >= 0)
											{
												if (dirtyLowerBound<0)
												{
													dirtyLowerBound = 0;
												}
												endBlock.MarkDirty(dirtyLowerBound, dirtyUpperBound);
											}
										}
										// Add the end block to the array of new blocks
										newBlocks.Add(endBlock);										
										firstBlock.TrimEnd(timeEraseStart - 1);
									}
								}
								else
								{
									firstBlock.TrimEnd(timeEraseStart - 1);
								}
								// Data from e.g. 3 for block ending at 10 with erase 4-6, need to 
								// insert after the block
								indexBlockBeforeInsert = indexFirstAffectedBlock + 1;								
							}
							// Block started later or at the same time as the erase start, check whether block
							// needs to remain
							else if (timeEraseEnd >= firstBlock.Times.End)
							{
								// The block can be totally removed
								m_aBlocks[indexFirstAffectedBlock].Dispose();
								m_aBlocks.RemoveAt(indexFirstAffectedBlock);
								// The blocks to insert should be in the first block's place
								indexBlockBeforeInsert = indexFirstAffectedBlock;
								// Any data after should be inserted after the end of 
								// the array
								initialBlockCount = m_aBlocks.Count;
							}
							else if (timeEraseEnd >= firstBlock.Times.Start)
							{
								// The first block needs trimming, from time+1 by definition, (can't have end at 
								// time + 1)
								firstBlock.TrimStart(timeEraseEnd + 1, continuous);
								// Data for first block is after erase end, insert at the location of 
								// the first block
								indexBlockBeforeInsert = indexFirstAffectedBlock;		
							}

						}
						// Data spans more than one block, first trim the end regions of the blocks
						// and decide which are to be inserted after
						else
						{
							// Data continues into the first block, trim it there
							int firstState = indexFirstAffectedBlock;
							int lastState = indexLastAffectedBlock;
							if (timeEraseStart > firstBlock.Times.Start)
							{
								firstBlock.TrimEnd(timeEraseStart - 1);
								// First block shouldn't be removed
								firstState ++;
							}
							if (timeEraseEnd < lastBlock.Times.End)
							{
								// Check whether ened of data in last block, and the last block not totally overwritten
								if (timeEraseEnd >= lastBlock.Times.Start)
								{
									lastBlock.TrimStart(timeEraseEnd + 1, continuous);
								}
								// Last block shouldn't be removed
								lastState --;
							}
							if (lastState >= firstState)
							{
								for(int i = firstState; i <= lastState; i++)
								{
									m_aBlocks[i].Dispose();
								}
								// Some blocks should be removed
								m_aBlocks.RemoveRange(firstState, lastState - firstState + 1);							
								indexBlockBeforeInsert = firstState;
								initialBlockCount = m_aBlocks.Count;
							}
							else
							{
								indexBlockBeforeInsert = firstState;
							}
						}
					}
					else
					{
						indexBlockBeforeInsert = indexFirstAffectedBlock;
					}

					// Insert the new blocks
					m_aBlocks.InsertRange(indexBlockBeforeInsert, newBlocks);										
					
					// Flag successful insert
					bInsertSuccessful = true;
				}
				else				
				{
					// Just append if one before range found
					bInsertSuccessful = true;
					Append(newBlocks);
				}
			}
			else
			{
				// Just append if no data
				bInsertSuccessful = true;
				Append(newBlocks);
			}
			return bInsertSuccessful;
		}

		/// <summary>
		/// Append data onto the end of the blocks
		/// </summary>
		/// <param name="newBlocks">The new blocks to insert. They must not overlap the existing blocks
		/// in the underlying list</param>
		public void Append(List<MathDataBlock> newBlocks)
		{
			if (newBlocks == null)
			{
				throw new ArgumentNullException("newBlocks");
			}
			if (newBlocks.Count == 0)
			{
				throw new ArgumentException("Cannot insert an empty array of blocks", "newBlocks");
			}
			if (m_aBlocks != null 
				&& m_aBlocks.Count != 0
				&& newBlocks[0].Times.Start <= 
				m_aBlocks[m_aBlocks.Count - 1].Times.End)
			{
				throw new ArgumentException("New blocks overlap with existing data", "newBlocks");
			}
			if (m_aBlocks == null)
			{
				m_aBlocks = new List<MathDataBlock>();
			}
			m_aBlocks.InsertRange(m_aBlocks.Count, newBlocks); 
		}		
		#endregion

		#region Private members
		/// <summary>
		/// Find the range of block indices which are overlapped by the specified region
		/// </summary>
		/// <param name="startTime">The time at which overlapped data starts</param>
		/// <param name="endTime">The time at which overlapped data ends</param>
		/// <param name="indexFirstAffectedBlock">The index of the block which contains the start of the overlap</param>
		/// <param name="indexLastAffectedBlock">The index of the block which the overlap terminates in</param>
		private void FindAffectedBlockRange(long startTime, long endTime, out int indexFirstAffectedBlock, out int indexLastAffectedBlock)		
		{
			// Handle the case where no blocks exist
			if (m_aBlocks == null || m_aBlocks.Count == 0)
			{
				indexFirstAffectedBlock = -1;
				indexLastAffectedBlock = -1;
				return;
			}
			// Store the index of the last counting element
			int indexLastBlock = m_aBlocks.Count - 1;

			// Try and find the appropriate block
			indexFirstAffectedBlock = FindAffectedBlock(0, (uint) (m_aBlocks.Count - 1), 
				startTime, false);
			indexLastAffectedBlock = FindAffectedBlock((uint) ((indexFirstAffectedBlock >= 0)
				? indexFirstAffectedBlock : 0), 
				(uint) indexLastBlock, endTime, 
				(startTime <= m_aBlocks[indexLastBlock].Times.End));
		}
		/// <summary>
		/// Locate the block which contains the specified time
		/// </summary>
		/// <param name="indexLower">The index of the first element to check</param>
		/// <param name="indexUpper">The index of the last element to check</param>
		/// <param name="targetTime">The target time for the search</param>
		/// <param name="blockLessThanTime">Flag used to select the earlier block in the case where the time
		/// is greater than the end of a block but smaller than the next block</param>
		/// <returns>The block which the time occurs in. If not found then -1 is returned.</returns>
		private int FindAffectedBlock(uint indexLower,
			uint indexUpper,
			long targetTime,
			bool blockLessThanTime)
		{
			int indexBlock = -1;
			int indexLowerBound = (int) indexLower;
			int indexUpperBound = (int) indexUpper;
			bool foundResult = false;
			while(!foundResult && indexLowerBound <= indexUpperBound)
			{
				int indexTry;
				// Try and look up the value in the list
				if (indexLowerBound == indexUpperBound)
				{
					indexTry = indexLowerBound;
				}
				else
				{
					long startTimeLowerBound = m_aBlocks[indexLowerBound].Times.Start;
					long endTimeUpperBound = m_aBlocks[indexUpperBound].Times.End;
					// Do initial checks
					if (targetTime <= startTimeLowerBound)
					{
						indexTry = indexLowerBound;
					}
					else if (targetTime >= endTimeUpperBound)
					{
						indexTry = indexUpperBound;
					}
					else
					{						
						indexTry = indexLowerBound + (int) ((indexUpperBound - indexLowerBound + 1) 
							* (targetTime - startTimeLowerBound) / (endTimeUpperBound - startTimeLowerBound) 
							- 0.5);
						// Make sure we are still in range after rounding
						if (indexTry > indexUpperBound)
						{
							indexTry = indexUpperBound;
						}
					}
				}
				DataBlock tryBlock = m_aBlocks[indexTry];
				long startTimeTryBlock = tryBlock.Times.Start;
				long endTimeTryBlock = tryBlock.Times.End;

				// If out of bounds, then continue the search, otherwise
				// return the index of one or the other
				if (targetTime < startTimeTryBlock)				
				{
					if (indexTry == indexLowerBound)
					{
						foundResult = true;
						if (blockLessThanTime)							
						{
							// This effectively uses the previous block - or none as required
							if (indexTry != (long)indexLower)
							{
								indexBlock = indexTry - 1;
							}
						}
						else
						{
							indexBlock = indexTry;
						}
					}
					else
					{
						indexUpperBound = indexTry - 1;
					}
				}
				else if (targetTime > endTimeTryBlock)
				{
					if (indexTry == indexUpperBound)
					{
						foundResult = true;
						if (blockLessThanTime)
						{
							indexBlock = indexTry;
						}
						else if (indexTry != (long) indexUpper)
						{
							indexBlock = indexTry + 1;
						}
					}
					else
					{
						indexLowerBound = indexTry + 1;
					}
				}
				else
				{
					foundResult = true;
					indexBlock = indexTry;
				}
			}
			return indexBlock;
		}
		/// <summary>
		/// Conditionally check the data structure
		/// </summary>
		[Conditional("DEBUG")]
		private void CheckStructure()
		{
		}
		#endregion
	}
}
