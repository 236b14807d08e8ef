/*
 * An output that reports the Error state and carries the name and error message given at
 * construction. It is never enabled, and its events discard every handler. Reading and writing
 * persist nothing, and every data, setup and control call is ignored. OutingProperties and View
 * are always null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;
using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter.Output.Invalid
{
	public sealed class InvalidOutput : ITelemetryOutput, IPersistable
	{
		/// <summary>
		/// The constructor is internal, so only code in this assembly can create an instance.
		/// </summary>
		internal InvalidOutput(string name, string errorMessage)
		{
			Name = name;
			ErrorMessage = errorMessage;
		}

		public string Name { get; }

		public bool IsEnabled { get { return false; } set { } }

		public event EventHandler IsEnabledChanged { add { } remove { } }

		public TelemetryOutputState State { get { return TelemetryOutputState.Error; } }

		public event EventHandler StateChanged { add { } remove { } }

		public string ErrorMessage { get; }

		public event EventHandler ErrorMessageChanged { add { } remove { } }

		public Control View { get { return null; } }

		public IOutingProperties OutingProperties { get { return null; } set { } }

		public void Read(BinaryReader reader)
		{
		}

		public void Write(BinaryWriter writer)
		{
		}

		public void AddBlob(IBlob blob)
		{
		}

		/// <summary>
		/// Returns null rather than a channel, so code that adds channels to an output must handle
		/// a null result.
		/// </summary>
		public ITelemetryOutputChannel AddChannel(IChannelProperties channelProperties)
		{
			return null;
		}

		public void AddConstant(IConstant constant)
		{
		}

		public void SetGroups(IEnumerable<string> groups)
		{
		}

		public void Reset()
		{
		}

		public void SetOutingProperties(IOutingProperties outingProperties)
		{
		}

		public void Start(bool isLittleEndian)
		{
		}

		public void Stop()
		{
		}

		public void UpdateProperties(Dictionary<string, string> properties)
		{
		}

		public void AddEndOfLapEvent(IEndOfLapEvent endOfLapEvent)
		{
		}

		public void AddEvent(ITelemetryEvent telemetryEvent)
		{
		}
	}
}
