/*
 * Publishes converted telemetry through a TelemetryServer that hosts one TelemetryProvider, plain
 * or multicast, built from the persisted Settings and from the outing's properties, channels,
 * blobs and groups. When the worker thread starts, StartSending tears down any earlier server,
 * creates and configures a new provider, starts the server, and then hands the provider and this
 * output to each channel. StopSending reverses this: it detaches the channels before removing the
 * provider, then stops and disposes the server. Events, end-of-lap markers, property updates and
 * pings go straight to the provider, and data, event and property writes stamp LastWrite.
 * ServerChanged signals that Server was replaced or cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Controls;
using DordaVio.DataAccess;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Output;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Output.RtDirect {
    /// <summary>
    /// Represents an RT-Direct telemetry output.
    /// </summary>
    [Name("RT-Direct")]
    public sealed class RtDirectTelemetryOutput
        : WorkerThreadTelemetryOutput {

        #region Fields...

        /// <summary>
        /// Created on first access to View; the view model held in its DataContext is disposed in
        /// Dispose.
        /// </summary>
        private RtDirectTelemetryOutputView m_view;
        /// <summary>
        /// Set only by StartSending and cleared only by StopSending; the worker-thread handlers
        /// test m_provider for null, so calls made while no provider exists are dropped.
        /// </summary>
        private TelemetryServer m_server;
        private TelemetryProvider m_provider;
        private DateTime? m_lastWrite;

        internal const string OutputName = "RT-Direct";

        /// <summary>
        /// Byte position inside the 32-byte end-of-lap event info where the four-byte lap number
        /// starts, so it occupies bytes 4 to 7.
        /// </summary>
        private const int s_endOfLapEventInfoLapNumberOffset = 4;
        private static readonly PropertyChangedEventArgs s_lastWritePropertyChanged
            = new PropertyChangedEventArgs(nameof(LastWrite));
        /// <summary>
        /// Written ahead of the Settings block, which carries its own separate version.
        /// </summary>
        private const uint s_currentVersion = 1;
        private const string s_source = nameof(RtDirectTelemetryOutput);

        #endregion

        #region Constructors...

        public RtDirectTelemetryOutput()
            : base(s_source) {
        }

        #endregion

        #region Component interface...

        /// <summary>
        /// Only the view model needs disposing here, because this output created it in View; it is
        /// reached through the view's DataContext.
        /// </summary>
        protected override void Dispose(bool disposing) {

            if(disposing)
                (m_view?.DataContext as IDisposable)?.Dispose();

            base.Dispose(disposing);
        }

        #endregion

        #region IOutput interface...

        public override string Name {
            get { return OutputName; }
        }

        /// <summary>
        /// Built once and reused, with a view model bound to this output.
        /// </summary>
        public override Control View {
            get {
                if(m_view == null) {
                    m_view = new RtDirectTelemetryOutputView() {
                        DataContext = new RtDirectTelemetryOutputViewModel(this)
                    };
                }
                return m_view;
            }
        }

        #endregion

        #region Properties...

        public RtDirectTelemetryOutputSettings Settings { get; } =
            new RtDirectTelemetryOutputSettings();

        public DateTime? LastWrite {
            get { return m_lastWrite; }

            private set {
                m_lastWrite = value;
                OnPropertyChanged(s_lastWritePropertyChanged);
            }
        }

        internal TelemetryServer Server {
            get { return m_server; }
        }

        internal event EventHandler ServerChanged;

        #endregion

        #region Persistence...

        protected override void OnWrite(BinaryWriter writer) {
            writer.Write(s_currentVersion);
            Settings.Write(writer);
        }

        /// <summary>
        /// Versions up to the current one are accepted; a newer one throws before Settings is read.
        /// </summary>
        protected override void OnRead(BinaryReader reader) {
            if(reader.ReadUInt32() > s_currentVersion)
                throw new PersistenceVersionTooNewException();
            Settings.Read(reader);
        }

        #endregion

        #region WorkerThreadTelemetryOutput interface...

        /// <summary>
        /// Returns false when StartSending put the output into the Error state, for example when a
        /// settings address fails to parse.
        /// </summary>
        protected override bool OnWorkerThreadStart() {
            StartSending();
            return State != TelemetryOutputState.Error;
        }

        protected override void OnWorkerThreadStop() {
            StopSending();
        }

        protected override void OnReset() {
        }

        protected override ITelemetryOutputChannel CreateChannel(
            IChannelProperties channelProperties) {
            return new RtDirectTelemetryOutputChannel(channelProperties);
        }

        /// <summary>
        /// Each channel's override skips sending while its Provider is null, yet LastWrite is still
        /// stamped here.
        /// </summary>
        protected override void OnWorkerThreadAddChannelData() {

            foreach(var channel in 
                Channels.Cast<RtDirectTelemetryOutputChannel>())
                channel.WorkerThreadAddData();

            LastWrite = DateTime.Now;
        }

        protected override void OnWorkerThreadAddEvent(ITelemetryEvent telemetryEvent) {

            if(m_provider != null) {
                // A missing Source becomes an empty string and missing EventInfo becomes 32 zero
                // bytes, so the provider always gets values for both.
                m_provider.AddEvent(
                    telemetryEvent.Name,
                    telemetryEvent.Time,
                    telemetryEvent.Message,
                    telemetryEvent.Source ?? string.Empty,
                    telemetryEvent.EventPriority,
                    telemetryEvent.EventInfo ?? new byte[32],
                    telemetryEvent.EventData);

                LastWrite = DateTime.Now;
            }
        }

        protected override void OnWorkerThreadAddEndOfLapEvent(
            IEndOfLapEvent endOfLapEvent) {

            if(m_provider != null) {
                // For lap 12, BitConverter yields four bytes in machine byte order (0C 00 00 00 on
                // little-endian), copied to bytes 4 to 7; every other byte stays zero.
                var eventInfo = new byte[32];
                Array.Copy(
                    BitConverter.GetBytes(endOfLapEvent.LapNumber).ToArray(),
                    0,
                    eventInfo,
                    s_endOfLapEventInfoLapNumberOffset,
                    sizeof(int));

                // The marker carries priority 0 and has no message, source or event data.
                m_provider.AddEvent(
                    "End of lap",
                    endOfLapEvent.Time,
                    string.Empty,
                    string.Empty,
                    0,
                    eventInfo,
                    null);

                LastWrite = DateTime.Now;
            }
        }

        protected override void OnWorkerThreadUpdateProperties(
            Dictionary<string, string> properties) {

            if(m_provider != null) {
                Log.Add(Severity.Debug, s_source, "Updating outing info...");

                m_provider.UpdateProperties(properties);

                Log.Add(Severity.Debug, s_source, "Updated outing info");

                LastWrite = DateTime.Now;
            }
        }

        /// <summary>
        /// A full restart rebuilds the server and provider, so PopulateSetup publishes the new
        /// outing information; with the setting off, nothing changes here.
        /// </summary>
        protected override void OnWorkerThreadOutingNumberChanged() {
            if(Settings.ResetOnOutingNumberChange)
                StartSending();
        }

        /// <summary>
        /// The ping is sent only while a provider exists.
        /// </summary>
        protected override void OnWorkerThreadTimeout() {
            if(m_provider != null)
                m_provider.Ping();
        }

        #endregion

        #region Clients...

        private void StartSending() {

            // Stopping first means a restart, such as one on an outing-number change, never leaves
            // an earlier server or provider running.
            StopSending();

            Log.Add(Severity.Debug, s_source, "Creating server...");

            m_server = new TelemetryServer(Settings.ProviderPort);
            m_server.ConnectionAdded += m_server_ConnectionAdded;
            m_server.ConnectionRemoved += m_server_ConnectionRemoved;
            m_server.ConnectionUpdated += m_server_ConnectionUpdated;

            Log.Add(Severity.Debug, s_source, "Configuring provider...");

            // For example, "Telemetry Converter $car$" with outing Name "Car7" becomes "Telemetry
            // Converter Car7"; $driver$ takes OutingProperties.ID, not a name.
            var name = Settings.ProviderName;
            name = name.Replace("$car$", OutingProperties.Name);
            name = name.Replace("$driver$", OutingProperties.ID);

            // Passed empty; OnWorkerThreadUpdateProperties later pushes property updates to the
            // provider.
            var properties = new Dictionary<string, string>();
            try {
                TelemetrySetup setup = null;
                // Both addresses are parsed from strings, so a malformed value throws and is
                // caught below, which puts the output into the Error state.
                if(Settings.UseMulticast) {
                    var multicastGroup = IPAddress.Parse(Settings.MulticastAddress);
                    var localNetworkAddress = IPAddress.Parse(
                        Settings.LocalNetworkAddress);
                    m_provider = m_server.AddMulticastProvider(
                        name,
                        properties,
                        new IPEndPoint(multicastGroup, Settings.MulticastPort),
                        localNetworkAddress,
                        Settings.TTL);
                } else
                    m_provider = m_server.AddProvider(name, properties);
                m_server.SetDefaultProvider(name);
                setup = PopulateSetup();
                m_provider.Configure(setup);
            } catch(Exception ex) {
                SetErrorState(RtDirectResources.FailedToConfigureProvider, ex);
            }

            // The channels are wired only after the server starts, so they never hold a provider
            // whose server failed to start.
            if(State != TelemetryOutputState.Error) {

                Log.Add(Severity.Information, s_source, "Starting server...");

                try {
                    m_server.Start();
                } catch(Exception ex) {
                    SetErrorState(RtDirectResources.FailedToStartServer, ex);
                }

                if(State != TelemetryOutputState.Error) {
                    foreach(var channel in 
                        Channels.Cast<RtDirectTelemetryOutputChannel>()) {
                        channel.Provider = m_provider;
                        channel.Output = this;
                    }
                }
            }

            // Raised whether or not the start succeeded, so Server may refer to a server left in
            // the Error state.
            ServerChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The channels are detached before the provider is removed, so they stop sending first;
        /// the server is disposed even when Stop throws.
        /// </summary>
        private void StopSending() {

            if(m_provider != null) {
                foreach(var channel in
                    Channels.Cast<RtDirectTelemetryOutputChannel>()) {
                    channel.Provider = null;
                    channel.Output = null;
                }
                m_server?.RemoveProvider(m_provider);
                m_provider = null;
            }

            if(m_server != null) {

                Log.Add(Severity.Information, s_source, "Stopping server...");

                m_server.ConnectionAdded -= m_server_ConnectionAdded;
                m_server.ConnectionRemoved -= m_server_ConnectionRemoved;
                m_server.ConnectionUpdated -= m_server_ConnectionUpdated;

                try {
                    m_server.Stop();
                } catch(Exception ex) {
                    // The failure is recorded but teardown continues, so m_server is still
                    // disposed and cleared.
                    SetErrorState(RtDirectResources.FailedToStopServer, ex);
                }

                m_server.Dispose();
                m_server = null;

                Log.Add(Severity.Information, s_source, "Server stopped");

                ServerChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Translates the outing, blobs, groups and every channel into the setup the provider is
        /// configured with; the channel names given here are the names each channel later looks up
        /// its id by.
        /// </summary>
        private TelemetrySetup PopulateSetup() {

            Log.Add(Severity.Debug, s_source, "Populating setup...");

            var c = OutingProperties;
            var outingInformation = new PdsOutingInformation() {
                ID = c.ID,
                Name = c.Name,
                Location = c.Location,
                SessionNumber = c.SessionNumber,
                OutingNumber = c.OutingNumber,
                StaticTest = c.StaticTest,
                SystemDetails = c.SystemDetails,
                UserComment = c.UserComment,
                ShortComment = c.ShortComment,
                LongComment = c.LongComment
            };
            outingInformation.SetCreationTime(c.CreationTimeUtc, true);

            var setup = new TelemetrySetup(outingInformation, true);

            foreach(var b in Blobs)
                setup.AddBlob(b.Name, b.Guid, b.Data);

            // Groups are set only when the collection is non-null and non-empty.
            if(Groups?.Any() == true)
                setup.SetGroups(Groups);

            foreach(var ch in Channels) {

                var p = ch.Properties;

                // The channel colour is rebuilt component by component as a System.Drawing.Color.
                var channelDetails = new ChannelDisplayProperties {
                    DecimalPlaces = p.DecimalPlaces,
                    Color = System.Drawing.Color
                        .FromArgb(p.Color.A, p.Color.R, p.Color.G, p.Color.B),
                    AlarmMin = p.AlarmMin,
                    AlarmMax = p.AlarmMax,
                    Autoscale = p.Autoscale,
                    DisplayMin = p.DisplayMin,
                    DisplayMax = p.DisplayMax,
                    DisplayUnit = p.Unit
                };
                if(p.BitFields != null) {
                    foreach(var bitField in p.BitFields)
                        channelDetails.BitFields.Add(bitField);
                }

                // Three kinds of channel: with no quantity, a basic channel with the free-text
                // UserUnit; with a quantity whose raw unit is already the default, a basic channel
                // tagged with the quantity; otherwise a normalized channel with a gain and offset.
                if(p.Quantity == Quantity.Invalid) {
                    setup.AddBasicChannel(
                        ch.Name,
                        p.DataType,
                        p.UserUnit,
                        channelDetails,
                        p.Groups);
                } else if(p.RawUnit == Unit.Default) {
                    setup.AddBasicChannel(
                        ch.Name,
                        p.DataType,
                        p.Quantity,
                        channelDetails,
                        p.Groups);
                } else {
                    // Unit.Default as target requests the conversion to the quantity's default
                    // unit, as the UnitsDatabase defines it.
                    var gain = UnitsDatabase.Instance
                        .Gain(p.Quantity, p.RawUnit, Unit.Default);
                    var offset = UnitsDatabase.Instance
                        .Offset(p.Quantity, p.RawUnit, Unit.Default);
                    // The same DataType is passed for both type arguments.
                    setup.AddNormalizedChannel(
                        ch.Name,
                        p.DataType,
                        p.DataType,
                        p.Quantity,
                        gain,
                        offset,
                        channelDetails,
                        p.Groups);
                }
            }

            return setup;
        }

        #endregion

        #region Event handlers...

        private void m_server_ConnectionAdded(
            object sender, TelemetryConnectionEventArgs e) {
            Log.Add(
                Severity.Debug,
                s_source,
                $"New client: [{e.Connection.ConnectionId}] " +
                $"{e.Connection.ProcessName} (#{e.Connection.ProcessId}) " +
                $"on {e.Connection.HostName}");
            // Reports the server's connection count at the time the event is handled.
            Log.Add(
                Severity.Debug,
                s_source,
                $"{m_server.Connections.Count()} connections");
        }

        private void m_server_ConnectionRemoved(
            object sender, TelemetryConnectionEventArgs e) {
            Log.Add(
                Severity.Debug,
                s_source,
                $"Client disconnected: [{e.Connection.ConnectionId}] " +
                $"{e.Connection.ProcessName} (#{e.Connection.ProcessId}) " +
                $"on {e.Connection.HostName}");
            Log.Add(
                Severity.Debug,
                s_source,
                $"{m_server.Connections.Count()} connections");
        }

        private void m_server_ConnectionUpdated(
            object sender, TelemetryConnectionEventArgs e) {
            Log.Add(
                Severity.Debug,
                s_source,
                $"Client updated: [{e.Connection.ConnectionId}] " +
                $"{e.Connection.ProcessName} (#{e.Connection.ProcessId}) " +
                $"on {e.Connection.HostName}");
        }

        #endregion

    }

}
