namespace DordaVio.DataAccess
{
  /// <summary>
  /// Provides identification information about a telemetry connection.
  /// </summary>
  public sealed class TelemetryConnectionInformation
  {
    /// <summary>
    /// This is a plain holder and no setter validates its value. Names may be null, and identifiers
    /// are kept exactly as given.
    /// </summary>
    private int m_connectionId;
    /// <summary>
    /// Gets or sets the identifier of the telemetry connection.
    /// </summary>
    /// <value> The identifier of the telemetry connection.</value>
    public int ConnectionId
    {
      get { return m_connectionId; }
      set { m_connectionId = value; }
    }

    private string m_hostName;
    /// <summary>
    /// Gets or sets the name of the host.
    /// </summary>
    /// <value>The name of the host.</value>
    public string HostName
    {
      get { return m_hostName; }
      set { m_hostName = value; }
    }

    /// <summary>
    /// Unsigned, unlike ConnectionId, so a process identifier can never be negative here.
    /// </summary>
    private uint m_processId;
    /// <summary>
    /// Gets or sets the process identifier of the telemetry source.
    /// </summary>
    /// <value>The identifer of the telemetry source process.</value>
    public uint ProcessId
    {
      get { return m_processId; }
      set { m_processId = value; }
    }

    private string m_processName;
    /// <summary>
    /// Gets or sets the name of the process.
    /// </summary>
    /// <value>The name of the process.</value>
    public string ProcessName
    {
      get { return m_processName; }
      set { m_processName = value; }
    }

  }
}
