/*
 * Gives analysis tests a Channel whose data is a fixed list of MathDataBlock values built in the
 * test, reported as Valid. Periodic and Aperiodic build blocks from plain seconds, converting
 * through Time.FromSeconds. The constructor keeps the blocks in the order given.
 */
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace DataAnalysis.Tests
{
	/// <summary>
	/// A channel over blocks the test makes, as a host channel gives them.
	/// </summary>
	internal sealed class TestChannel : Channel
	{
		private readonly List<MathDataBlock> m_blocks = new List<MathDataBlock>();

		public TestChannel(params MathDataBlock[] blocks)
		{
			m_blocks.AddRange(blocks);
		}

		public override IDataBlocks Data
		{
			get { return new MathDataBlocks(m_blocks); }
		}

		public override DataState State
		{
			get { return DataState.Valid; }
		}

		public override object Clone()
		{
			// The clone gets its own list holding the same block references in the same order.
			return new TestChannel(m_blocks.ToArray());
		}

		/// <summary>Samples every second from <paramref name="startSeconds"/>.</summary>
		public static MathDataBlock Periodic(double startSeconds, bool join, params double[] values)
		{
			// Start and the one-second step are converted to Time units, and the sample count
			// comes from values, so times and values line up.
			return new MathDataBlock(new PeriodicTimeArray(Time.FromSeconds(startSeconds), Time.FromSeconds(1), values.Length), values, join);
		}

		public static MathDataBlock Aperiodic(double[] seconds, double[] values, bool join)
		{
			// The times array takes its length from seconds, so values should have the same length
			// for the block to pair them.
			long[] times = new long[seconds.Length];
			for (int i = 0; i < times.Length; i++)
			{
				times[i] = Time.FromSeconds(seconds[i]);
			}
			return new MathDataBlock(new AperiodicTimeArray(times), values, join);
		}
	}
}
