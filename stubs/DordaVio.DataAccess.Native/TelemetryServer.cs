// Stand-in for the telemetry server of DordaVio.DataAccess (compiled into that assembly, see DordaVio.DataAccess's
// project file). The native server and its wire protocol are lost: this stand-in keeps providers
// and their channel numbering, but listens on no port, so no client ever connects and data handed
// to a provider goes nowhere.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Stand-in for a server that streams the telemetry of its providers to clients.
    /// </summary>
    public sealed class TelemetryServer : IDisposable
    {
        private readonly List<TelemetryProvider> m_providers = new List<TelemetryProvider>();

        public TelemetryServer(int port)
        {
        }

        public event EventHandler<TelemetryConnectionEventArgs> ConnectionAdded;

        public event EventHandler<TelemetryConnectionEventArgs> ConnectionRemoved;

        public event EventHandler<TelemetryConnectionEventArgs> ConnectionUpdated;

        public IEnumerable<TelemetryConnectionInformation> Connections => Enumerable.Empty<TelemetryConnectionInformation>();

        public TelemetryProvider AddProvider(string name, IDictionary<string, string> properties)
        {
            if (m_providers.Any(p => p.Name == name))
            {
                throw ErrorHandler.GetExceptionForHResult((int)HResult.DaItemAlreadyExists);
            }

            var provider = new TelemetryProvider(name);
            m_providers.Add(provider);
            return provider;
        }

        public TelemetryProvider AddMulticastProvider(string name, IDictionary<string, string> properties, IPEndPoint multicastGroup, IPAddress localNetworkAddress, int ttl)
        {
            return AddProvider(name, properties);
        }

        public void SetDefaultProvider(string name)
        {
            if (m_providers.All(p => p.Name != name))
            {
                throw ErrorHandler.GetExceptionForHResult((int)HResult.DaUnknownId);
            }
        }

        public void RemoveProvider(TelemetryProvider provider)
        {
            m_providers.Remove(provider);
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }

        public void Dispose()
        {
            m_providers.Clear();
        }
    }

    /// <summary>
    /// Stand-in for one named telemetry stream of a <see cref="TelemetryServer"/>.
    /// </summary>
    public sealed class TelemetryProvider
    {
        internal TelemetryProvider(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        /// <summary>
        /// The number of each configured channel, by name: its position in the setup.
        /// </summary>
        public IDictionary<string, ushort> ChannelIds { get; private set; } = new Dictionary<string, ushort>();

        public void Configure(TelemetrySetup setup)
        {
            ChannelIds = setup.ChannelNames.Select((name, index) => new { name, index }).ToDictionary(c => c.name, c => (ushort)c.index);
        }

        public void AddChannelData<T>(ushort id, long startTime, long interval, bool isContinuous, T[] values)
        {
        }

        public void AddEvent(string name, long time, string message, string source, int priority, byte[] eventInfo, byte[] eventData)
        {
        }

        public void UpdateProperties(Dictionary<string, string> properties)
        {
        }

        public void Ping()
        {
        }
    }
}
