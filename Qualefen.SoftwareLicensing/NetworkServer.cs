using System;

namespace Qualefen.SoftwareLicensing
{
    /// <summary>
    /// A licence server to search for network licences.
    /// </summary>
    public class NetworkServer
    {
        private string m_server;
        private string m_description;

        /// <param name="server">Host name or address of the server.</param>
        /// <param name="description">The user's description of the server.</param>
        /// <param name="isRemote">False only for the licence manager of this computer.</param>
        public NetworkServer(string server, string description, bool isRemote)
        {
            m_server = server;
            m_description = description;
            IsLocalhost = !isRemote;
        }

        /// <summary>
        /// Gets the licence manager of this computer, always first in <see cref="NetworkServers.Servers"/>.
        /// </summary>
        public static NetworkServer LocalhostServer { get; } = new NetworkServer("localhost", LicensingResources.LocalhostServerDescription, false);

        public bool IsLocalhost { get; private set; }

        public string Server
        {
            get { return m_server; }
            set
            {
                if (m_server != value)
                {
                    m_server = value;
                    ServerChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public string Description
        {
            get { return m_description; }
            set
            {
                if (m_description != value)
                {
                    m_description = value;
                    DescriptionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ServerChanged;

        public event EventHandler DescriptionChanged;
    }
}
