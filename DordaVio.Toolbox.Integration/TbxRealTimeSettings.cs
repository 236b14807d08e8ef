using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;
using System.Runtime.CompilerServices;

namespace DordaVio.Toolbox.Integration
{
	/// <summary>
	/// Provides a <see cref="DordaVio.DataAnalysis.RealTimeSettings"/> based
	/// interface to a Toolbox <see cref="ITbxRealTimeSettings"/> interface.
	/// </summary>
	internal sealed class TbxRealTimeSettings : RealTimeSettings
	{
		#region Data
		/// <summary>
		/// The later interface versions are optional. Each is null when the native object lacks it,
		/// and the members that need it then return their defaults and ignore writes.
		/// </summary>
		ITbxRealTimeSettings m_nativeRTS;
		ITbxRealTimeSettings2 m_nativeRTS2;
		ITbxRealTimeSettings3 m_nativeRTS3;
		ITbxRealTimeSettings4 m_nativeRTS4;
		#endregion
		#region Constructor/Destructor
		/// <summary>
		/// Creates a <see cref="TbxRealTimeSettings"/>.
		/// </summary>
		/// <param name="rts">Real-time settings to wrap.</param>
		internal TbxRealTimeSettings(ITbxRealTimeSettings rts)
		{
			m_nativeRTS = rts;
			if (m_nativeRTS != null)
			{
				using (PreventReentrancy pr = new PreventReentrancy())
				{
					// Each cast queries the native object for a newer interface. The results share
					// the runtime wrapper held in m_nativeRTS.
					m_nativeRTS2 = m_nativeRTS as ITbxRealTimeSettings2;
					m_nativeRTS3 = m_nativeRTS as ITbxRealTimeSettings3;
					m_nativeRTS4 = m_nativeRTS as ITbxRealTimeSettings4;
				}
			}
		}
		/// <summary>
		/// Destroys the <see cref="TbxRealTimeSettings"/>.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// This runs for both explicit disposal and finalization.
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						if (Marshal.IsComObject(m_nativeRTS))
						    Marshal.ReleaseComObject(m_nativeRTS);
					}
					// From here on, members that use the base interface return 0, false or null
					// and ignore writes.
					m_nativeRTS = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Destroys the <see cref="TbxRealTimeSettings"/>.
		/// </summary>
		~TbxRealTimeSettings()
		{
			Dispose(false);
		}
		#endregion
		#region Operations
		/// <summary>
		/// Update rate for events.
		/// </summary>
		public override long UpdateRate
		{
			get
			{
				long retval = 0;
				// Returns 0 when constructed with null or after disposal.
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.get_UpdateRate(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.put_UpdateRate(value);
					}
				}
			}
		}

		/// <summary>
		/// Stream Timeout in milliseconds.
		/// </summary>
		public override long StreamTimeout
		{
			get
			{
				long retval = 0;
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.get_StreamTimeout(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.put_StreamTimeout(value);
					}
				}
			}
		}

		/// <summary>
		/// Packet time to live in milliseconds.
		/// </summary>
		public override long TimeToLive
		{
			get
			{
				long retval = 0;
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.get_TimeToLive(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.put_TimeToLive(value);
					}
				}
			}
		}

		/// <summary>
		/// Receive buffer size in megabytes.
		/// </summary>
		public override long ReceiveBufferSizeMB
		{
			get
			{
				long retval = 0;
				// Needs version 3 of the interface; returns 0 when it is missing.
				if (m_nativeRTS3 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS3.get_ReceiveBufferSize(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS3 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS3.put_ReceiveBufferSize(value);
					}
				}
			}
		}

		/// <summary>
		/// IP address of information stream.
		/// </summary>
		public override string InformationAddress
		{
			get
			{
				// Returns null when constructed with null or after disposal; the same holds for
				// the other string settings.
				string retval = null ;
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.get_InformationAddress(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.put_InformationAddress(value);
					}
				}
			}
		}

		/// <summary>
		/// IP port of information stream.
		/// </summary>
		public override long InformationPort
		{
			get
			{
				long retval = 0 ;
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.get_InformationPort(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.put_InformationPort(value);
					}
				}
			}
		}

		/// <summary>
		/// IP address of interface that's receiving events.
		/// </summary>
		public override string InterfaceAddress
		{
			get
			{
				string retval = null;
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.get_InterfaceAddress(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.put_InterfaceAddress(value);
					}
				}
			}
		}

		/// <summary>
		/// Path where the data is stored.
		/// </summary>
		public override string DataPath
		{
			get
			{
				string retval = null;
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.get_DataPath(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS.put_DataPath(value);
					}
				}
			}
		}
		/// <summary>
		/// Gets/sets a value indicating whether or not to use cache size limit
		/// </summary>
		public override  bool DataCacheLimit
		{
			get
			{
				bool retval = false;
				// Needs version 2 of the interface; returns false when it is missing.
				if (m_nativeRTS2 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS2.get_DataCacheLimit(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS2 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS2.put_DataCacheLimit(value);
					}
				}
			}
		}
		/// <summary>
		/// Gets/sets a value indicating allowed size limit of trial data cache
		/// </summary>
		public override long DataCacheSize
		{
			get
			{
				// 50 is returned when version 2 is missing, whereas the other numeric settings
				// default to 0.
				long retval = 50;
				if (m_nativeRTS2 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS2.get_DataCacheSize(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS2 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS2.put_DataCacheSize(value);
					}
				}
			}
		}

		/// <summary>
		/// Gets/sets a value indicating allowed lifetime hours of a trial data cache
		/// </summary>
		public override long DataCacheLifetimeHours
		{
			get
			{
				long retval = 0;
				// Needs version 4 of the interface, as AllowResuming does; returns 0 when it is
				// missing.
				if (m_nativeRTS4 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS4.get_DataCacheLifetime(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS4 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS4.put_DataCacheLifetime(value);
					}
				}
			}
		}
		/// <summary>
		/// Gets/sets a value indicating whether or not to resume a saved trial
		/// (with data caching ON)
		/// </summary>
		public override bool  AllowResuming
		{
			get
			{
				bool retval = false;
				if (m_nativeRTS4 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS4.get_AllowResuming(out retval);
					}
				}
				return retval;
			}
			set
			{
				if (m_nativeRTS4 != null)
				{
					using (PreventReentrancy pr = new PreventReentrancy())
					{
						m_nativeRTS4.put_AllowResuming(value);
					}
				}
			}
		}
		#endregion
		#region Properties
		/// <summary>
		/// Gets the native Toolbox 'RealTimeSettings' object.
		/// </summary>
		internal ITbxRealTimeSettings NativeRTS
		{
			// Null when constructed with null and once disposed.
			get { return m_nativeRTS; }
		}
		#endregion
	}
}
