namespace DordaVio.DataAccess
{
  /// <summary>
  /// Provides means to configure data access settings for a direct real-time connection.
  /// </summary>
	public sealed class DirectConnectionRTReaderSettings : RTReaderSettings
	{
    /// <summary>
    /// Volatile, so reads and writes from other threads need no lock. The U1 attributes marshal the
    /// bool as one byte instead of the four-byte Win32 BOOL.
    /// </summary>
    private volatile bool m_requestWatchData;
    /// <summary>
    /// Gets or sets a value indicating whether the watch data should be requested to the remote reader.
    /// </summary>
    /// <value><c>true</c> if watch should be requested (value is <strong>true</strong>); otherwise, <c>false</c> (value is <strong>false</strong>).</value>
    public bool RequestWatchData
    {
      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      get { return m_requestWatchData; }
      [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      set { m_requestWatchData = value; }
    }
	}
}
