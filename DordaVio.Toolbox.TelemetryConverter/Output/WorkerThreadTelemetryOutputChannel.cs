/*
 * Channel base that separates taking data in from processing it. Each AddData overload runs only
 * when an Output is attached. It wraps its arguments in a Data record, putting a single value into
 * a one-element array, enqueues the record and signals the output. WorkerThreadAddData later
 * drains the queue and passes each batch to the typed OnWorkerThreadAddData overload that
 * subclasses implement. Batches keep their enqueue order because the queue is first-in, first-out.
 */
using DordaVio.Toolbox.TelemetryConverter.Input;
using System;
using System.Collections.Concurrent;

namespace DordaVio.Toolbox.TelemetryConverter.Output
{
	public abstract class WorkerThreadTelemetryOutputChannel : TelemetryOutputChannel
	{
		protected WorkerThreadTelemetryOutputChannel(IChannelProperties properties)
			: base(properties)
		{
		}

		/// <summary>
		/// The output that is signalled after each enqueue; while it is null, AddData calls drop
		/// their data instead of queuing it.
		/// </summary>
		public WorkerThreadTelemetryOutput Output { get; set; }

		/// <summary>
		/// Shared between the AddData callers and WorkerThreadAddData; ConcurrentQueue lets these
		/// run on different threads without extra locking.
		/// </summary>
		private readonly ConcurrentQueue<Data> m_data = new ConcurrentQueue<Data>();

		/// <summary>
		/// One queued batch; Values is typed as System.Array so a single queue can hold arrays of
		/// all eight element types.
		/// </summary>
		private sealed class Data
		{
			public Data(long startTime, long interval, bool isContinuous, System.Array values)
			{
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
		/// The batch is enqueued before the signal, so whatever the signal triggers already finds
		/// it in the queue. The array is queued by reference, so the caller must not change it
		/// until it has been processed.
		/// </summary>
		public sealed override void AddData(long startTime, long interval, bool isContinuous, byte[] values)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, values));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, sbyte[] values)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, values));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, ushort[] values)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, values));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, short[] values)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, values));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, uint[] values)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, values));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, int[] values)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, values));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, float[] values)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, values));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, double[] values)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, values));
				Output.SignalChannelData();
			}
		}

		/// <summary>
		/// A single value is wrapped in a one-element array so it goes through the same queue and
		/// array handlers as a batch; for example, value 7 becomes byte[] { 7 }.
		/// </summary>
		public sealed override void AddData(long startTime, long interval, bool isContinuous, byte value)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, new byte[] { value }));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, sbyte value)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, new sbyte[] {value} ));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, ushort value)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, new ushort[] { value }));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, short value)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, new short[] { value }));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, uint value)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, new uint[] { value }));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, int value)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, new int[] { value }));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, float value)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, new float[] { value }));
				Output.SignalChannelData();
			}
		}

		public sealed override void AddData(long startTime, long interval, bool isContinuous, double value)
		{
			if (Output != null)
			{
				m_data.Enqueue(new Data(startTime, interval, isContinuous, new double[] { value }));
				Output.SignalChannelData();
			}
		}

		/// <summary>
		/// Runs until the queue is empty, including batches enqueued while it runs. Each batch is
		/// dispatched by the channel's DataType, not by the array's runtime type.
		/// </summary>
		public void WorkerThreadAddData()
		{
			// TryDequeue returns false once the queue is empty, which ends the loop. A dequeued
			// batch has left the queue, so an exception from a subclass handler loses that batch
			// and stops the drain.
			while (m_data.TryDequeue(out var data))
			{
				// The cast must match the array type given to AddData: for example, a channel with
				// DataType S16 that received int[] data throws InvalidCastException here, and a
				// DataType outside these eight cases drops the batch without a call.
				switch (Properties.DataType)
				{
					case DordaVio.DataAccess.DataType.U8:
						OnWorkerThreadAddData(data.StartTime, data.Interval, data.IsContinuous, (byte[])data.Values);
						break;
					case DordaVio.DataAccess.DataType.S8:
						OnWorkerThreadAddData(data.StartTime, data.Interval, data.IsContinuous, (sbyte[])data.Values);
						break;
					case DordaVio.DataAccess.DataType.U16:
						OnWorkerThreadAddData(data.StartTime, data.Interval, data.IsContinuous, (ushort[])data.Values);
						break;
					case DordaVio.DataAccess.DataType.S16:
						OnWorkerThreadAddData(data.StartTime, data.Interval, data.IsContinuous, (short[])data.Values);
						break;
					case DordaVio.DataAccess.DataType.U32:
						OnWorkerThreadAddData(data.StartTime, data.Interval, data.IsContinuous, (uint[])data.Values);
						break;
					case DordaVio.DataAccess.DataType.S32:
						OnWorkerThreadAddData(data.StartTime, data.Interval, data.IsContinuous, (int[])data.Values);
						break;
					case DordaVio.DataAccess.DataType.F32:
						OnWorkerThreadAddData(data.StartTime, data.Interval, data.IsContinuous, (float[])data.Values);
						break;
					case DordaVio.DataAccess.DataType.F64:
						OnWorkerThreadAddData(data.StartTime, data.Interval, data.IsContinuous, (double[])data.Values);
						break;
				}
			}
		}

		/// <summary>
		/// Subclasses receive each queued batch here, one call per batch in enqueue order, on the
		/// thread that calls WorkerThreadAddData; only the overload matching Properties.DataType is
		/// called.
		/// </summary>
		protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, byte[] values);

		protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, sbyte[] values);

		protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, ushort[] values);

		protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, short[] values);

		protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, uint[] values);

		protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, int[] values);

		protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, float[] values);

		protected abstract void OnWorkerThreadAddData(long startTime, long interval, bool isContinuous, double[] values);
	}
}
