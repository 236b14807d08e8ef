using System.IO;
using System.Net;
using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.RtDirect
{
    /// <summary>
    /// Represents settings for <see cref="RtDirectTelemetryInput"/>.
    /// </summary>
    public sealed class RtDirectTelemetryInputSettings
    {
        #region Fields

        /// <summary>
        /// Represents the default port.
        /// </summary>
        internal const ushort DefaultPort = 51414;

        /// <summary>
        /// This is the settings format version, separate from the input's own version, which is
        /// written before it.
        /// </summary>
        private const uint s_currentVersion = 1;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="RtDirectTelemetryInputSettings"/>.
        /// </summary>
        public RtDirectTelemetryInputSettings()
        {
        }

        #endregion

        #region Methods

        internal void Write(BinaryWriter writer)
        {
            writer.Write(s_currentVersion);
            // A null Server or Source is stored as an empty string, so after Read these values are
            // never null.
            writer.Write(Server ?? string.Empty);
            writer.Write(Port);
            writer.Write(UseDefaultSource);
            writer.Write(Source ?? string.Empty);
        }

        internal void Read(BinaryReader reader)
        {
            uint version = reader.ReadUInt32();
            // Only data from a newer format is rejected. Older and equal versions use this layout.
            if (version > s_currentVersion)
            {
                throw new PersistenceVersionTooNewException();
            }

            // The read order must match Write exactly: server, port, default-source flag, then
            // source.
            Server = reader.ReadString();
            // The port is read as a two-byte ushort, matching the ushort that Write stores.
            Port = reader.ReadUInt16();
            UseDefaultSource = reader.ReadBoolean();
            Source = reader.ReadString();
        }

        #endregion

        /// <summary>
        /// Gets or sets the server that will be connected to.
        /// </summary>
        public string Server { get; set; } = IPAddress.Loopback.ToString();

        /// <summary>
        /// Gets or sets the port that will be connected to.
        /// </summary>
        public ushort Port { get; set; } = DefaultPort;

        /// <summary>
        /// Gets or sets a value indicating whether the default source will be used.
        /// </summary>
        public bool UseDefaultSource { get; set; } = true;

        /// <summary>
        /// Gets or sets the source to connect to, if not the default source.
        /// </summary>
        public string Source { get; set; } = string.Empty;
    }
}
