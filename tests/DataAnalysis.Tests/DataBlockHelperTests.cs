/*
 * Checks how DataBlockHelper inserts, trims and merges lists of blocks built by TestChannel.
 * Insert either splits a block around new data or replaces whole blocks inside the given range.
 * RemoveBefore and RemoveDataAfter trim at the two ends, and Merge joins contiguous blocks, both
 * periodic and aperiodic. Times turns a block's times into whole seconds so they can be compared
 * as integers.
 */
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;
using Xunit;

namespace DataAnalysis.Tests
{
	public class DataBlockHelperTests
	{
		/// <summary>
		/// Seconds are truncated to long, which is exact for the whole-second samples used here.
		/// </summary>
		private static List<long> Times(DataBlock block)
		{
			return block.Times.Select(Time.ToSeconds).Select(s => (long)s).ToList();
		}

		[Fact]
		public void InsertingInsideABlockSplitsItAroundTheNewData()
		{
			var helper = new DataBlockHelper();
			helper.Append(new List<MathDataBlock> { TestChannel.Periodic(0, false, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10) });

			// New data over 4–6 s lands inside the 0–10 s block. The block is split into 0–3 s and
			// 7–10 s, with the new block between them.
			bool inserted = helper.Insert(new List<MathDataBlock> { TestChannel.Periodic(4, true, 40, 50, 60) }, true, Time.FromSeconds(4), Time.FromSeconds(6));

			Assert.True(inserted);
			var blocks = helper.DataBlocks.Cast<DataBlock>().ToList();
			Assert.Equal(3, blocks.Count);
			Assert.Equal(new long[] { 0, 1, 2, 3 }, Times(blocks[0]));
			Assert.Equal(new[] { 40.0, 50, 60 }, blocks[1].Values);
			Assert.Equal(new long[] { 7, 8, 9, 10 }, Times(blocks[2]));
			Assert.Equal(new[] { 7.0, 8, 9, 10 }, blocks[2].Values);
		}

		[Fact]
		public void InsertingOverWholeBlocksReplacesThem()
		{
			var helper = new DataBlockHelper();
			helper.Append(new List<MathDataBlock> { TestChannel.Periodic(0, false, 0, 1), TestChannel.Periodic(5, false, 5, 6), TestChannel.Periodic(10, false, 10, 11) });

			// The 3–8 s range covers the whole 5–6 s block, which is replaced by the new block at
			// 4–7 s. The blocks at 0–1 s and 10–11 s, outside the range, stay.
			helper.Insert(new List<MathDataBlock> { TestChannel.Periodic(4, true, 1, 1, 1, 1) }, true, Time.FromSeconds(3), Time.FromSeconds(8));

			var blocks = helper.DataBlocks.Cast<DataBlock>().ToList();
			Assert.Equal(3, blocks.Count);
			Assert.Equal(new long[] { 4, 5, 6, 7 }, Times(blocks[1]));
			Assert.Equal(new long[] { 10, 11 }, Times(blocks[2]));
		}

		[Fact]
		public void TrimmingDropsDataOutsideTheTimes()
		{
			var helper = new DataBlockHelper();
			helper.Append(new List<MathDataBlock> { TestChannel.Periodic(0, false, 0, 1, 2), TestChannel.Periodic(5, false, 5, 6, 7), TestChannel.Periodic(10, false, 10, 11) });

			// The expected times 5 and 6 show that RemoveBefore dropped the block ending before 6
			// s but kept the sample at 5 s. RemoveDataAfter then cut the sample at 7 s and the
			// whole last block.
			helper.RemoveBefore(Time.FromSeconds(6));
			helper.RemoveDataAfter(Time.FromSeconds(6));

			var blocks = helper.DataBlocks.Cast<DataBlock>().ToList();
			Assert.Single(blocks);
			Assert.Equal(new long[] { 5, 6 }, Times(blocks[0]));
			Assert.Equal(Time.FromSeconds(6), helper.LastTime);
		}

		[Fact]
		public void MergingJoinsContiguousBlocksOfOnePeriod()
		{
			var helper = new DataBlockHelper();
			var blocks = new List<MathDataBlock>();
			for (int i = 0; i < 25; i++)
			{
				// Block i holds the samples at 2i and 2i+1 s and is joined to the one before it,
				// so the 25 blocks merge into one block of 50 samples valued 0 to 49.
				blocks.Add(TestChannel.Periodic(2 * i, true, 2 * i, 2 * i + 1));
			}
			helper.Append(blocks);

			helper.Merge();

			var merged = helper.DataBlocks.Cast<DataBlock>().ToList();
			Assert.Single(merged);
			Assert.Equal(50, merged[0].Times.Count);
			Assert.Equal(Enumerable.Range(0, 50).Select(v => (double)v), merged[0].Values);
		}

		[Fact]
		public void MergingKeepsAperiodicTimes()
		{
			var helper = new DataBlockHelper();
			var blocks = new List<MathDataBlock>();
			for (int i = 0; i < 22; i++)
			{
				// Block i holds samples at 3i and 3i+0.5 s, so the merged times keep this uneven
				// spacing. Index 2 is 3 s, and the last sample, for i = 21, is at 63.5 s.
				blocks.Add(TestChannel.Aperiodic(new[] { 3.0 * i, 3.0 * i + 0.5 }, new[] { 1.0 * i, 1.0 * i }, true));
			}
			helper.Append(blocks);

			helper.Merge();

			var merged = helper.DataBlocks.Cast<DataBlock>().ToList();
			Assert.Single(merged);
			Assert.Equal(Time.FromSeconds(63.5), merged[0].Times.End);
			Assert.Equal(Time.FromSeconds(3), merged[0].Times[2]);
		}
	}
}
