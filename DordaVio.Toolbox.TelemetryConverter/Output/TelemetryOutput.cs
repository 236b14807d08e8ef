using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Qualefen.UI.Converters;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Input;

// ReSharper disable once CheckNamespace
namespace DordaVio.Toolbox.TelemetryConverter.Output
{
	public abstract class TelemetryOutput : ITelemetryOutput, IPersistable, INotifyPropertyChanged, IDisposable
	{
		private const uint s_currentVersion = 1U; // Update on changes to persisted data

		private readonly List<IBlob> m_blobs = new List<IBlob>();
		private readonly List<ITelemetryOutputChannel> m_channels = new List<ITelemetryOutputChannel>();
		private readonly List<IConstant> m_constants = new List<IConstant>();
		private readonly List<string> m_groups = new List<string>();
		private IOutingProperties m_outingProperties;

		private readonly string m_source;
		private bool m_isEnabled;
		private TelemetryOutputState m_state;
		private string m_errorMessage;
		private string m_statusMessage;

		private static readonly PropertyChangedEventArgs s_isEnabledChanged = new PropertyChangedEventArgs(nameof(IsEnabled));
		private static readonly PropertyChangedEventArgs s_stateChanged = new PropertyChangedEventArgs(nameof(State));
		private static readonly PropertyChangedEventArgs s_errorMessageChanged = new PropertyChangedEventArgs(nameof(ErrorMessage));
		private static readonly PropertyChangedEventArgs s_statusMessageChanged = new PropertyChangedEventArgs(nameof(StatusMessage));

		private static readonly EnumLabelConverter s_enumLabelConverter = new EnumLabelConverter() { EnumType = typeof(TelemetryOutputState) };

		#region TelemetryOutput

		/// <inheritdoc />
		protected TelemetryOutput(string source)
		{
			// Log source for this output, e.g. "Foo" becomes "Foo.TelemetryOutput".
			m_source = source + ".TelemetryOutput";
			Log.Add(Severity.Debug, m_source, "Created");
		}
		
		private void m_outingProperties_OutingNumberChanged(object sender, EventArgs e)
		{
			OnOutingNumberChanged();
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Log.Add(Severity.Debug, m_source, "Disposing...");
			Dispose(true);
			GC.SuppressFinalize(this);
			Log.Add(Severity.Debug, m_source, "Disposed");
		}

		/// <inheritdoc />
		~TelemetryOutput()
		{
			Dispose(false);
		}

		/// <inheritdoc />
		protected virtual void Dispose(bool disposing)
		{
			// Only an explicit Dispose detaches from the outing properties. From the finalizer
			// that object may already have been collected.
			if (disposing)
			{
				OutingProperties = null;
			}
		}

		/// <inheritdoc />
		public bool IsEnabled
		{
			get { return m_isEnabled;}
			set
			{
				if (value != m_isEnabled)
				{
					// Stop runs while m_isEnabled is still true, so it ends in Stopped. The lines
					// below then move it to Disabled.
					if (!value && (State == TelemetryOutputState.Running))
					{
						Stop();
					}

					m_isEnabled = value;
					OnIsEnabledChanged();
					State = IsEnabled ? TelemetryOutputState.Stopped : TelemetryOutputState.Disabled;
				}
			}
		}

		/// <inheritdoc />
		public event EventHandler IsEnabledChanged;

		/// <inheritdoc />
		protected virtual void OnIsEnabledChanged()
		{
			Log.Add(Severity.Debug, m_source, $"IsEnabled changed to {IsEnabled}");
			IsEnabledChanged?.Invoke(this, EventArgs.Empty);
			OnPropertyChanged(s_isEnabledChanged);
			// Derived overrides that skip the base call still get the right state from the
			// setter's own assignment.
			State = m_isEnabled ? TelemetryOutputState.Stopped : TelemetryOutputState.Disabled;
		}

		/// <inheritdoc />
		public TelemetryOutputState State
		{
			get { return m_state;}
			private set
			{
				if (value != m_state)
				{
					m_state = value;
					OnStateChanged();
					// Any change of state drops the previous error and status texts, so they never
					// outlive the state they describe.
					ErrorMessage = string.Empty;
					StatusMessage = string.Empty;
					// Raised even when m_statusMessage was already empty. The getter then falls
					// back to the state label, so the visible status has changed with State.
					OnStatusMessageChanged();
				}
			}
		}

		/// <inheritdoc />
		public event EventHandler StateChanged;

		private void OnStateChanged()
		{
			Log.Add(Severity.Debug, m_source, $"State changed to {State}");
			StateChanged?.Invoke(this, EventArgs.Empty);
			OnPropertyChanged(s_stateChanged);
		}

		/// <inheritdoc />
		public string ErrorMessage
		{
			get { return m_errorMessage; }
			protected set
			{
				if (value != m_errorMessage)
				{
					m_errorMessage = value;
					OnErrorMessageChanged();
				}
			}
		}

		/// <inheritdoc />
		public event EventHandler ErrorMessageChanged;

		private void OnErrorMessageChanged()
		{
			ErrorMessageChanged?.Invoke(this, EventArgs.Empty);
			OnPropertyChanged(s_errorMessageChanged);
		}

		/// <inheritdoc />
		public string StatusMessage
		{
			get
			{
				// A null or empty status shows the label of the current State instead, so setting
				// an empty string restores the default text.
				if(string.IsNullOrEmpty(m_statusMessage))
				{
					return (string)s_enumLabelConverter.Convert(State, typeof(string), null, CultureInfo.CurrentCulture);
				}

				return m_statusMessage;
			}
			protected set
			{
				if (value != m_statusMessage)
				{
					m_statusMessage = value;
					OnStatusMessageChanged();
				}
			}
		}

		/// <inheritdoc />
		public event EventHandler StatusMessageChanged;

		private void OnStatusMessageChanged()
		{
			StatusMessageChanged?.Invoke(this, EventArgs.Empty);
			OnPropertyChanged(s_statusMessageChanged);
		}

		/// <inheritdoc />
		public IOutingProperties OutingProperties
		{
			get { return m_outingProperties; }
			set
			{
				// Assigning the same instance does nothing, so the handler is never subscribed
				// twice.
				if (value != m_outingProperties)
				{
					if (m_outingProperties != null)
					{
						// Detach from the old object first so it no longer calls back into this
						// output.
						m_outingProperties.OutingNumberChanged -= m_outingProperties_OutingNumberChanged;
					}

					m_outingProperties = value;

					if (m_outingProperties != null)
					{
						m_outingProperties.OutingNumberChanged += m_outingProperties_OutingNumberChanged;
					}
				}
			}
		}

		/// <inheritdoc />
		public abstract string Name { get; }

		/// <inheritdoc />
		public abstract Control View { get; }

		/// <summary>
		///   Gets the list of blobs
		/// </summary>
		protected IEnumerable<IBlob> Blobs => m_blobs;

		/// <summary>
		///   Gets the list of channels
		/// </summary>
		protected IEnumerable<ITelemetryOutputChannel> Channels => m_channels;

		/// <summary>
		///   Gets the list of constants
		/// </summary>
		protected IEnumerable<IConstant> Constants => m_constants;

		/// <summary>
		///   Gets the list of groups
		/// </summary>
		protected IEnumerable<string> Groups => m_groups;

		/// <summary>
		///   Gets a value indicating whether the input is little endian
		/// </summary>
		protected bool InputIsLittleEndian { get; private set; }
		#endregion

		#region Persistence

		/// <summary>
		///   Writes additional settings
		/// </summary>
		/// <param name="writer">The writer</param>
		protected abstract void OnWrite(BinaryWriter writer);

		/// <summary>
		///   Reads additional settings
		/// </summary>
		/// <param name="reader">The reader</param>
		protected abstract void OnRead(BinaryReader reader);

		/// <inheritdoc />
		public void Write(BinaryWriter writer)
		{
			Log.Add(Severity.Debug, m_source, "Saving settings...");
			// The field order here must match Read exactly: version, IsEnabled, then the derived
			// settings.
			writer.Write(s_currentVersion);
			writer.Write(IsEnabled);
			OnWrite(writer);
			Log.Add(Severity.Debug, m_source, "Saved settings");
		}

		/// <inheritdoc />
		public void Read(BinaryReader reader)
		{
			Log.Add(Severity.Debug, m_source, "Loading settings...");
			uint version = reader.ReadUInt32();
			// Older or equal versions are accepted. Only data written by a newer format is
			// rejected, before anything is applied.
			if (version > s_currentVersion)
			{
				throw new PersistenceVersionTooNewException();
			}
			// Goes through the property so a running output is stopped and state and events follow
			// the loaded value.
			IsEnabled = reader.ReadBoolean();
			OnRead(reader);
			Log.Add(Severity.Debug, m_source, "Loaded settings");
		}
		#endregion

		#region Outputs

		/// <summary>
		///   Resets the output
		/// </summary>
		protected abstract void OnReset();

		/// <inheritdoc />
		public void AddBlob(IBlob blob)
		{
			if (blob == null)
			{
				throw new ArgumentNullException(nameof(blob));
			}

			// Names are compared with ordinal, case-sensitive equality, so "Speed" and "speed" may
			// both be added.
			if (m_blobs.Any(c => c.Name == blob.Name))
			{
				throw new ArgumentException("Duplicate name \"" + blob.Name + "\"", nameof(blob));
			}

			Log.Add(Severity.Debug, m_source, "Adding blob \"" + blob.Name + "\"");
			m_blobs.Add(blob);
		}

		/// <summary>
		///   Creates a channel
		/// </summary>
		/// <param name="channelProperties">The channels properties</param>
		/// <returns>The channel</returns>
		protected abstract ITelemetryOutputChannel CreateChannel(IChannelProperties channelProperties);

		/// <inheritdoc />
		public ITelemetryOutputChannel AddChannel(IChannelProperties channelProperties)
		{
			if (channelProperties == null)
			{
				throw new ArgumentNullException(nameof(channelProperties));
			}

			// Checked before CreateChannel so the factory is never called for a duplicate name.
			if (m_channels.Any(c => c.Name == channelProperties.Name))
			{
				throw new ArgumentException("Duplicate name \"" + channelProperties.Name + "\"", nameof(channelProperties));
			}

			Log.Add(Severity.Debug, m_source, "Adding channel \"" + channelProperties.Name + "\"");
			ITelemetryOutputChannel channel = CreateChannel(channelProperties);
			m_channels.Add(channel);
			return channel;
		}

		/// <inheritdoc />
		public void AddConstant(IConstant constant)
		{
			if (constant == null)
			{
				throw new ArgumentNullException(nameof(constant));
			}

			if (m_constants.Any(c => c.Name == constant.Name))
			{
				throw new ArgumentException("Duplicate name \"" + constant.Name + "\"", nameof(constant));
			}

			Log.Add(Severity.Debug, m_source, "Adding constant \"" + constant.Name + "\"");
			m_constants.Add(constant);
		}

		/// <inheritdoc />
		public void SetGroups(IEnumerable<string> groups)
		{
			if(groups == null)
			{
				throw new ArgumentNullException(nameof(groups));
			}

			// Appends to the existing groups without checking for duplicates. Only Reset empties
			// the list.
			m_groups.AddRange(groups);
		}

		/// <inheritdoc />
		public void Reset()
		{
			Log.Add(Severity.Debug, m_source, "Resetting...");
			// Called before the lists are cleared, so the derived class can still see the
			// channels, blobs and constants it is releasing.
			OnReset();
			// Unsubscribes from the outing number event of the previous outing.
			OutingProperties = null;
			m_blobs.Clear();
			m_channels.Clear();
			m_constants.Clear();
			m_groups.Clear();
			State = IsEnabled ? TelemetryOutputState.Stopped : TelemetryOutputState.Disabled;
			Log.Add(Severity.Debug, m_source, "Reset");
		}

		/// <summary>
		///   When overridden in a derived class, starts the output
		/// </summary>
		/// <returns>Returns whether the output has been started</returns>
		/// <remarks>
		///   The <see cref="InputIsLittleEndian"/> property is already set according to the input type
		/// </remarks>
		protected abstract bool OnStart();

		/// <inheritdoc />
		public void Start(bool isLittleEndian)
		{
			if (IsEnabled)
			{
				// If OnStart returns false the state stays Starting, unless the derived class has
				// already called SetErrorState.
				State = TelemetryOutputState.Starting;
				// Set before OnStart, which relies on it being current.
				InputIsLittleEndian = isLittleEndian;
				if (OnStart())
				{
					State = TelemetryOutputState.Running;
				}
			}
			else
			{
				Log.Add(Severity.Debug, m_source, "Not starting as disabled");
			}
		}

		/// <summary>
		///   When overridden in a derived class, stops the output
		/// </summary>
		protected abstract void OnStop();

		/// <inheritdoc />
		public void Stop()
		{
			// Only a running output is stopped. In Starting, Error or Stopped state OnStop is
			// never called.
			if (State == TelemetryOutputState.Running)
			{
				State = TelemetryOutputState.Stopping;
				OnStop();
				State = IsEnabled ? TelemetryOutputState.Stopped : TelemetryOutputState.Disabled;
			}
		}

		/// <inheritdoc />
		public abstract void UpdateProperties(Dictionary<string, string> properties);

		/// <summary>
		///   When overridden in a derived class, adds an event to be processed
		/// </summary>
		/// <param name="telemetryEvent">The event to process</param>
		protected abstract void OnAddEvent(ITelemetryEvent telemetryEvent);

		/// <inheritdoc />
		public void AddEvent(ITelemetryEvent telemetryEvent)
		{
			if (telemetryEvent == null)
			{
				throw new ArgumentNullException(nameof(telemetryEvent));
			}

			if (telemetryEvent.Name == null)
			{
				// Derived handlers may rely on every event having a name.
				throw new ArgumentNullException("telemetryEvent.Name");
			}

            OnAddEvent(telemetryEvent);
		}

		/// <summary>
		///   When overridden in a derived class, adds an event to be processed
		/// </summary>
		/// <param name="endOfLapEvent">The event to process</param>
		protected abstract void OnAddEndOfLapEvent(IEndOfLapEvent endOfLapEvent);

		/// <inheritdoc />
		public void AddEndOfLapEvent(IEndOfLapEvent endOfLapEvent)
		{
			if (endOfLapEvent == null)
			{
				throw new ArgumentNullException(nameof(endOfLapEvent));
			}

			OnAddEndOfLapEvent(endOfLapEvent);
		}

		#endregion

		#region INotifyPropertyChanged
		/// <inheritdoc />
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		///   Raises the <see cref="PropertyChanged"/> event
		/// </summary>
		/// <param name="e">The arguments</param>
		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}
		#endregion

		#region State change helpers

		/// <summary>
		///   Sets the error state with the given message
		/// </summary>
		/// <param name="message">The message</param>
		protected void SetErrorState(string message)
		{
			Log.Add(Severity.Error, m_source, message);
			// State must be set before ErrorMessage, because every State change clears
			// ErrorMessage and StatusMessage. The reverse order would wipe the message just set.
			State = TelemetryOutputState.Error;
			ErrorMessage = message;
		}

		/// <summary>
		///   Sets the error state with the given message and exception
		/// </summary>
		/// <param name="message">The message</param>
		/// <param name="ex">The exception</param>
		protected void SetErrorState(string message, Exception ex)
		{
			Log.Add(Severity.Error, m_source, message);
			Log.Add(m_source, ex);
			// State goes first for the same reason as the overload above. The exception text is
			// appended, so "Open failed" with "Access denied" gives "Open failed (Access denied)".
			State = TelemetryOutputState.Error;
			ErrorMessage = message + " (" + ex.Message + ")";
		}
		#endregion

		#region Outing properties

		/// <summary>
		///   When overridden in a derived class, called when the outing number changes
		/// </summary>
		protected abstract void OnOutingNumberChanged();
		#endregion
	}
}
