/*
 * Reads one named channel from a PDS log reader over a time range and passes its periodic blocks
 * to every registered output, converted to the channel's declared data type. A caller attaches
 * outputs with AddOutput, then calls Update for successive ranges, and outputTimeOffset shifts
 * each block's start time. When Latch is set, the channel carries a value offset and the last
 * emitted value across calls. Consecutive segments then join without a jump in value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Output;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.PdsLog
{
	internal class PdsLogTelemetryInputChannel : IDisposable
	{
		DordaVio.DataAccess.PdsFileReader m_reader;
		private const String s_source = nameof(PdsLogTelemetryInputChannel);
		/// <summary>
		/// Offset used by the previous Update. It starts at zero, so a first latched call with
		/// offset zero does not start a new segment.
		/// </summary>
		private long m_lastOutputTimeOffset;
		/// <summary>
		/// Last emitted sample of the previous block, including the value offset. It is only
		/// updated while Latch is set.
		/// </summary>
		private double m_prevValue;
		/// <summary>
		/// Added to every sample before conversion. It stays zero unless Latch is set and a new
		/// outputTimeOffset has been seen.
		/// </summary>
		private double m_valueOffset;
		readonly List<ITelemetryOutputChannel> m_outputs = new List<ITelemetryOutputChannel>();

		public PdsLogTelemetryInputChannel(DordaVio.DataAccess.PdsFileReader reader, ChannelProperties properties)
		{
			this.m_reader = reader;
			this.Properties = properties;
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		~PdsLogTelemetryInputChannel()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Only drops the reader reference and does not dispose the reader. The finalizer path does
		/// nothing.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				this.m_reader = null;
			}
		}

		public IChannelProperties Properties { get; }
		internal bool Latch { get; set; }

		internal void AddOutput(ITelemetryOutputChannel outputChannel)
		{
			this.m_outputs.Add(outputChannel);
		}

		internal void Update(long from, long to, long outputTimeOffset)
		{
			try
			{
				// Any exception from reading or from an output is caught below and logged. Blocks
				// already handed out stay delivered, and the remaining blocks of this range are
				// dropped.
				var data = this.m_reader.Reader.GetInRangeData(this.Properties.Name, from, to);
				if (data.Any())
				{
					foreach (var block in data)
					{
						if (this.Latch)
						{
							if (outputTimeOffset != this.m_lastOutputTimeOffset)
							{
								// This is the start of a new block
								this.m_lastOutputTimeOffset = outputTimeOffset;
								// Example: the previous segment ended at 5.0 and this block starts
								// at 2.0, so the offset becomes 3.0 and samples 2.0, 4.0 are
								// emitted as 5.0, 7.0.
								this.m_valueOffset = this.m_prevValue - block.Data.First();
							}
						}

						// Non-periodic blocks are not sent to outputs. Under Latch they still
						// update the last value below.
						if (block.Periodic)
						{
							var startTime = block.StartTime + outputTimeOffset;


							// A data type not listed in this switch emits nothing for the block.
							switch (this.Properties.DataType)
							{
								case DordaVio.DataAccess.DataType.S8:
									{
										// Casting a double to an integer type drops the fraction
										// toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
										sbyte[] values = Array.ConvertAll(block.Data, x => (sbyte)(x + this.m_valueOffset));
										foreach (var outputChannel in this.m_outputs)
										{
											outputChannel.AddData(startTime, block.Interval, block.Continuous, values);
										}
										break;
									}
								case DordaVio.DataAccess.DataType.U8:
									{
										byte[] values = Array.ConvertAll(block.Data, x => (byte)(x + this.m_valueOffset));
										foreach (var outputChannel in this.m_outputs)
										{
											outputChannel.AddData(startTime, block.Interval, block.Continuous, values);
										}
										break;
									}
								case DordaVio.DataAccess.DataType.S16:
									{
										short[] values = Array.ConvertAll(block.Data, x => (short)(x + this.m_valueOffset));
										foreach (var outputChannel in this.m_outputs)
										{
											outputChannel.AddData(startTime, block.Interval, block.Continuous, values);
										}
										break;
									}
								case DordaVio.DataAccess.DataType.U16:
									{
										ushort[] values = Array.ConvertAll(block.Data, x => (ushort)(x + this.m_valueOffset));
										foreach (var outputChannel in this.m_outputs)
										{
											outputChannel.AddData(startTime, block.Interval, block.Continuous, values);
										}
										break;
									}
								case DordaVio.DataAccess.DataType.S32:
									{
										int[] values = Array.ConvertAll(block.Data, x => (int)(x + this.m_valueOffset));
										foreach (var outputChannel in this.m_outputs)
										{
											outputChannel.AddData(startTime, block.Interval, block.Continuous, values);
										}
										break;
									}
								case DordaVio.DataAccess.DataType.U32:
									{
										uint[] values = Array.ConvertAll(block.Data, x => (uint)(x + this.m_valueOffset));
										foreach (var outputChannel in this.m_outputs)
										{
											outputChannel.AddData(startTime, block.Interval, block.Continuous, values);
										}
										break;
									}


								case DordaVio.DataAccess.DataType.F32:
									{
										float[] values = Array.ConvertAll(block.Data, x => (float)(x + this.m_valueOffset));
										foreach (var outputChannel in this.m_outputs)
										{
											outputChannel.AddData(startTime, block.Interval, block.Continuous, values);
										}
										break;
									}
								case DordaVio.DataAccess.DataType.F64:
									{
										double[] values = Array.ConvertAll(block.Data, x => x + this.m_valueOffset);
										foreach (var outputChannel in this.m_outputs)
										{
											outputChannel.AddData(startTime, block.Interval, block.Continuous, values);
										}
										break;
									}

							}
						}
						if (this.Latch)
						{
							// Keeps the adjusted last sample so the next segment can be joined to
							// it.
							this.m_prevValue = block.Data.Last() + this.m_valueOffset;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Add(Severity.Error, s_source, $"Error updating channel \"{this.Properties.Name}\"");
				Log.Add(s_source, ex);
			}
		}
	}
}
