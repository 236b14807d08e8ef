/*
 * Feeds one live channel from the reader to its outputs. Outputs are attached through AddOutput,
 * and each Update call reads the blocks in the update's time range from the reader and skips the
 * non-periodic ones. The samples are converted to the element type that the channel's DataType
 * names, and Send hands the one converted array to every output through the matching typed AddData
 * overload.
 */
using System;
using System.Collections.Generic;
using DordaVio.DataAccess;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Output;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.RtDirect
{
    /// <summary>
    /// One live channel: on each update it reads the new blocks from the reader and forwards the
    /// periodic ones, in the channel's own data type, to every added output.
    /// </summary>
    internal sealed class RtDirectTelemetryInputChannel : IDisposable
    {
        private const string s_source = nameof(RtDirectTelemetryInputChannel);
        /// <summary>
        /// Outputs are kept in the order they were added, and each converted block goes to all of
        /// them; nothing in this class removes one.
        /// </summary>
        private readonly List<ITelemetryOutputChannel> m_outputs = new List<ITelemetryOutputChannel>();
        private RTReader m_reader;

        public RtDirectTelemetryInputChannel(RTReader reader, ChannelProperties properties)
        {
            m_reader = reader;
            Properties = properties;
        }

        public IChannelProperties Properties { get; }

        /// <summary>
        /// Only the reference is dropped; the reader belongs to the input.
        /// </summary>
        public void Dispose()
        {
            m_reader = null;
        }

        internal void AddOutput(ITelemetryOutputChannel outputChannel)
        {
            m_outputs.Add(outputChannel);
        }

        /// <summary>
        /// Failures are logged, not passed to the reader's event.
        /// </summary>
        internal void Update(ChannelUpdate update)
        {
            try
            {
                // Blocks come back for the name and range carried by the update. An exception from
                // any block ends the whole update, so the blocks after it are not sent.
                foreach (var block in m_reader.Reader.GetInRangeData(update.Name, update.StartTime, update.EndTime))
                {
                    // Non-periodic blocks are skipped, so only sampled series with a start time
                    // and an interval reach the outputs.
                    if (!block.Periodic)
                        continue;

                    // The casts truncate toward zero, so a sample of 2.9 sent as S32 becomes 2. A
                    // DataType that is not listed here sends nothing for the block.
                    switch (Properties.DataType)
                    {
                        case DataType.S8: Send(Array.ConvertAll(block.Data, x => (sbyte)x), (o, v) => o.AddData(block.StartTime, block.Interval, block.Continuous, v)); break;
                        case DataType.U8: Send(Array.ConvertAll(block.Data, x => (byte)x), (o, v) => o.AddData(block.StartTime, block.Interval, block.Continuous, v)); break;
                        case DataType.S16: Send(Array.ConvertAll(block.Data, x => (short)x), (o, v) => o.AddData(block.StartTime, block.Interval, block.Continuous, v)); break;
                        case DataType.U16: Send(Array.ConvertAll(block.Data, x => (ushort)x), (o, v) => o.AddData(block.StartTime, block.Interval, block.Continuous, v)); break;
                        case DataType.S32: Send(Array.ConvertAll(block.Data, x => (int)x), (o, v) => o.AddData(block.StartTime, block.Interval, block.Continuous, v)); break;
                        case DataType.U32: Send(Array.ConvertAll(block.Data, x => (uint)x), (o, v) => o.AddData(block.StartTime, block.Interval, block.Continuous, v)); break;
                        case DataType.F32: Send(Array.ConvertAll(block.Data, x => (float)x), (o, v) => o.AddData(block.StartTime, block.Interval, block.Continuous, v)); break;
                        // F64 passes the reader's array on as it is, with no conversion.
                        case DataType.F64: Send(block.Data, (o, v) => o.AddData(block.StartTime, block.Interval, block.Continuous, v)); break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Add(Severity.Error, s_source, $"Error updating channel \"{Properties.Name}\"");
                Log.Add(s_source, ex);
            }
        }

        /// <summary>
        /// The same array object goes to every output, in the order they were added; add selects
        /// the typed AddData overload for T.
        /// </summary>
        private void Send<T>(T[] values, Action<ITelemetryOutputChannel, T[]> add)
        {
            foreach (var outputChannel in m_outputs)
                add(outputChannel, values);
        }
    }
}
