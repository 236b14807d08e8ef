namespace DordaVio.DataAccess
{
	using System;

  /// <summary>
  /// Provides data for events dealing with telemetry connections.
  /// </summary>
	public sealed class TelemetryConnectionEventArgs : EventArgs
	{
    private TelemetryConnectionInformation m_connection;
    /// <summary>
    /// Initializes a new instance of the <see cref="TelemetryConnectionEventArgs" /> class.
    /// </summary>
    /// <param name="connection">The object representing the connection that raised the event.</param>
    public TelemetryConnectionEventArgs( TelemetryConnectionInformation connection )
    {
      // The reference is stored without a null check or a copy. Connection may therefore be null,
      // and it shows any later changes made to that same object.
      m_connection = connection;
    }

    /// <summary>
    /// Gets the telemetry connection object.
    /// </summary>
    /// <value>Provides the definition of the connection that raised the event.</value>
    public TelemetryConnectionInformation Connection { get { return m_connection; } }
  }
}
