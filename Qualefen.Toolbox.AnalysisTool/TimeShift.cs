/*
 * Produces a channel that copies a source channel's samples with every timestamp moved by a fixed
 * number of seconds. Positive shifts move samples later and negative shifts move them earlier, for
 * example 10.0 s becomes 10.5 s with a shift of 0.5. The extension method only wraps construction.
 * ProcessDirtyRange rebuilds shifted blocks from the source's data, either appending new samples
 * or replacing the given range. OnDataChanged always reports the whole time range as changed.
 */
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.AnalysisTool
{
    internal static class TimeShiftChannelExtensions
    {
        public static Channel TimeShift(this Channel source, double shiftTime)
        {
            return new TimeShift(source, shiftTime);
        }
    }

    internal class TimeShift : CustomBlocksMathChannel
    {
        double m_shift;

        public TimeShift(Channel source, double shift) : base(source)
        {
            m_shift = shift;
        }

        public override object Clone()
        {
            return new TimeShift(Sources[0] as Channel, m_shift);
        }

        /// <summary>
        /// Returns false when the source is missing or has no data, and then leaves the output as
        /// it was.
        /// </summary>
        public override bool ProcessDirtyRange(long startTime, long endTime, bool append)
        {
            bool result = false;

            var channel = Sources[0] as Channel;

            if (channel != null)
            {
                var sourceData = channel.Data;

                if (sourceData != null && sourceData.Count > 0)
                {
                    result = true;

                    long timeSpan = Time.FromSeconds(m_shift);

                    var newBlocks = new List<MathDataBlock>();

                    foreach (DataBlock block in sourceData)
                    {
                        var sourceTimes = block.Times;
                        int count = sourceTimes.Count;

                        // In append mode only the samples from the dirty range on are new.
                        int first = 0;
                        // Example: block times 1, 2, 3, 4 with startTime 3 give first = 2 and
                        // count = 2, so only the samples at 3 and 4 are copied. Blocks lying
                        // wholly before startTime are skipped.
                        if (append)
                        {
                            while (first < count && sourceTimes[first] < startTime)
                            {
                                first++;
                            }
                            if (first == count)
                            {
                                continue;
                            }
                            count -= first;
                        }

                        ITimeArray newTimes;
                        // Periodic blocks stay periodic: only their start time moves, and the
                        // interval and count are kept.
                        if (sourceTimes.Periodic)
                        {
                            newTimes = new PeriodicTimeArray(sourceTimes[first] + timeSpan, sourceTimes.Interval, count);
                        }
                        else
                        {
                            long[] times = new long[count];
                            sourceTimes.CopyToArray(times, first, 0, count);
                            for (int i = 0; i < count; i++)
                            {
                                times[i] += timeSpan;
                            }

                            newTimes = new AperiodicTimeArray(times);
                        }

                        double[] values = new double[count];
                        block.Values.CopyToArray(values, first, 0, count);
                        // The block's Join setting is carried over, so the gaps between shifted
                        // blocks behave as in the source.
                        var newBlock = new MathDataBlock(newTimes, values, block.Join);
                        newBlocks.Add(newBlock);
                    }

                    if (append)
                    {
                        if (newBlocks.Count > 0)
                        {
                            AppendBlocks(newBlocks);
                        }
                    }
                    else
                    {
                        InsertBlocks(newBlocks, true, startTime, endTime);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Static, so one helper is shared by every TimeShift instance.
        /// </summary>
        static DataChangedEventArgsHelper m_dataChangedEventArgsHelper = new DataChangedEventArgsHelper();

        protected override void OnDataChanged(DataChangedEventArgs e)
        {
            // The incoming range is discarded and the full time range is reported, because the
            // shifted samples do not line up with the source's changed range.
            e = m_dataChangedEventArgsHelper.GetDataChangedEventArgs(this, long.MinValue, long.MaxValue);
            base.OnDataChanged(e);
        }
    }
}
