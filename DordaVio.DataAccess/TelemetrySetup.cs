namespace DordaVio.DataAccess
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using DordaVio.Calibration;


	/// <summary>
	/// Provides the ability to specify the telemetry that shall be collected from a system.
	/// </summary>
	/// <remarks>
	/// In order to stream telemetry data from a device, client must know the telemetry
	/// specification of the device. This class creates and stores the necessary data
	/// for a telemetry stream.<br />
	/// The following example streams telemetry using TCP/IP
	/// <code lang="C#">
	/// // Populate telemetry from device definition
	/// // using raw telemetry
	/// TelemetrySetup telemSetup = new TelemetrySetup(...);
	/// telemSetup.AddNormalizedChannel("OMEGA_1", DataType.Float, DataType.Float,
	///                                 Quantity.Speed, 1.5, -3.20, properties, false);
	/// // Using watch telemetry
	/// telemSetup.AddBasicChannel("Q_1_MINUS_Q_2_ERROR", DataType.Float,
	///                            "DEGREE", properties, true);
	/// // Mathematical telemetry
	/// PcodeRecord pcode = PcodeRecord.Compile("require PiCommon; OMEGA_AVG = (OMEGA_1 + OMEGA_2 + OMEGA_3 + OMEGA_4)/4;", "OMEGA_AVG");
	/// telemSetup.AddMathChannel("OMEGA_AVG", DataType.Float,
	///                           "DEGREE_PER_SECOND", pcode, properties, false);
	/// // Setup the stream
	/// TCPTelemetryStream steam = new TCPTelemetryStream(new TCPIPConnection("203.0.113.1", 3032), telemSetup, true);
	/// </code>
	/// </remarks>
	/// <seealso cref="DordaVio.DataAccess" />
	public sealed partial class TelemetrySetup : DAECreator
	{
    /// <summary>
    /// Stored as given; the constructor does not check it for null.
    /// </summary>
    private PdsOutingInformation m_outingInformation;

    /// <summary>
    /// GetSetup hands out this same pointer, not a copy of what it points to.
    /// </summary>
    private unsafe CRTTelemetrySetup* m_pInternalCreator;

		/// <summary>
		/// Set once in the constructor. IsLittleEndian only reads it, so the byte order cannot
		/// change after construction.
		/// </summary>
		private bool m_bIsLittleEndian;

    /// <summary>
    /// Initializes a new instance of the <see cref="TelemetrySetup" /> class.
    /// </summary>
    /// <param name="outingInformation">The outing information.</param>
    /// <param name="isLittleEndian">if set to <c>true</c>, this telemetry setup shall use little endian ordering.</param>
    public TelemetrySetup( PdsOutingInformation outingInformation, bool isLittleEndian )
    {
      m_outingInformation = outingInformation;
			m_bIsLittleEndian = isLittleEndian;

      // initialized becomes true only after Initialize returns. If Initialize throws, the finally
      // block releases the base resources before the exception leaves the constructor, because the
      // caller never receives an object it could dispose.
      bool initialized = false;
      try
      {
        Initialize();
        initialized = true;
      }
      finally
      {
        if( !initialized )
        {
          base.Dispose( true );
        }
      }
    }

    /// <summary>
    /// The managed path releases the same native state as the finalizer path. Only the flag passed
    /// to the base class differs.
    /// </summary>
    private void DisposeManaged()
    {
      DisposeUnmanaged();
    }

    /// <summary>
    /// Adds a basic channel to the telemetry setup. Basic channels have no processing applied to them,
    /// other than the endianness correction.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="dataType">The data type of the channel.</param>
    /// <param name="quantity">Specifies the quantity type.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
    /// <param name="groups">The display group membership.</param>
    /// <exception cref="System.ArgumentException">Thrown if <paramref name="properties"/> is <c>null</c>.</exception>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    public void AddBasicChannel( string name, DataType dataType, Quantity quantity, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups )
    {
      // This check runs before anything is forwarded. A null is reported as ArgumentException
      // naming "properties", not as ArgumentNullException.
      if( properties == null )
      {
        throw new ArgumentException( "Invalid properties", "properties" );
      }

      AddBasicChannelCore( name, dataType, quantity, properties, isWatch, groups );
    }

    /// <summary>
    /// Adds a basic channel to the telemetry setup. Basic channels have no processing applied to them,
    /// other than the endianness correction.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="dataType">The data type of the channel.</param>
    /// <param name="quantity">Specifies the quantity type.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
		public void AddBasicChannel( string name, DataType dataType, Quantity quantity, ChannelDisplayProperties properties, bool isWatch )
    {
			// The properties check happens in the overload this forwards to, which also receives
			// null for groups.
			AddBasicChannel( name, dataType, quantity, properties, isWatch, null );
    }

    /// <summary>
    /// Adds a basic channel to the telemetry setup. Basic channels have no processing applied to them,
    /// other than the endianness correction.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="dataType">The data type of the channel.</param>
    /// <param name="unit">Specifies the unit (DisplayUnit will be set to Unit.SI).</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
    /// <param name="groups">The display group membership.</param>
    /// <exception cref="System.ArgumentException">Thrown if <paramref name="properties"/> is <c>null</c>.</exception>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    public void AddBasicChannel( string name, DataType dataType, string unit, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups )
    {
      // This check must come before the unit writes below, which would otherwise dereference null.
      if( properties == null )
      {
        throw new ArgumentException( "Invalid properties", "properties" );
      }

      // These writes change the caller's properties object and remain after the call returns.
      // Reusing one instance for several channels leaves it holding the unit of the last call.
      properties.UserUnit = unit;
      properties.DisplayUnit = Unit.SI;

      // Quantity.None is passed because the unit is carried in properties.UserUnit instead.
      AddBasicChannelCore( name, dataType, Quantity.None, properties, isWatch, groups );
    }

    /// <summary>
    /// Adds a basic channel to the telemetry setup. Basic channels have no processing applied to them,
    /// other than the endianness correction.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="dataType">The data type of the channel.</param>
    /// <param name="unit">Specifies the unit (DisplayUnit will be set to Unit.SI).</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
		public void AddBasicChannel( string name, DataType dataType, string unit, ChannelDisplayProperties properties, bool isWatch )
    {
			// Forwards null for groups; the overload it calls performs the properties check.
			AddBasicChannel( name, dataType, unit, properties, isWatch, null );
    }

    /// <summary>
    /// Adds a normalized channel to the telemetry setup. Normalized channels are corrected for endianness and then normalized
    /// using the gain and offset stored for the channel.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="rawDataType">Specifies the raw channel data type.</param>
    /// <param name="returnedDataType">The data type of the returned (normalized) data.</param>
    /// <param name="quantity">Specifies the quantity type.</param>
    /// <param name="gain">The gain for normalizing the channel.</param>
    /// <param name="offset">The offset for normalizing the channel.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
    /// <param name="groups">The display group membership.</param>
    /// <exception cref="System.ArgumentException">Thrown if <paramref name="properties"/> is <c>null</c>.</exception>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    public void AddNormalizedChannel( string name, DataType rawDataType, DataType returnedDataType, Quantity quantity, double gain, double offset, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups )
    {
      // Null properties are rejected before any channel data is forwarded.
      if( properties == null )
      {
        throw new ArgumentException( "Invalid properties", "properties" );
      }

      // Gain and offset are passed on as given; this method checks neither of them.
      AddNormalizedChannelCore( name, rawDataType, returnedDataType, quantity, gain, offset, properties, isWatch, groups );
    }

    /// <summary>
    /// Adds a normalized channel to the telemetry setup. Normalized channels are corrected for endianness and then normalized
    /// using the gain and offset stored for the channel.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="rawDataType">Specifies the raw channel data type.</param>
    /// <param name="returnedDataType">The data type of the returned (normalized) data.</param>
    /// <param name="quantity">Specifies the quantity type.</param>
    /// <param name="gain">The gain for normalizing the channel.</param>
    /// <param name="offset">The offset for normalizing the channel.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
		public void AddNormalizedChannel( string name, DataType rawDataType, DataType returnedDataType, Quantity quantity, double gain, double offset, ChannelDisplayProperties properties, bool isWatch )
    {
			// Forwards null for groups; the overload it calls performs the properties check.
			AddNormalizedChannel( name, rawDataType, returnedDataType, quantity, gain, offset, properties, isWatch, null );
    }

    /// <summary>
    /// Adds a normalized channel to the telemetry setup. Normalized channels are corrected for endianness and then normalized
    /// using the gain and offset stored for the channel.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="rawDataType">Specifies the raw channel data type.</param>
    /// <param name="returnedDataType">The data type of the returned (normalized) data.</param>
    /// <param name="unit">Specifies the unit (DisplayUnit will be set to Unit.SI).</param>
    /// <param name="gain">The gain for normalizing the channel.</param>
    /// <param name="offset">The offset for normalizing the channel.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
    /// <param name="groups">The display group membership.</param>
    /// <exception cref="System.ArgumentException">Thrown if <paramref name="properties"/> is <c>null</c>.</exception>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    public void AddNormalizedChannel( string name, DataType rawDataType, DataType returnedDataType, string unit, double gain, double offset, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups )
    {
      if( properties == null )
      {
        throw new ArgumentException( "Invalid properties", "properties" );
      }

      // As with the basic channel, the caller's properties object is changed and keeps these units
      // afterwards.
      properties.UserUnit = unit;
      properties.DisplayUnit = Unit.SI;

			// Quantity.None is passed because the unit travels in properties.UserUnit.
			AddNormalizedChannelCore( name, rawDataType, returnedDataType, Quantity.None, gain, offset, properties, isWatch, groups );
    }

    /// <summary>
    /// Adds a normalized channel to the telemetry setup. Normalized channels are corrected for endianness and then normalized
    /// using the gain and offset stored for the channel.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="rawDataType">Specifies the raw channel data type.</param>
    /// <param name="returnedDataType">The data type of the returned (normalized) data.</param>
    /// <param name="unit">Specifies the unit (DisplayUnit will be set to Unit.SI).</param>
    /// <param name="gain">The gain for normalizing the channel.</param>
    /// <param name="offset">The offset for normalizing the channel.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
		public void AddNormalizedChannel( string name, DataType rawDataType, DataType returnedDataType, string unit, double gain, double offset, ChannelDisplayProperties properties, bool isWatch )
    {
			// Forwards null for groups; the overload it calls performs the properties check.
			AddNormalizedChannel( name, rawDataType, returnedDataType, unit, gain, offset, properties, isWatch, null );
    }

    /// <summary>
    /// Adds a calculated channel to the telemetry setup. Calculated channels are calculated from math expressions
    /// defined in Pcode.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="dataType">Specifies the computed data type.</param>
    /// <param name="quantity">Specifies the quantity type.</param>
    /// <param name="pcode">The Pcode for the computed channel.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
    /// <param name="groups">The display group membership.</param>
    /// <exception cref="System.ArgumentException">Thrown if <paramref name="properties"/> is <c>null</c>.</exception>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    public void AddMathChannel( string name, DataType dataType, Quantity quantity, Calibration.PcodeRecord pcode, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups )
    {
      // Null properties are rejected before the Pcode or any other argument is forwarded.
      if( properties == null )
      {
        throw new ArgumentException( "Invalid properties", "properties" );
      }

      AddMathChannelCore( name, dataType, quantity, pcode, properties, isWatch, groups );
    }

    /// <summary>
    /// Adds a calculated channel to the telemetry setup. Calculated channels are calculated from math expressions
    /// defined in Pcode.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="dataType">Specifies the computed data type.</param>
    /// <param name="quantity">Specifies the quantity type.</param>
    /// <param name="pcode">The Pcode for the computed channel.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
		public void AddMathChannel( string name, DataType dataType, Quantity quantity, Calibration.PcodeRecord pcode, ChannelDisplayProperties properties, bool isWatch )
    {
			// Forwards null for groups; the overload it calls performs the properties check.
			AddMathChannel( name, dataType, quantity, pcode, properties, isWatch, null );
    }

    /// <summary>
    /// Adds a calculated channel to the telemetry setup. Calculated channels are calculated from math expressions
    /// defined in Pcode.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="dataType">Specifies the computed data type.</param>
    /// <param name="unit">Specifies the unit (DisplayUnit will be set to Unit.SI).</param>
    /// <param name="pcode">The Pcode for the computed channel.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
    /// <param name="groups">The display group membership.</param>
    /// <exception cref="System.ArgumentException">Thrown if <paramref name="properties"/> is <c>null</c>.</exception>
    [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
    public void AddMathChannel( string name, DataType dataType, string unit, Calibration.PcodeRecord pcode, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups )
    {
      // This check must come before the unit writes below, which would otherwise dereference null.
      if( properties == null )
      {
        throw new ArgumentException( "Invalid properties", "properties" );
      }

      properties.UserUnit = unit;
      properties.DisplayUnit = Unit.SI;

      // This calls the public Quantity overload rather than AddMathChannelCore, so properties is
      // checked a second time. The unit fields set above are kept, because that overload does not
      // touch them.
      AddMathChannel( name, dataType, Quantity.None, pcode, properties, isWatch, groups );
    }

    /// <summary>
    /// Adds a calculated channel to the telemetry setup. Calculated channels are calculated from math expressions
    /// defined in Pcode.
    /// </summary>
    /// <param name="name">The channel name.</param>
    /// <param name="dataType">Specifies the computed data type.</param>
    /// <param name="unit">Specifies the unit (DisplayUnit will be set to Unit.SI).</param>
    /// <param name="pcode">The Pcode for the computed channel.</param>
    /// <param name="properties">The user-defined channel description record.</param>
    /// <param name="isWatch"><c>true</c> if the channel is a watch channel, <c>false</c> if the channel is a
    /// normal telemetry channel.</param>
		public void AddMathChannel( string name, DataType dataType, string unit, Calibration.PcodeRecord pcode, ChannelDisplayProperties properties, bool isWatch )
    {
			// Forwards null for groups; the overload it calls performs the properties check and
			// sets the units.
			AddMathChannel( name, dataType, unit, pcode, properties, isWatch, null );
    }

    /// <summary>
    /// Gets the setup that can be passed to streams to setup channels.
    /// </summary>
	  public unsafe CRTTelemetrySetup* GetSetup()
    {
      // The caller and this object share the pointer; nothing here copies it or transfers
      // ownership.
      return m_pInternalCreator;
    }

		/// <summary>
		/// Gets a value indicating whether the telemetry data is returned in little-endian order.
		/// </summary>
		/// <value><c>true</c> if this <see cref="TelemetrySetup" /> is little-endian; otherwise, <c>false</c>.</value>
		public bool IsLittleEndian
		{
			// The bool is marshalled as a single byte when this getter is called from native code.
			[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
			get { return m_bIsLittleEndian; }
		}

    /// <summary>
    /// Releases all resources used by this object.
    /// </summary>
    /// <param name="managed"><c>true</c> if called from the <see cref="IDisposable.Dispose"/> interface, <c>false</c> if called from the finalizer.</param>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
    protected sealed override void Dispose( bool managed )
    {
      // Each finally block runs base.Dispose with the matching flag even if releasing native state
      // throws. HandleProcessCorruptedStateExceptions lets corrupted-state exceptions raised in
      // native code reach this method's handlers.
      if( managed )
      {
        try
        {
          DisposeManaged();
        }
        finally
        {
          base.Dispose( true );
        }
      }
      else
      {
        try
        {
          DisposeUnmanaged();
        }
        finally
        {
          base.Dispose( false );
        }
      }
    }
  }
}
