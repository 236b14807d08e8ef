/*
 * Wraps a channel in a computed channel holding the same values with every timestamp moved by a
 * fixed number of seconds. ProcessDirtyRange copies each source data block, adding the shift to
 * its times; a periodic block keeps its interval and only moves its start. In append mode only
 * samples from startTime on are copied and appended, otherwise the new blocks replace the output
 * between startTime and endTime. OnDataChanged replaces each change notification with one spanning
 * the whole time range.
 */
using System.Collections.Generic;

namespace Qualefen.Toolbox.Analysis
{
    using DordaVio;
    using DordaVio.DataAnalysis;

    public static class TimeShiftChannelExtensions
    {
        public static Channel TimeShift(this Channel source, double shiftTime)
        {
            return new TimeShift(source, shiftTime);
        }
    }

    public class TimeShift : CustomBlocksMathChannel
    {
        private double m_shift;

        public TimeShift(Channel source, double shift)
            : base(source)
        {
            this.m_shift = shift;
        }

        public override object Clone()
        {
            // The clone wraps the same source channel object with the same shift.
            return new TimeShift(this.Sources[0] as Channel, this.m_shift);
        }

        /// <summary>
        /// Static, so one helper serves every TimeShift instance.
        /// </summary>
        private static DataChangedEventArgsHelper m_dataChangedEventArgsHelper =
            new DataChangedEventArgsHelper();

        public override bool ProcessDirtyRange(long startTime, long endTime, bool append)
        {
            bool valid = false;
            Channel source = base.Sources[0] as Channel;
            if (source != null)
            {
                IDataBlocks sourceDataBlocks = source.Data;
                if (sourceDataBlocks != null && sourceDataBlocks.Count > 0)
                {
                    valid = true;

                    // Adding tics moves samples later for a positive shift and earlier for a
                    // negative one; a 0.5 s shift adds Time.FromSeconds(0.5) to each time.
                    long shiftTics = Time.FromSeconds(this.m_shift);

                    // Time Shift to be left / right
                    var finalDataBlocks = new List<MathDataBlock>();

                    foreach (DataBlock sourceDataBlock in sourceDataBlocks)
                    {
                        ITimeArray sourceTimeArray = sourceDataBlock.Times;
                        int count = sourceTimeArray.Count;

                        // In append mode only the samples from the dirty range on are new.
                        int first = 0;
                        if (append)
                        {
                            // Skips samples before startTime; a block with none at or after it
                            // contributes nothing.
                            while (first < count && sourceTimeArray[first] < startTime)
                            {
                                first++;
                            }
                            if (first == count)
                            {
                                continue;
                            }
                            // For a block of 10 samples with 4 before startTime, first is 4 and 6
                            // samples are copied from index 4.
                            count -= first;
                        }

                        // shift all the data in blocks
                        MathTimeArray newTimeArray;
                        if (sourceTimeArray.Periodic)
                        {
                            // Only the start time needs shifting because the interval is
                            // unchanged.
                            newTimeArray = new PeriodicTimeArray(sourceTimeArray[first] + shiftTics, sourceTimeArray.Interval, count);
                        }
                        else
                        {
                            long[] temp = new long[count];
                            sourceTimeArray.CopyToArray(temp, first, 0, count);
                            for (int i = 0; i < count; i++)
                            {
                                temp[i] += shiftTics;
                            }

                            newTimeArray = new AperiodicTimeArray(temp);
                        }

                        double[] tempArray = new double[count];
                        // Values are copied from the same offset as the times so each value stays
                        // paired with its shifted time.
                        sourceDataBlock.Values.CopyToArray(tempArray, first, 0, count);
                        MathDataBlock outputBlock = new MathDataBlock(newTimeArray, tempArray, sourceDataBlock.Join);

                        finalDataBlocks.Add(outputBlock);
                    }

                    if (append)
                    {
                        if (finalDataBlocks.Count > 0)
                        {
                            // Appending happens only when at least one block had new samples.
                            this.AppendBlocks(finalDataBlocks);
                        }
                    }
                    else
                    {
                        // As this operation is a time shift operation, we can provide a greater range of "additionarlDataBlocks", hence scope is set to Everything, and time up to startTime, endTime. All blocks outside this should be simple discarded, and therefore deleted.
                        this.InsertBlocks(
                            finalDataBlocks, true, startTime, endTime);
                    }
                }
            }

            return valid;
        }

        protected override void OnDataChanged(DataChangedEventArgs e)
        {
            // The incoming range is discarded and the whole range from long.MinValue to
            // long.MaxValue is reported as changed.
            e = m_dataChangedEventArgsHelper.GetDataChangedEventArgs(this, long.MinValue, long.MaxValue);
            base.OnDataChanged(e);
        }
    }
}
