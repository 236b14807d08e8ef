/*
 * Base class for a telemetry input that keeps an enable flag and a lifecycle state, and hands the
 * real work to derived hooks: OnStart, OnStop, OnPause, OnResume, OnWrite and OnRead. Start, Stop
 * and Pause only move between allowed states and call the matching hook. Every state change clears
 * the error and status text. Stop also stops each enabled output. The class also tracks first and
 * last update times and a string map of named values, and raises change events for each.
 * Persistence writes a version and IsEnabled before the derived data, and all log entries are
 * tagged with one source string.
 */
using Qualefen.UI.Converters;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Output;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Controls;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  public abstract class TelemetryInput : ITelemetryInput, IPersistable, INotifyPropertyChanged, IDisposable
  {
    private static readonly PropertyChangedEventArgs s_isEnabledChanged = new PropertyChangedEventArgs("IsEnabled");
    private static readonly PropertyChangedEventArgs s_stateChanged = new PropertyChangedEventArgs("State");
    private static readonly PropertyChangedEventArgs s_errorMessageChanged = new PropertyChangedEventArgs("ErrorMessage");
    private static readonly PropertyChangedEventArgs s_statusMessageChanged = new PropertyChangedEventArgs("StatusMessage");
    private static readonly PropertyChangedEventArgs s_firstUpdateChanged = new PropertyChangedEventArgs("FirstUpdate");
    private static readonly PropertyChangedEventArgs s_lastUpdateChanged = new PropertyChangedEventArgs("LastUpdate");
    private static readonly EnumLabelConverter s_enumLabelConverter = new EnumLabelConverter()
    {
      EnumType = typeof (TelemetryInputState)
    };
    /// <summary>
    /// Log source tag, built by appending ".TelemetryInput" to the constructor argument; for
    /// example "Udp" gives "Udp.TelemetryInput".
    /// </summary>
    private readonly string m_source;
    private bool m_isEnabled;
    private TelemetryInputState m_state;
    private string m_errorMessage;
    private string m_statusMessage;
    private DateTime? m_firstUpdate;
    private DateTime? m_lastUpdate;
    private const uint s_currentVersion = 1;
    private readonly Dictionary<string, string> m_namedProperties = new Dictionary<string, string>();
    /// <summary>
    /// Registered outputs in the order added; AddOutput does not reject duplicates, so one output
    /// added twice is started and stopped twice.
    /// </summary>
    private readonly List<ITelemetryOutput> m_outputs = new List<ITelemetryOutput>();

    public abstract string Name { get; }

    public abstract Control View { get; }

    public abstract bool IsLittleEndian { get; }

    protected TelemetryInput(string source)
    {
      this.m_source = source + ".TelemetryInput";
      Log.Add(Severity.Debug, this.m_source, "Created");
    }

    /// <summary>
    /// Stop runs before Dispose(true), so the derived OnStop and the output stops happen while
    /// derived resources still exist. The finalizer only calls Dispose(false) and never stops.
    /// </summary>
    public void Dispose()
    {
      Log.Add(Severity.Debug, this.m_source, "Disposing...");
      this.Stop();
      this.Dispose(true);
      GC.SuppressFinalize(this);
      Log.Add(Severity.Debug, this.m_source, "Disposed");
    }

    ~TelemetryInput()
    {
      this.Dispose(false);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    public bool IsEnabled
    {
      get
      {
        return this.m_isEnabled;
      }
      // Turning the input off calls Stop first, while IsEnabled is still true, and
      // OnIsEnabledChanged then moves the state from Stopped to Disabled.
      set
      {
        if (value == this.m_isEnabled)
          return;
        if (!value)
          this.Stop();
        this.m_isEnabled = value;
        this.OnIsEnabledChanged();
      }
    }

    public event EventHandler IsEnabledChanged;

    protected virtual void OnIsEnabledChanged()
    {
      Log.Add(Severity.Debug, this.m_source, string.Format("IsEnabled changed to {0}", this.IsEnabled));
      EventHandler isEnabledChanged = this.IsEnabledChanged;
      if (isEnabledChanged != null)
        isEnabledChanged(this, EventArgs.Empty);
      this.OnPropertyChanged(TelemetryInput.s_isEnabledChanged);
      // The state is set after the events are raised, so enabling leaves the input Stopped and
      // disabling leaves it Disabled.
      this.State = this.m_isEnabled ? TelemetryInputState.Stopped : TelemetryInputState.Disabled;
    }

    public TelemetryInputState State
    {
      get
      {
        return this.m_state;
      }
      private set
      {
        if (value == this.m_state)
          return;
        // Every state change clears ErrorMessage and StatusMessage. StatusMessageChanged is then
        // raised again because the StatusMessage getter falls back to the state's label, which has
        // changed even when the stored text was already empty and its setter raised nothing.
        this.m_state = value;
        this.OnStateChanged();
        this.ErrorMessage = string.Empty;
        this.StatusMessage = string.Empty;
        this.OnStatusMessageChanged();
      }
    }

    public event EventHandler StateChanged;

    private void OnStateChanged()
    {
      Log.Add(Severity.Debug, this.m_source, string.Format("State changed to {0}", this.State));
      EventHandler stateChanged = this.StateChanged;
      if (stateChanged != null)
        stateChanged(this, EventArgs.Empty);
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, TelemetryInput.s_stateChanged);
    }

    public string ErrorMessage
    {
      get
      {
        return this.m_errorMessage;
      }
      protected set
      {
        if (!(value != this.m_errorMessage))
          return;
        this.m_errorMessage = value;
        this.OnErrorMessageChanged();
      }
    }

    public event EventHandler ErrorMessageChanged;

    private void OnErrorMessageChanged()
    {
      EventHandler errorMessageChanged = this.ErrorMessageChanged;
      if (errorMessageChanged != null)
        errorMessageChanged(this, EventArgs.Empty);
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, TelemetryInput.s_errorMessageChanged);
    }

    public string StatusMessage
    {
      get
      {
        // A null or empty stored message falls back to the label that EnumLabelConverter gives for
        // the current State.
        if (string.IsNullOrEmpty(this.m_statusMessage))
          return (string) TelemetryInput.s_enumLabelConverter.Convert(this.State, typeof (string), null, CultureInfo.CurrentCulture);
        return this.m_statusMessage;
      }
      protected set
      {
        if (!(value != this.m_statusMessage))
          return;
        this.m_statusMessage = value;
        this.OnStatusMessageChanged();
      }
    }

    public event EventHandler StatusMessageChanged;

    private void OnStatusMessageChanged()
    {
      EventHandler statusMessageChanged = this.StatusMessageChanged;
      if (statusMessageChanged != null)
        statusMessageChanged(this, EventArgs.Empty);
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, TelemetryInput.s_statusMessageChanged);
    }

    public DateTime? FirstUpdate
    {
      get
      {
        return this.m_firstUpdate;
      }
      private set
      {
        if (value == this.m_firstUpdate)
          return;
        this.m_firstUpdate = value;
        this.OnPropertyChanged(TelemetryInput.s_firstUpdateChanged);
      }
    }

    public DateTime? LastUpdate
    {
      get
      {
        return this.m_lastUpdate;
      }
      protected set
      {
        // The first assignment after FirstUpdate was cleared also records FirstUpdate. Start
        // clears it, so the first LastUpdate after each start becomes the new FirstUpdate.
        if (!this.FirstUpdate.HasValue)
          this.FirstUpdate = value;
        if (value == this.m_lastUpdate)
          return;
        this.m_lastUpdate = value;
        this.OnPropertyChanged(TelemetryInput.s_lastUpdateChanged);
      }
    }

    protected IEnumerable<ITelemetryOutput> Outputs
    {
      get
      {
        // The filter runs again on each enumeration, so it yields the outputs that are enabled at
        // that moment.
        return this.m_outputs.Where<ITelemetryOutput>(o => o.IsEnabled);
      }
    }

    protected Dictionary<string, string> NamedProperties
    {
      get
      {
        return this.m_namedProperties;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected abstract void OnWrite(BinaryWriter writer);

    public void Write(BinaryWriter writer)
    {
      Log.Add(Severity.Debug, this.m_source, "Saving settings...");
      // Layout is the version, then IsEnabled, then whatever OnWrite adds; Read consumes it in
      // that order.
      writer.Write(s_currentVersion);
      writer.Write(this.IsEnabled);
      this.OnWrite(writer);
      Log.Add(Severity.Debug, this.m_source, "Saved settings");
    }

    protected abstract void OnRead(BinaryReader reader);

    public void Read(BinaryReader reader)
    {
      Log.Add(Severity.Debug, this.m_source, "Loading settings...");
      if (reader.ReadUInt32() > s_currentVersion)
        throw new PersistenceVersionTooNewException();
      // Assigning through IsEnabled runs the full enable logic: reading false stops the input, and
      // a change sets the state to Stopped or Disabled.
      this.IsEnabled = reader.ReadBoolean();
      this.OnRead(reader);
      Log.Add(Severity.Debug, this.m_source, "Loaded settings");
    }

    public void AddOutput(ITelemetryOutput output)
    {
      Log.Add(Severity.Debug, this.m_source, "Adding output " + output.Name);
      this.m_outputs.Add(output);
    }

    public void RemoveOutput(ITelemetryOutput output)
    {
      Log.Add(Severity.Debug, this.m_source, "Removing output " + output.Name);
      this.m_outputs.Remove(output);
    }

    protected abstract bool OnStart();

    /// <summary>
    /// Returns whether the input is Running afterwards. A disabled input is not started, and any
    /// state other than Stopped, Error or Paused is only logged. Start does not start the outputs
    /// itself, whereas Stop stops them.
    /// </summary>
    public bool Start()
    {
      if (this.IsEnabled)
      {
        switch (this.State)
        {
          case TelemetryInputState.Stopped:
          case TelemetryInputState.Error:
            this.State = TelemetryInputState.Starting;
            // Clearing FirstUpdate lets the next LastUpdate assignment record the start of this
            // run.
            this.FirstUpdate = new DateTime?();
            // When OnStart returns false the state stays Starting unless the hook changed it, for
            // example through SetErrorState, and Start returns false.
            if (!this.OnStart())
              break;
            this.State = TelemetryInputState.Running;
            break;
          case TelemetryInputState.Paused:
            this.OnResume();
            this.State = TelemetryInputState.Running;
            break;
          default:
            Log.Add(Severity.Error, this.m_source, string.Format("Can't start from {0} state", this.State));
            break;
        }
      }
      else
        Log.Add(Severity.Debug, this.m_source, "Not starting as disabled");
      return this.State == TelemetryInputState.Running;
    }

    protected abstract void OnStop();

    public void Stop()
    {
      // Every state except Stopped goes through Stopping, OnStop and StopOutputs, including
      // Disabled and Error.
      if (this.State == TelemetryInputState.Stopped)
        return;
      this.State = TelemetryInputState.Stopping;
      this.OnStop();
      this.StopOutputs();
      this.State = TelemetryInputState.Stopped;
    }

    protected abstract void OnPause();

    protected abstract void OnResume();

    public void Pause()
    {
      // Pausing is allowed only from Running; any other state is just logged, and OnPause is not
      // called.
      if (this.State == TelemetryInputState.Running)
      {
        this.State = TelemetryInputState.Pausing;
        this.OnPause();
        this.State = TelemetryInputState.Paused;
      }
      else
        Log.Add(Severity.Error, this.m_source, string.Format("Can't pause from {0} state", this.State));
    }

    protected void StartOutputs()
    {
      Log.Add(Severity.Debug, this.m_source, "Starting outputs...");
      foreach (ITelemetryOutput output in this.Outputs)
        output.Start(this.IsLittleEndian);
      Log.Add(Severity.Debug, this.m_source, "Started outputs");
    }

    protected void StopOutputs()
    {
      Log.Add(Severity.Debug, this.m_source, "Stopping outputs...");
      foreach (ITelemetryOutput output in this.Outputs)
        output.Stop();
      Log.Add(Severity.Debug, this.m_source, "Stopped outputs");
    }

    /// <summary>
    /// Returns true and stores the value when the name is new or its value differs; an equal value
    /// is left alone and returns false.
    /// </summary>
    protected bool UpdateProperty(string propertyName, string propertyValue)
    {
      string storedValue;
      if (this.m_namedProperties.TryGetValue(propertyName, out storedValue) && !(propertyValue != storedValue))
        return false;
      Log.Add(Severity.Debug, this.m_source, propertyName + " changed to \"" + propertyValue + "\"");
      this.m_namedProperties[propertyName] = propertyValue;
      return true;
    }

    protected bool UpdateProperty(string propertyName, int propertyValue)
    {
      string storedValue;
      // Integers are stored as invariant-culture strings, so the comparison does not depend on the
      // current culture; storing 1500 and then passing 1500 again returns false.
      if (this.m_namedProperties.TryGetValue(propertyName, out storedValue) && !(propertyValue.ToString(CultureInfo.InvariantCulture) != storedValue))
        return false;
      Log.Add(Severity.Debug, this.m_source, string.Format("{0} changed to {1}", propertyName, propertyValue));
      this.m_namedProperties[propertyName] = propertyValue.ToString(CultureInfo.InvariantCulture);
      return true;
    }

    protected void SetErrorState(string message)
    {
      Log.Add(Severity.Error, this.m_source, message);
      // State is set before the message because the State setter clears ErrorMessage; reversed,
      // the message would be wiped. If the state is already Error, only the message is replaced.
      this.State = TelemetryInputState.Error;
      this.ErrorMessage = message;
    }

    protected void SetErrorState(string message, Exception ex)
    {
      Log.Add(Severity.Error, this.m_source, message);
      Log.Add(this.m_source, ex);
      this.State = TelemetryInputState.Error;
      // The exception text is appended in parentheses, for example "Connect failed (timeout)".
      this.ErrorMessage = message + " (" + ex.Message + ")";
    }

    protected void OnPropertyChanged(PropertyChangedEventArgs e)
    {
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, e);
    }

    /// <summary>
    /// These helpers log at a fixed severity, tagged with this input's source string.
    /// </summary>
    protected void AddDebugLogEntry(string message)
    {
      Log.Add(Severity.Debug, this.m_source, message);
    }

    protected void AddInfoLogEntry(string message)
    {
      Log.Add(Severity.Information, this.m_source, message);
    }

    protected void AddWarningLogEntry(string message)
    {
      Log.Add(Severity.Warning, this.m_source, message);
    }

    protected void AddErrorLogEntry(string message)
    {
      Log.Add(Severity.Error, this.m_source, message);
    }

    protected void AddCriticalLogEntry(string message)
    {
      Log.Add(Severity.Critical, this.m_source, message);
    }
  }
}
