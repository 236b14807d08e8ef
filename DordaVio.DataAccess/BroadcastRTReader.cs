using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Permissions;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Represents the settings required to receive broadcast telemetry.
    /// </summary>
    public sealed class BroadcastRTReaderSettings : RTReaderSettings
    {
        #region [ Members ]

        // Fields        
        private IPEndPoint m_informationAddress;
        /// <summary>
        /// A TTL of 1 keeps multicast traffic on the local subnet unless the caller raises it.
        /// </summary>
        private ushort m_TTL = 1;
        /// <summary>
        /// Default of 5 MB sits inside the 1 to 100 MB range the setter enforces.
        /// </summary>
        private uint m_receiveBufferSizeMB = 5;

        /// <summary>
        /// Default constructor
        /// </summary> 
        public BroadcastRTReaderSettings() : base()
        {
            m_informationAddress = new IPEndPoint(IPAddress.Parse("239.1.1.1"), 4567);
        }
        #endregion

        #region [ Properties ]

        /// <summary>
        /// Gets or sets the multicast address and port on which subscription and telemetry information for the broadcast is received.
        /// </summary>
        public IPEndPoint InformationAddress
        {
            get
            {
                return m_informationAddress;
            }
            set
            {
                // Only IPv4 endpoints are accepted; a null value throws NullReferenceException
                // here rather than DataAccessException.
                if (value.AddressFamily != AddressFamily.InterNetwork)
                {
                    throw new DataAccessException("Only IPv4 addressing is supported.");
                }

                m_informationAddress = value;
            }
        }

        /// <summary>
        /// Gets or sets the Time-To-Live value used to propagate multi-cast data.
        /// </summary>        
        public ushort TTL
        {
            get
            {
                return m_TTL;
            }
            set
            {
                // No range check is applied, so zero and any ushort value are stored as given.
                m_TTL = value;
            }
        }

        /// <summary>
        /// Gets or sets the requested operating system receive buffer size used to hold incoming data.
        /// </summary>      
        public uint ReceiveBufferSizeMB
        {
            get
            {
                return m_receiveBufferSizeMB;
            }
            set
            {
                // Values outside 1 to 100 inclusive are rejected before assignment, so the stored
                // size always stays in range.
                if (value < 1)
                    throw new DataAccessException("Minimum receive buffer size is 1MB");

                if (value > 100)
                    throw new DataAccessException("Maximum receive buffer size is 100MB");

                m_receiveBufferSizeMB = value;
            }
        }

        /// <summary>
        /// Gets a default set of broadcast reader settings.
        /// </summary>
        public static BroadcastRTReaderSettings Default
        {
            get
            {
                // Returns a new instance each time, so changes made to one Default result do not
                // affect later ones.
                return new BroadcastRTReaderSettings();
            }
        }

        #endregion
    }

    /// <summary>
    /// Represents a <see cref="RTReader"/> implementation for broadcast telemetry.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    [SecurityPermission(SecurityAction.InheritanceDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public sealed partial class BroadcastRTReader : RTReader
    {
        #region [ Constructors ]

        /// <summary>
        /// The typed settings are kept alongside the base copy so broadcast-specific values stay
        /// reachable without casting.
        /// </summary>
        private BroadcastRTReader(BroadcastRTReaderSettings settings)
            : base(settings)
        {
            m_settings = settings;
        }

        #endregion
        #region [ Fields ]

        // Fields
        private BroadcastRTReaderSettings m_settings;
        #endregion

        #region [ Members ]
        /// <summary>
        /// Connects to one or more telemetry machines for live historian data.
        /// </summary>
        /// <param name="settings">Broadcast settings.</param>
        /// <param name="localInterface">Local interface that will receive incoming broadcast datagrams.</param> 
        /// <param name="watchMachine"> Machine name used as filter for sequence numbers and watchdogs. Empty string will match any machine.</param>
        /// <param name="telemetryMachines">Collection of telemetry machines to add.</param>     
        public static RTReader Connect(BroadcastRTReaderSettings settings, IPAddress localInterface, string watchMachine, IList<string> telemetryMachines)
        {
            BroadcastRTReader reader = new BroadcastRTReader(settings);

            reader.Connect(
                    localInterface,
                    watchMachine,
                    telemetryMachines);

            return reader;
        }

        /// <summary>
        /// Connects to one or more telemetry machines for live historian data.
        /// </summary>
        /// <param name="settings">Broadcast settings.</param>
        /// <param name="localInterface">Local interface that will receive incoming broadcast datagrams.</param>
        /// <param name="telemetryMachines">Collection of telemetry machines to add.</param>     
        public static RTReader Connect(BroadcastRTReaderSettings settings, IPAddress localInterface, IList<string> telemetryMachines)
        {
            // A null watch machine is passed here, which differs from the documented empty string
            // that matches any machine.
            return Connect(settings, localInterface, null, telemetryMachines);
        }

        /// <summary>
        /// Connects to one or more telemetry machines for live historian data.
        /// </summary>
        /// <param name="settings">Broadcast settings.</param>
        /// <param name="localInterface">Local interface that will receive incoming broadcast datagrams.</param>
        /// <param name="watchMachine"> Machine name used as filter for sequence numbers and watchdogs. Empty string will match any machine.</param>    
        public static RTReader Connect(BroadcastRTReaderSettings settings, IPAddress localInterface, string watchMachine)
        {
            // Connects with no telemetry machines added; a null list is handed on to the instance
            // Connect.
            return Connect(settings, localInterface, watchMachine, null);
        }

        #endregion
    }
}
