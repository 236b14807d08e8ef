namespace DordaVio.DataAccess
{
	using System;
	using System.Linq;

  /// <summary>
  /// Provides means to configure data access settings for real-time readers
  /// </summary>
	public abstract class RTReaderSettings
	{
    /// <summary>
    /// Initializes a new instance of the <see cref="RTReaderSettings"/> class.
    /// </summary>
    protected RTReaderSettings()
    {
      // Set default properties
      m_dataCachePath = @"C:\Example Telemetry\Data Access";
      // Defaults are written straight into the fields and skip the setter checks. Each one already
      // meets them: 50 is at least 2, both periods are nonzero, and a zero lifetime is not
      // negative.
      m_dataCacheSizeMB = 50;
      m_updatePeriod = TimeSpan.FromMilliseconds( 200 );
      m_streamTimeout = TimeSpan.FromSeconds( 5 );
      m_dataCacheLifetime = TimeSpan.Zero;
    }

    private string m_dataCachePath;
    /// <summary>
    /// Gets or sets the directory in which data read from the remote service should be stored.
    /// </summary>
    /// <value><b>DataCachePath</b> is the directory in which data read from the remote service should be stored.
    /// The default value is C:/Example Telemetry/Data Access/ .</value>
    public string DataCachePath
    {
      get { return m_dataCachePath; }
      set
      {
        // A null path and an empty path both fail with DataAccessException, not with an argument
        // exception.
        if( string.IsNullOrEmpty( value ) )
        {
          throw new DataAccessException( "The data cache path cannot be empty" );
        }
        m_dataCachePath = value;
      }
    }

    private uint m_dataCacheSizeMB;
    /// <summary>
    /// Gets or sets the maximum size of the data cache in megabytes.
    /// </summary>
    /// <value><b>DataCacheSize</b> is maximum size of the data cache. The value cannot be less than 2.
    /// The default value is 50.</value>
    public uint DataCacheSizeMB
    {
      get { return m_dataCacheSizeMB; }
      set
      {
        // The type is unsigned, so only 0 and 1 can fail this check; the smallest accepted size is
        // 2.
        if( value < 2 )
        {
          throw new DataAccessException( "Minimum cache size is 2MB" );
        }
        m_dataCacheSizeMB = value;
      }
    }

    private TimeSpan m_updatePeriod;
    /// <summary>
    /// Gets or sets the period at which the local cache will be updated from the server. A periodic
    /// requests is issued to the server only if the buffering type is set to TimeStream.
    /// </summary>
    /// <value><b>UpdatePeriod</b> is the requested period at which the local cache will be updated from the server.
    /// The actual period of updates may not be exactly the same. The value cannot be zero. The default value is 200 milliseconds.</value>
    public TimeSpan UpdatePeriod
    {
      get { return m_updatePeriod; }
      set
      {
        // Only an exact zero is rejected. TotalMilliseconds is a double, so even a one-tick span
        // passes.
        if( value.TotalMilliseconds == 0 )
        {
          throw new DataAccessException( "The update period cannot be zero" );
        }
        m_updatePeriod = value;
      }
    }

    private TimeSpan m_streamTimeout;
    /// <summary>
    /// Gets or sets the timeout period for the stream readers.
    /// </summary>
    /// <value><b>StreamTimeout</b> is the timeout period used throughout the connection to a server. Default value is 5 seconds.</value>
    public TimeSpan StreamTimeout
    {
      get { return m_streamTimeout; }
      set
      {
        // The same rule as UpdatePeriod applies: only a span of exactly zero fails.
        if( value.TotalMilliseconds == 0 )
        {
          throw new DataAccessException( "The stream timeout cannot be zero" );
        }
        m_streamTimeout = value;
      }
    }

    private TimeSpan m_dataCacheLifetime;
    /// <summary>
    /// Gets or sets the lifetime of the data cache.
    /// </summary>
    /// <value><b>DataCacheLifetime</b> is the lifetime of the data cache. If the data cache is older than this value, and bad data cache detection is enabled, then it is discarded. The default value is 0.</value>
    public TimeSpan DataCacheLifetime
    {
      get { return m_dataCacheLifetime; }
      set
      {
        // Zero is allowed and is the default; only a negative span throws.
        if( value < TimeSpan.Zero )
        {
          throw new DataAccessException( "The data cache lifetime cannot be negative" );
        }
        m_dataCacheLifetime = value;
      }
    }

    /// <summary>
    /// Volatile, so a value set on one thread is read on another without locking. MarshalAs U1
    /// passes the bool to native code as a single byte.
    /// </summary>
    private volatile bool m_allowResuming;
    /// <summary>
    /// Gets or sets a value indicating whether these settings should allow resuming offline.
    /// </summary>
    /// <value><c>true</c> if resuming is allowed (value is <strong>true</strong>); otherwise, <c>false</c> (value is <strong>false</strong>).</value>
    public bool AllowResuming
    {
      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      get { return m_allowResuming; }
      [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
      set { m_allowResuming = value; }
    }

	}
}
