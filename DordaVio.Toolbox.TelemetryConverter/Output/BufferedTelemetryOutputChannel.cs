/*
 * Every AddData overload, whether it takes an array or a single value, funnels into the generic
 * Buffer. Buffer keeps one List of the incoming element type behind an untyped IList field,
 * together with the block's start time, interval and continuity. FlushBuffer takes that list,
 * picks the OnAddData overload for its element type by pattern matching, and passes a copied array
 * on to the subclass. One lock guards the buffer and the block fields. Buffer calls FlushBuffer
 * while holding that lock, which works because monitors are re-entrant, so OnAddData also runs
 * under the lock.
 */
using System;
using System.Collections.Generic;
using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter.Output
{
    /// <summary>
    /// An output channel that joins consecutive samples and hands them on in one block through
    /// OnAddData once the block covers the buffer length, when the samples stop following on, or
    /// when FlushBuffer is called.
    /// </summary>
    public abstract class BufferedTelemetryOutputChannel : TelemetryOutputChannel, IBufferedTelemetryOutputChannel
    {
        private readonly object m_lock = new object();
        /// <summary>
        /// Length in TimeSpan ticks of 100 ns, so 5 seconds gives 50,000,000. The flush test
        /// compares it with the sample count times the interval.
        /// </summary>
        private readonly long m_bufferLength;
        /// <summary>
        /// Holds a List of whatever element type arrived last, or null when nothing is buffered.
        /// </summary>
        private System.Collections.IList m_buffer;
        /// <summary>
        /// Start, interval and continuity of the buffered block. They stay set after a flush until
        /// the next block starts and overwrites them.
        /// </summary>
        private long m_startTime;
        private long m_interval;
        private bool m_isContinuous;

        /// <param name="properties">The channel properties.</param>
        /// <param name="bufferLengthSeconds">The time the samples of one block may cover.</param>
        protected BufferedTelemetryOutputChannel(IChannelProperties properties, int bufferLengthSeconds) : base(properties)
        {
            m_bufferLength = TimeSpan.FromSeconds(bufferLengthSeconds).Ticks;
        }

        public sealed override void AddData(long startTime, long interval, bool isContinuous, byte[] values) => Buffer(startTime, interval, isContinuous, values);

        public sealed override void AddData(long startTime, long interval, bool isContinuous, sbyte[] values) => Buffer(startTime, interval, isContinuous, values);

        public sealed override void AddData(long startTime, long interval, bool isContinuous, ushort[] values) => Buffer(startTime, interval, isContinuous, values);

        public sealed override void AddData(long startTime, long interval, bool isContinuous, short[] values) => Buffer(startTime, interval, isContinuous, values);

        public sealed override void AddData(long startTime, long interval, bool isContinuous, uint[] values) => Buffer(startTime, interval, isContinuous, values);

        public sealed override void AddData(long startTime, long interval, bool isContinuous, int[] values) => Buffer(startTime, interval, isContinuous, values);

        public sealed override void AddData(long startTime, long interval, bool isContinuous, float[] values) => Buffer(startTime, interval, isContinuous, values);

        public sealed override void AddData(long startTime, long interval, bool isContinuous, double[] values) => Buffer(startTime, interval, isContinuous, values);

        /// <summary>
        /// A single value becomes a one-element array, so it joins the same buffer as arrays of its
        /// type.
        /// </summary>
        public sealed override void AddData(long startTime, long interval, bool isContinuous, byte value) => Buffer(startTime, interval, isContinuous, new[] { value });

        public sealed override void AddData(long startTime, long interval, bool isContinuous, sbyte value) => Buffer(startTime, interval, isContinuous, new[] { value });

        public sealed override void AddData(long startTime, long interval, bool isContinuous, ushort value) => Buffer(startTime, interval, isContinuous, new[] { value });

        public sealed override void AddData(long startTime, long interval, bool isContinuous, short value) => Buffer(startTime, interval, isContinuous, new[] { value });

        public sealed override void AddData(long startTime, long interval, bool isContinuous, uint value) => Buffer(startTime, interval, isContinuous, new[] { value });

        public sealed override void AddData(long startTime, long interval, bool isContinuous, int value) => Buffer(startTime, interval, isContinuous, new[] { value });

        public sealed override void AddData(long startTime, long interval, bool isContinuous, float value) => Buffer(startTime, interval, isContinuous, new[] { value });

        public sealed override void AddData(long startTime, long interval, bool isContinuous, double value) => Buffer(startTime, interval, isContinuous, new[] { value });

        /// <summary>
        /// Hands on the buffered samples, if any.
        /// </summary>
        public void FlushBuffer()
        {
            lock (m_lock)
            {
                // The buffer is cleared before OnAddData runs. A second flush, or data added from
                // within OnAddData, then starts fresh instead of resending these samples.
                var buffer = m_buffer;
                m_buffer = null;
                // A null buffer matches no case, so flushing with nothing buffered does nothing.
                switch (buffer)
                {
                    case List<byte> b: OnAddData(m_startTime, m_interval, m_isContinuous, b.ToArray()); break;
                    case List<sbyte> b: OnAddData(m_startTime, m_interval, m_isContinuous, b.ToArray()); break;
                    case List<ushort> b: OnAddData(m_startTime, m_interval, m_isContinuous, b.ToArray()); break;
                    case List<short> b: OnAddData(m_startTime, m_interval, m_isContinuous, b.ToArray()); break;
                    case List<uint> b: OnAddData(m_startTime, m_interval, m_isContinuous, b.ToArray()); break;
                    case List<int> b: OnAddData(m_startTime, m_interval, m_isContinuous, b.ToArray()); break;
                    case List<float> b: OnAddData(m_startTime, m_interval, m_isContinuous, b.ToArray()); break;
                    case List<double> b: OnAddData(m_startTime, m_interval, m_isContinuous, b.ToArray()); break;
                }
            }
        }

        /// <summary>
        /// Samples follow on when they have the buffered interval, continuity and element type and
        /// start one interval after the last buffered sample; otherwise the buffer is flushed first.
        /// </summary>
        private void Buffer<T>(long startTime, long interval, bool isContinuous, T[] values)
        {
            lock (m_lock)
            {
                // The as cast gives null when the buffered list has a different element type,
                // which forces a flush below.
                var buffer = m_buffer as List<T>;
                // Example with an interval of 10,000,000: after 3 samples from start 0, the next
                // block must start at 30,000,000. A block starting at 40,000,000, or one with a
                // different interval or continuity, flushes the 3 samples first.
                if (m_buffer != null && (buffer == null || interval != m_interval || isContinuous != m_isContinuous || startTime != m_startTime + buffer.Count * interval))
                {
                    FlushBuffer();
                    buffer = null;
                }

                if (buffer == null)
                {
                    // A new block takes its start, interval and continuity from this call; an
                    // empty values array still opens one, and flushing it hands on an empty array.
                    m_buffer = buffer = new List<T>();
                    m_startTime = startTime;
                    m_interval = interval;
                    m_isContinuous = isContinuous;
                }

                buffer.AddRange(values);
                // Continuing the example with a 5-second length of 50,000,000 ticks: 3 samples
                // cover 30,000,000 and stay buffered, and 2 more reach 50,000,000 and flush all 5.
                // With a zero interval this test never triggers, and with a zero length any
                // non-negative interval flushes on every call.
                if (buffer.Count * interval >= m_bufferLength)
                {
                    FlushBuffer();
                }
            }
        }

        /// <summary>
        /// There is one sink per element type. The array is a fresh copy made by ToArray, so the
        /// subclass may keep it.
        /// </summary>
        protected abstract void OnAddData(long startTime, long interval, bool isContinuous, byte[] values);

        protected abstract void OnAddData(long startTime, long interval, bool isContinuous, sbyte[] values);

        protected abstract void OnAddData(long startTime, long interval, bool isContinuous, ushort[] values);

        protected abstract void OnAddData(long startTime, long interval, bool isContinuous, short[] values);

        protected abstract void OnAddData(long startTime, long interval, bool isContinuous, uint[] values);

        protected abstract void OnAddData(long startTime, long interval, bool isContinuous, int[] values);

        protected abstract void OnAddData(long startTime, long interval, bool isContinuous, float[] values);

        protected abstract void OnAddData(long startTime, long interval, bool isContinuous, double[] values);
    }
}
