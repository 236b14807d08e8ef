/*
 * Abstract base for an output channel: it holds the channel properties, takes its name from them,
 * and leaves every AddData overload to subclasses. There is one overload per numeric element type,
 * in both array and single-value form. All of them take the same start time, interval and
 * continuity arguments.
 */
using System.Diagnostics;

namespace DordaVio.Toolbox.TelemetryConverter.Output
{
	using Input;
	using System;

	[DebuggerDisplay("{Name}")]
	public abstract class TelemetryOutputChannel : ITelemetryOutputChannel
	{
		public IChannelProperties Properties { get; }

		/// <summary>
		/// Not cached: the name is read from Properties.Name on every access, so it follows any
		/// later change to the properties object's name.
		/// </summary>
		public string Name { get { return Properties.Name; } }

		/// <summary>
		/// Null properties are rejected, so Name, which dereferences Properties, cannot fail on a
		/// null reference.
		/// </summary>
		protected TelemetryOutputChannel(IChannelProperties properties)
		{
			if (properties == null)
			{
				throw new ArgumentNullException(nameof(properties));
			}
			Properties = properties;
		}

		/// <summary>
		/// The array overloads take a batch of samples; the single-value overloads further down
		/// take one sample with the same timing arguments.
		/// </summary>
		public abstract void AddData(long startTime, long interval, bool isContinuous, byte[] values);

		public abstract void AddData(long startTime, long interval, bool isContinuous, sbyte[] values);

		public abstract void AddData(long startTime, long interval, bool isContinuous, ushort[] values);

		public abstract void AddData(long startTime, long interval, bool isContinuous, short[] values);

		public abstract void AddData(long startTime, long interval, bool isContinuous, uint[] values);

		public abstract void AddData(long startTime, long interval, bool isContinuous, int[] values);

		public abstract void AddData(long startTime, long interval, bool isContinuous, float[] values);

		public abstract void AddData(long startTime, long interval, bool isContinuous, double[] values);

		public abstract void AddData(long startTime, long interval, bool isContinuous, byte value);

		public abstract void AddData(long startTime, long interval, bool isContinuous, sbyte value);

		public abstract void AddData(long startTime, long interval, bool isContinuous, ushort value);

		public abstract void AddData(long startTime, long interval, bool isContinuous, short value);

		public abstract void AddData(long startTime, long interval, bool isContinuous, uint value);

		public abstract void AddData(long startTime, long interval, bool isContinuous, int value);

		public abstract void AddData(long startTime, long interval, bool isContinuous, float value);

		public abstract void AddData(long startTime, long interval, bool isContinuous, double value);
	}
}
