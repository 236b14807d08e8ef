using System;
using System.Security.Permissions;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Represents a <see cref="RTReader"/> implementation for a direct connection to a server.
    /// </summary>
    [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    [SecurityPermission(SecurityAction.InheritanceDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
    public sealed partial class DirectConnectionRTReader : RTReader
    {
        #region [ Constructors ]

        private DirectConnectionRTReader(DirectConnectionRTReaderSettings settings)
            : base(settings)
        {
            m_settings = settings;
        }

        #endregion
        #region [ Fields ]

        // Fields
        private DirectConnectionRTReaderSettings m_settings;

        #endregion

        #region [ Members ]

        /// <summary>
        /// Internal overload that also hands a forwarder to the constructor; the shown private
        /// constructor takes only settings, so this relies on a second constructor defined in
        /// another part of the partial class.
        /// </summary>
        internal static RTReader Connect(DirectConnectionRTReaderSettings settings, string server, ushort port, string source, TelemetryForwarder forwarder)
        {
            DirectConnectionRTReader reader = new DirectConnectionRTReader(settings, forwarder);

            // The reader is created before connecting, so a failure inside Connect propagates to
            // the caller and no reader is returned.
            reader.Connect(
                server,
                port,
                source);

            return reader;
        }

        /// <summary>
        /// Connects to the server on which the reader resides.
        /// </summary>
        /// <param name="settings">Direct connection settings.</param>
        /// <param name="server">Server name or IP address.</param>
        /// <param name="port">TCP port.</param>
        /// <param name="source">Name for this reader's client connection.</param>
        public static RTReader Connect(DirectConnectionRTReaderSettings settings, string server, ushort port, string source)
        {
            // Construction is kept private so every reader is obtained through a static Connect
            // that has already attempted the connection.
            DirectConnectionRTReader reader = new DirectConnectionRTReader(settings);

            reader.Connect(
                server,
                port,
                source);

            return reader;
        }

        /// <summary>
        /// Connects to the server on which the reader resides.
        /// </summary>
        /// <param name="settings">Direct connection settings.</param>
        /// <param name="server">Server name or IP address.</param>
        /// <param name="port">TCP port.</param>
        public static RTReader Connect(DirectConnectionRTReaderSettings settings, string server, ushort port)
        {
            // Passes a null source, leaving the client connection name to whatever Connect does
            // with null.
            return Connect(settings, server, port, null);
        }        
        #endregion
    }
}
