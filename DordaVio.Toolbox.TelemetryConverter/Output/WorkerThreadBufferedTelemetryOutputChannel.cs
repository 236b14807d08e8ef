using System.Collections.Concurrent;
using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter.Output
{
    /// <summary>
    /// A buffered channel that processes its data on a worker thread.
    /// </summary>
    public abstract class WorkerThreadBufferedTelemetryOutputChannel : BufferedTelemetryOutputChannel
    {
        /// <summary>
        /// Holds one batch of samples between the producing thread and the worker thread. Values is
        /// kept as a plain array so one queue can carry every sample type; the worker casts it back
        /// using the channel's data type.
        /// </summary>
        private sealed class BufferedData
        {
            public BufferedData(long startTime, long interval, bool isContinuous, System.Array values)
            {
                // Empty batches are refused here, so every batch that reaches the worker has at
                // least one sample. A null array fails on this line with a NullReferenceException
                // rather than an ArgumentException.
                if(values.Length == 0)
                {
                    throw new System.ArgumentException("No values supplied!", nameof(values));
                }
                
                StartTime = startTime;
                Interval = interval;
                IsContinuous = isContinuous;
                Values = values;
            }
            public long StartTime { get; }
            public long Interval { get; }
            public bool IsContinuous { get; }
            public System.Array Values { get; }
        }

        /// <summary>
        /// Batches are taken from this queue in the order they were added, so the worker writes
        /// each channel's data in time order. ConcurrentQueue lets the producer enqueue while the
        /// worker dequeues, with no lock.
        /// </summary>
        private readonly ConcurrentQueue<BufferedData> m_data = new ConcurrentQueue<BufferedData>();

        /// <summary>
        /// Initialize a new instance.
        /// </summary>
        /// <param name="properties">The channel properties.</param>
        /// <param name="bufferLengthSeconds">The buffer length in seconds.</param>
        protected WorkerThreadBufferedTelemetryOutputChannel(IChannelProperties properties, int bufferLengthSeconds) : base(properties, bufferLengthSeconds)
        {
        }

        /// <summary>
        /// The parent <see cref="WorkerThreadTelemetryOutput"/>.
        /// </summary>
        public WorkerThreadTelemetryOutput Output { get; set; }

        /// <summary>
        /// Add channel data.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected sealed override void OnAddData(long startTime, long interval, bool isContinuous, byte[] values)
        {
            // Data that arrives before a parent output is assigned is dropped and not queued,
            // because nothing would ever signal the worker to drain it.
            if(Output != null)
            {
                // The batch must be queued before the signal is set. If the order were swapped,
                // the worker could wake, find the queue empty and go back to waiting, and the
                // batch would stay queued until some later signal.
                m_data.Enqueue(new BufferedData(startTime, interval, isContinuous, values));
                // This sets an auto-reset event, so several calls before the worker wakes merge
                // into one wake-up. That is fine because WorkerThreadAddData drains the whole
                // queue each time.
                Output.SignalChannelData();
            }
        }

        /// <summary>
        /// Add channel data.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected sealed override void OnAddData(long startTime, long interval, bool isContinuous, sbyte[] values)
        {
            if (Output != null)
            {
                m_data.Enqueue(new BufferedData(startTime, interval, isContinuous, values));
                Output.SignalChannelData();
            }
        }

        /// <summary>
        /// Add channel data.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected sealed override void OnAddData(long startTime, long interval, bool isContinuous, ushort[] values)
        {
            if (Output != null)
            {
                m_data.Enqueue(new BufferedData(startTime, interval, isContinuous, values));
                Output.SignalChannelData();
            }
        }

        /// <summary>
        /// Add channel data.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected sealed override void OnAddData(long startTime, long interval, bool isContinuous, short[] values)
        {
            if (Output != null)
            {
                m_data.Enqueue(new BufferedData(startTime, interval, isContinuous, values));
                Output.SignalChannelData();
            }
        }

        /// <summary>
        /// Add channel data.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected sealed override void OnAddData(long startTime, long interval, bool isContinuous, uint[] values)
        {
            if (Output != null)
            {
                m_data.Enqueue(new BufferedData(startTime, interval, isContinuous, values));
                Output.SignalChannelData();
            }
        }

        /// <summary>
        /// Add channel data.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected sealed override void OnAddData(long startTime, long interval, bool isContinuous, int[] values)
        {
            if (Output != null)
            {
                m_data.Enqueue(new BufferedData(startTime, interval, isContinuous, values));
                Output.SignalChannelData();
            }
        }

        /// <summary>
        /// Add channel data.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected sealed override void OnAddData(long startTime, long interval, bool isContinuous, float[] values)
        {
            if (Output != null)
            {
                m_data.Enqueue(new BufferedData(startTime, interval, isContinuous, values));
                Output.SignalChannelData();
            }
        }

        /// <summary>
        /// Add channel data.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected sealed override void OnAddData(long startTime, long interval, bool isContinuous, double[] values)
        {
            if (Output != null)
            {
                m_data.Enqueue(new BufferedData(startTime, interval, isContinuous, values));
                Output.SignalChannelData();
            }
        }

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        public void WorkerThreadAddData()
        {
            // Drains everything queued at the time of the call, including batches added while this
            // loop runs. It returns as soon as the queue is empty.
            while(m_data.TryDequeue(out BufferedData bufferedData))
            {
                // The cast depends on Properties.DataType matching the array type that was queued.
                // A mismatch throws InvalidCastException on the worker thread. A data type not
                // listed here causes the batch to be dequeued and discarded with no output.
                switch(Properties.DataType)
                {
                case DataAccess.DataType.U8:
                    OnWorkerThreadAddData(bufferedData.StartTime, bufferedData.Interval, bufferedData.IsContinuous, (byte[])bufferedData.Values);
                    break;
                case DataAccess.DataType.S8:
                    OnWorkerThreadAddData(bufferedData.StartTime, bufferedData.Interval, bufferedData.IsContinuous, (sbyte[])bufferedData.Values);
                    break;
                case DataAccess.DataType.U16:
                    OnWorkerThreadAddData(bufferedData.StartTime, bufferedData.Interval, bufferedData.IsContinuous, (ushort[])bufferedData.Values);
                    break;
                case DataAccess.DataType.S16:
                    OnWorkerThreadAddData(bufferedData.StartTime, bufferedData.Interval, bufferedData.IsContinuous, (short[])bufferedData.Values);
                    break;
                case DataAccess.DataType.U32:
                    OnWorkerThreadAddData(bufferedData.StartTime, bufferedData.Interval, bufferedData.IsContinuous, (uint[])bufferedData.Values);
                    break;
                case DataAccess.DataType.S32:
                    OnWorkerThreadAddData(bufferedData.StartTime, bufferedData.Interval, bufferedData.IsContinuous, (int[])bufferedData.Values);
                    break;
                case DataAccess.DataType.F32:
                    OnWorkerThreadAddData(bufferedData.StartTime, bufferedData.Interval, bufferedData.IsContinuous, (float[])bufferedData.Values);
                    break;
                case DataAccess.DataType.F64:
                    OnWorkerThreadAddData(bufferedData.StartTime, bufferedData.Interval, bufferedData.IsContinuous, (double[])bufferedData.Values);
                    break;
                }
            }
        }

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, byte[] values);

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, sbyte[] values);

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, ushort[] values);

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, short[] values);

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, uint[] values);

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, int[] values);

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, float[] values);

        /// <summary>
        /// Add channel data on the worker thread.
        /// </summary>
        /// <param name="startTime">The start time.</param>
        /// <param name="interval">The interval between samples.</param>
        /// <param name="isContinuous">If the interval is continuous.</param>
        /// <param name="values">The values</param>
        protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, double[] values);
    }
}
