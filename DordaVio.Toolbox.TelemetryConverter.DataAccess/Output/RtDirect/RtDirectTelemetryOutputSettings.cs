/*
 * Holds the RT-Direct provider and multicast settings with their defaults, and stores them in a
 * versioned binary layout. Version 1 held the name, port and reset flag; version 2 appends the
 * multicast fields. Loading version 1 data leaves the multicast properties at their current
 * values.
 */
using System;
using System.IO;
using System.Net;
using DordaVio.DataAccess;
using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Output.RtDirect {
    /// <summary>
    /// Represents configuration settings for the RT-Direct telemetry
    /// converter output.
    /// </summary>
    public sealed class RtDirectTelemetryOutputSettings {

        #region Fields...

        /// <summary>
        /// Provider server port used until settings are loaded or changed.
        /// </summary>
        internal const int DefaultProviderPort = 51415;

        /// <summary>
        /// Raised when fields are appended; Read uses the stored version to decide which trailing
        /// fields exist.
        /// </summary>
        private const uint s_currentVersion = 2;

        #endregion

        #region Properties...

        /// <summary>
        /// May contain $car$ and $driver$, which StartSending replaces with the outing Name and ID.
        /// </summary>
        public string ProviderName { get; set; } = "Telemetry Converter";

        public int ProviderPort { get; set; } = DefaultProviderPort;

        /// <summary>
        /// When true, an outing-number change restarts the server and provider.
        /// </summary>
        public bool ResetOnOutingNumberChange { get; set; } = true;

        public bool UseMulticast { get; set; } = false;

        public string MulticastAddress { get; set; } = "239.1.1.4";

        public int MulticastPort { get; set; } = 4567;

        /// <summary>
        /// Passed to AddMulticastProvider as the local network address when UseMulticast is true.
        /// </summary>
        public string LocalNetworkAddress { get; set; } = IPAddress.Loopback.ToString();

        public int TTL { get; set; } = 2;

        #endregion

        #region Persistence...

        /// <summary>
        /// The field order must match Read exactly; a null ProviderName is written as an empty
        /// string.
        /// </summary>
        internal void Write(BinaryWriter writer) {
            writer.Write(s_currentVersion);
            writer.Write(ProviderName ?? string.Empty);
            writer.Write(ProviderPort);
            writer.Write(ResetOnOutingNumberChange);
            writer.Write(UseMulticast);
            writer.Write(MulticastAddress);
            writer.Write(MulticastPort);
            writer.Write(LocalNetworkAddress);
            writer.Write(TTL);
        }

        internal void Read(BinaryReader reader) {

            uint version = reader.ReadUInt32();

            if(version > s_currentVersion)
                throw new PersistenceVersionTooNewException();

            ProviderName = reader.ReadString();
            ProviderPort = reader.ReadInt32();
            ResetOnOutingNumberChange = reader.ReadBoolean();

            // Version 1 streams end after the reset flag, so the multicast fields are read only
            // from version 2 onward.
            if(version > 1) {
                UseMulticast = reader.ReadBoolean();
                MulticastAddress = reader.ReadString();
                MulticastPort = reader.ReadInt32();
                LocalNetworkAddress = reader.ReadString();
                TTL = reader.ReadInt32();
            }
        }

        #endregion

    }

}
