/*
 * Streams live telemetry from a direct RT reader connection to every configured output. OnStart
 * validates the settings, connects, attaches the reader's event handlers and asks the reader for
 * all channels, blobs, constants, events and the time range. A setup change runs CreateOuting,
 * which resets the outputs, then pushes outing properties, blobs, constants, groups and channels
 * to them before requesting channel data and starting the outputs. Channel, event and lap handlers
 * forward data only when the input is neither paused nor waiting on a rebuild. Two pending flags
 * hold back setup and outing changes that arrive while paused so that OnResume can replay them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using DordaVio;
using DordaVio.Diagnostics;
using DordaVio.DataAccess;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Output;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.RtDirect
{
    /// <summary>
    /// Provides an <see cref="ITelemetryInput"/> that connects directly to RT-Series ECU. Obtains the <see cref="ITelemetryInput.Name"/> from <see cref="InputName"/>.
    /// </summary>
    [Name(InputName)]
    public sealed class RtDirectTelemetryInput : TelemetryInput
    {
        #region Fields

        /// <summary>
        /// Obtains the name of the input.
        /// </summary>
        internal const string InputName = "RT-Direct";

        /// <summary>
        /// Gets the input settings.
        /// </summary>
        public RtDirectTelemetryInputSettings Settings { get; } = new RtDirectTelemetryInputSettings();

        /// <summary>
        /// One entry per channel description configured by CreateOuting. ChannelData finds entries
        /// here by name, and Reset disposes and clears them.
        /// </summary>
        private readonly List<RtDirectTelemetryInputChannel> m_channels = new List<RtDirectTelemetryInputChannel>();

        /// <summary>
        /// Null until OnStart connects, and set back to null in OnStop. CreateOuting and the
        /// handlers read the reader's directory through this field.
        /// </summary>
        private RTReader m_reader;

        /// <summary>
        /// Set by OnPause and cleared by OnResume. While true, channel, event and lap data is
        /// dropped, and setup or outing changes only set a pending flag.
        /// </summary>
        private bool m_paused;

        private RtDirectTelemetryInputView m_view;

        /// <summary>
        /// True while the outing must still be rebuilt. It is set by a setup change during a pause,
        /// by missing outing information, or by a failed channel configuration. While true, the
        /// data handlers drop incoming data.
        /// </summary>
        private bool m_createOutingPending;

        /// <summary>
        /// Set when outing information changes during a pause. OnResume refreshes the outing
        /// properties only if no rebuild is also pending.
        /// </summary>
        private bool m_updateOutingPropertiesPending;

        /// <summary>
        /// Written ahead of the settings block. OnRead rejects any stored value above this one.
        /// </summary>
        private const uint s_currentVersion = 1;
        private const string s_source = "RtDirectTelemetryInput";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="RtDirectTelemetryInput"/>.
        /// </summary>
        public RtDirectTelemetryInput() : base(s_source)
        {
        }

        #endregion

        #region Overrides

        /// <see cref="IDisposable.Dispose"/>
        protected override void Dispose(bool disposing)
        {
            // Only explicit disposal stops the input and disposes the view model, because that
            // view model is created by this class in View.
            if (disposing)
            {
                Stop();

                (m_view?.DataContext as IDisposable)?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <see cref="ITelemetryInput.Name"/>
        public override string Name => InputName;

        /// <see cref="ITelemetryInput.View"/>
        public override Control View
        {
            get
            {
                // The view is built on first access and reused afterwards. Its view model is bound
                // to this input.
                if (m_view == null)
                {
                    m_view = new RtDirectTelemetryInputView { DataContext = new RtDirectTelemetryInputViewModel(this) };
                }

                return m_view;
            }
        }

        /// <see cref="ITelemetryInput.IsLittleEndian"/>
        public override bool IsLittleEndian => true;

        /// <see cref="TelemetryInput.OnWrite(BinaryWriter)"/>
        protected override void OnWrite(BinaryWriter writer)
        {
            // The input's version comes first, then the settings write their own version and
            // fields. OnRead must consume them in this same order.
            writer.Write(s_currentVersion);
            Settings.Write(writer);
        }

        /// <see cref="TelemetryInput.OnRead(BinaryReader)"/>
        protected override void OnRead(BinaryReader reader)
        {
            uint version = reader.ReadUInt32();
            // Stored versions at or below the current one are accepted. For example, a stored 2
            // against a current 1 throws.
            if (version > s_currentVersion)
            {
                throw new PersistenceVersionTooNewException();
            }

            Settings.Read(reader);
        }

        /// <see cref="TelemetryInput.OnStart"/>
        protected override bool OnStart()
        {
            // Stays false when validation fails or when connecting or subscribing throws. Both
            // paths set the error state.
            bool result = false;

            if (ValidateSettings())
            {
                DirectConnectionRTReaderSettings readerSettings = new DirectConnectionRTReaderSettings { RequestWatchData = false };

                try
                {
                    // With UseDefaultSource set, an empty string is passed instead of
                    // Settings.Source.
                    m_reader = DirectConnectionRTReader.Connect(readerSettings, Settings.Server, Settings.Port, Settings.UseDefaultSource ? string.Empty : Settings.Source);

                    // Handlers are attached only after Connect returns. OnStop removes exactly
                    // this set.
                    m_reader.SetupChange += m_reader_SetupChange;
                    m_reader.ChannelData += m_reader_ChannelData;
                    m_reader.EventsChange += m_reader_EventsChange;
                    m_reader.NewLap += m_reader_NewLap;
                    m_reader.HasErrorChanged += m_reader_HasErrorChanged;
                    m_reader.StatusChanged += m_reader_StatusChanged;
                    m_reader.Reader.OutingInformationChanged += m_reader_Reader_OutingInformationChanged;

                    IPdsReader reader = m_reader.Reader;

                    // Request all items
                    reader.GetAllChannelDescriptions();
                    reader.GetAllBlobNames();
                    reader.GetAllChannelNames();
                    reader.GetAllConstantNames();
                    reader.GetAllEventNames();
                    reader.GetTimeRange();
                    // Events are requested through the RT reader itself, after the directory
                    // requests on the inner reader.
                    m_reader.RequestAllEvents();
                    m_reader.RefreshEvents();

                    result = true;
                }
                catch (Exception ex)
                {
                    // m_reader keeps whatever Connect returned. OnStop unsubscribes and disposes
                    // it whenever it is not null.
                    SetErrorState(InputResources.FailedToInitialize, ex);
                }
            }

            return result;
        }

        /// <see cref="TelemetryInput.OnPause"/>
        protected override void OnPause()
        {
            // A rebuild still pending from before the pause is kept for OnResume to retry; the
            // property refresh is replayed only for changes that arrive while paused.
            m_updateOutingPropertiesPending = false;
            m_paused = true;
        }

        /// <see cref="TelemetryInput.OnResume"/>
        protected override void OnResume()
        {
            m_paused = false;

            // A rebuild takes precedence because CreateOuting calls UpdateOutingProperties itself,
            // so at most one of the two runs here.
            if (m_createOutingPending)
            {
                CreateOuting();
            }
            else if (m_updateOutingPropertiesPending)
            {
                UpdateOutingProperties();
            }
        }

        /// <see cref="TelemetryInput.OnStop"/>
        protected override void OnStop()
        {
            // m_reader is null if the input never started or Connect threw. Reset still runs, so
            // channels and properties are cleared either way.
            if (m_reader != null)
            {
                m_reader.SetupChange -= m_reader_SetupChange;
                m_reader.ChannelData -= m_reader_ChannelData;
                m_reader.EventsChange -= m_reader_EventsChange;
                m_reader.NewLap -= m_reader_NewLap;
                m_reader.HasErrorChanged -= m_reader_HasErrorChanged;
                m_reader.StatusChanged -= m_reader_StatusChanged;
                m_reader.Reader.OutingInformationChanged -= m_reader_Reader_OutingInformationChanged;
                m_reader.Dispose();
                m_reader = null;
            }

            Reset();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Applies the rules in order, and the first failure sets the error state and returns
        /// false. A server is required only when UseDefaultSource is false, and port 0 is rejected.
        /// The default settings (loopback, port 51414, default source) pass.
        /// </summary>
        private bool ValidateSettings()
        {
            bool result = false;

            if (!Settings.UseDefaultSource && string.IsNullOrEmpty(Settings.Server))
            {
                SetErrorState(RtDirectResources.NoServerConfigured);
            }
            else if (Settings.Port == 0)
            {
                SetErrorState(RtDirectResources.InvalidPort);
            }
            else
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Tears down the current outing: stops the outputs, disposes the channels, resets each
        /// output, and clears NamedProperties and both pending flags. Because the flags are
        /// cleared, a caller that needs a retry must set them again afterwards, as CreateOuting
        /// does.
        /// </summary>
        private void Reset()
        {
            Log.Add(Severity.Information, s_source, "Resetting...");

            StopOutputs();

            // Remove all channels cleanly
            m_channels.ForEach(c => c.Dispose());
            m_channels.Clear();

            foreach (var output in Outputs)
            {
                output.Reset();
            }

            // Clear all input properties
            NamedProperties.Clear();

            m_createOutingPending = false;
            m_updateOutingPropertiesPending = false;

            Log.Add(Severity.Information, s_source, "Reset");
        }

        /// <summary>
        /// When running, the rebuild happens at once. When paused, it is deferred to OnResume.
        /// </summary>
        private void m_reader_SetupChange(object sender, EventArgs e)
        {
            Log.Add(Severity.Information, s_source, "Setup changed");

            if (!m_paused)
            {
                CreateOuting();
                LastUpdate = DateTime.Now;
            }
            else
            {
                m_createOutingPending = true;
            }
        }

        /// <summary>
        /// Rebuilds the whole outing from the reader's current directory. Outputs are reset first
        /// and then receive properties, blobs, constants, groups and channels, in that order.
        /// Channel data is requested only after every channel exists. If no outing information is
        /// available, nothing else is configured and the rebuild stays pending, so the next outing
        /// change or resume retries it.
        /// </summary>
        private void CreateOuting()
        {
            Reset();

            Log.Add(Severity.Information, s_source, "Configuring outing properties...");
            if (UpdateOutingProperties())
            {
                Log.Add(Severity.Information, s_source, "Configuring blobs...");
                foreach (string blobName in m_reader.Reader.GetAllBlobNames())
                {
                    DordaVio.DataAccess.Blob blob = m_reader.Reader.GetBlob(blobName);
                    // Converts the library blob into the converter's Blob. The same instance is
                    // then handed to every output.
                    DordaVio.Toolbox.TelemetryConverter.Input.Blob telemetryBlob = new DordaVio.Toolbox.TelemetryConverter.Input.Blob(blob.Name, blob.Guid, blob.Data);
                    foreach (var output in Outputs)
                    {
                        output.AddBlob(telemetryBlob);
                    }
                }

                Log.Add(Severity.Information, s_source, "Configuring constants...");
                foreach (string constantName in m_reader.Reader.GetAllConstantNames())
                {
                    DordaVio.DataAccess.Constant constant = m_reader.Reader.GetConstant(constantName);
                    DordaVio.Toolbox.TelemetryConverter.Input.Constant telemetryConstant = new DordaVio.Toolbox.TelemetryConverter.Input.Constant(constant.Name, constant.Comment, constant.Value);
                    foreach (var output in Outputs)
                    {
                        output.AddConstant(telemetryConstant);
                    }
                }

                Log.Add(Severity.Information, s_source, "Configuring groups...");
                // Where never returns null, so only the Any check matters. The group named by
                // DAECreator.QualefenGroupName is excluded, and if no other groups remain,
                // SetGroups is not called.
                IEnumerable<string> groups = m_reader.Reader.GetAllGroupNames().Where(name => name != DAECreator.QualefenGroupName);
                if (groups != null && groups.Any())
                {
                    foreach (var output in Outputs)
                    {
                        output.SetGroups(groups);
                    }
                }

                Log.Add(Severity.Information, s_source, "Configuring channels...");

                // Names are collected so that data is requested for the configured channels only,
                // in one call after the loop.
                var channelsToRequest = new List<string>();
                bool success = true;
                try
                {
                    foreach (ChannelInfo channel in m_reader.Reader.GetAllChannelDescriptions())
                    {
                        // The channel is registered before the outputs add theirs. If an output
                        // throws partway, channels added so far stay in m_channels until the Reset
                        // below.
                        RtDirectTelemetryInputChannel channelInput = AddChannel(channel);
                        channelsToRequest.Add(channel.Name);

                        foreach (var output in Outputs)
                        {
                            ITelemetryOutputChannel outputChannel = output.AddChannel(channelInput.Properties);
                            channelInput.AddOutput(outputChannel);
                        }
                    }
                }
                catch (Exception e)
                {
                    success = false;
                    SetErrorState(InputResources.FailedToConfigureChannels, e);
                }

                // On success, both flags are cleared, channel data is requested and the outputs
                // start. On failure, no data is requested.
                if (success)
                {
                    m_createOutingPending = false;
                    m_updateOutingPropertiesPending = false;
                    m_reader.RequestChannels(channelsToRequest);
                    Log.Add(Severity.Information, s_source, "Finished configuration");
                    
                    StartOutputs();
                }
                else
                {
                    // Reset clears the pending flags, so the rebuild is marked pending after it,
                    // not before.
                    Reset();
                    m_createOutingPending = true;
                }
            }
            else
            {
                m_createOutingPending = true;
            }
        }

        /// <summary>
        /// Builds ChannelProperties from the reader's description and creates a channel bound to
        /// the reader. It is stored in m_channels so ChannelData can find it by name.
        /// </summary>
        private RtDirectTelemetryInputChannel AddChannel(ChannelInfo chanInfo)
        {
            Log.Add(Severity.Information, s_source, "Adding channel \"" + chanInfo.Name + "\"");
            
            ChannelProperties props = new ChannelProperties
            {
                Name = chanInfo.Name,
                Description = chanInfo.DisplayProperties.Description,
                DataType = chanInfo.PdsDataType,
                Quantity = chanInfo.Quantity,
                Unit = chanInfo.DisplayProperties.DisplayUnit,
                UserUnit = chanInfo.DisplayProperties.UserUnit,
                DecimalPlaces = chanInfo.DisplayProperties.DecimalPlaces,
                Groups = chanInfo.Groups
            };
            // The null-conditional Count yields null when BitFields is null, so the comparison is
            // false. BitFields is therefore copied only when there is at least one entry.
            if (chanInfo.DisplayProperties.BitFields?.Count > 0)
            {
                props.BitFields = chanInfo.DisplayProperties.BitFields;
            }
            var newChans = new RtDirectTelemetryInputChannel(m_reader, props);
            m_channels.Add(newChans);
            return newChans;
        }

        /// <summary>
        /// Data is dropped while paused or while a rebuild is pending, since m_channels may not yet
        /// match the reader's channels.
        /// </summary>
        private void m_reader_ChannelData(object sender, GenericEventArgs<IList<ChannelUpdate>> e)
        {
            if (!m_paused && !m_createOutingPending)
            {
                foreach (ChannelUpdate update in e.Data)
                {
                    // Single throws if no channel, or more than one channel, has the update's
                    // name. The exception leaves the handler and the remaining updates in the
                    // batch are skipped.
                    m_channels.Single(c => c.Properties.Name == update.Name).Update(update);
                }

                LastUpdate = DateTime.Now;
            }
        }

        private void m_reader_EventsChange(object sender, GenericEventArgs<IList<EventChange>> e)
        {
            if (!m_paused && !m_createOutingPending)
            {
                foreach (var eventChange in e.Data)
                {
                    // Each event change has its own try, so one failure is logged and the
                    // remaining changes are still processed.
                    try
                    {
                        // Fetches the events of that name within the changed time range. Each one
                        // is forwarded separately.
                        var events = m_reader.Reader.GetInRangeEvents(eventChange.Name, eventChange.StartTime, eventChange.EndTime);
                        if (events.Any())
                        {
                            foreach (var ev in events)
                            {
                                // Event times are logged as TimeSpan ticks, where one tick is 100
                                // nanoseconds.
                                Log.Add(Severity.Information, s_source, string.Format("Event: \"{0}\": time: {1}, source: {2}, message: {3}", eventChange.Name, TimeSpan.FromTicks(ev.Time), ev.SourceName, ev.Message));
                                TelemetryEvent telemetryEvent = new TelemetryEvent(ev.Name, ev.Time, ev.Message, ev.SourceName, ev.Priority, ev.InfoData, ev.Data);
                                foreach (var output in Outputs)
                                {
                                    output.AddEvent(telemetryEvent);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Add(Severity.Error, s_source, "Error processing event \"" + eventChange.Name + "\"");
                        Log.Add(s_source, ex);
                    }
                }

                LastUpdate = DateTime.Now;
            }
        }

        private void m_reader_NewLap(object sender, GenericEventArgs<LapUpdate> e)
        {
            if (!m_paused && !m_createOutingPending)
            {
                // The ended lap is taken as Number - 1. For example, an update with Number 5
                // records and logs the end of lap 4 at the given time.
                Log.Add(Severity.Information, s_source, string.Format("End of lap {0}, time: {1}", e.Data.Number - 1, TimeSpan.FromTicks(e.Data.Time)));
                IEndOfLapEvent lapEvent = new EndOfLapEvent(e.Data.Time, e.Data.Number - 1);
                foreach (var output in Outputs)
                {
                    output.AddEndOfLapEvent(lapEvent);
                }

                LastUpdate = DateTime.Now;
            }
        }

        /// <summary>
        /// Only logs the reader's error state. It does not change the input's own state.
        /// </summary>
        private void m_reader_HasErrorChanged(object sender, EventArgs e)
        {
            if (m_reader.HasError)
            {
                Log.Add(Severity.Error, s_source, "Error detected");
            }
            else
            {
                Log.Add(Severity.Information, s_source, "Error cleared");
            }
        }

        private void m_reader_StatusChanged(object sender, EventArgs e)
        {
            Log.Add(Severity.Information, s_source, m_reader.Status);
        }

        /// <summary>
        /// When running, this completes a pending rebuild or otherwise just refreshes the outing
        /// properties. When paused, only the property refresh is marked, and any pending rebuild is
        /// kept.
        /// </summary>
        private void m_reader_Reader_OutingInformationChanged(object sender, EventArgs e)
        {
            Log.Add(Severity.Information, s_source, "Outing information changed");

            if (!m_paused)
            {
                if (m_createOutingPending)
                {
                    CreateOuting();
                }
                else
                {
                    UpdateOutingProperties();
                }
                LastUpdate = DateTime.Now;
            }
            else
            {
                m_updateOutingPropertiesPending = true;
            }
        }

        /// <summary>
        /// Returns true only when the reader has outing information. The outputs' OutingProperties
        /// are assigned in both cases, with null when the information is missing.
        /// </summary>
        private bool UpdateOutingProperties()
        {
            bool result = false;

            OutingProperties outingProperties = null;

            OutingInformation outingInformation = m_reader.Reader.OutingInformation;
            if (outingInformation != null)
            {
                Log.Add(Severity.Information, s_source, "Obtained outing information");

                outingProperties = new OutingProperties
                {
                    Location = outingInformation.Location,
                    Name = outingInformation.Name,
                    CreationTimeUtc = outingInformation.OutingCreationTimeUtc,
                    ShortComment = outingInformation.ShortComment,
                    LongComment = outingInformation.LongComment,
                    UserComment = outingInformation.UserComment,
                    SystemDetails = outingInformation.SystemDetails,
                    ID = outingInformation.ID,
                    SessionNumber = outingInformation.SessionNumber,
                    OutingNumber = outingInformation.OutingNumber,
                    StaticTest = outingInformation.StaticTest
                };

                result = true;
            }
            else
            {
                Log.Add(Severity.Warning, s_source, "No outing information available");
            }

            // Every output receives the same properties object, or null when no information was
            // found.
            foreach (var output in Outputs)
            {
                output.OutingProperties = outingProperties;
            }

            // Cleared whether or not information was found, since the outputs now reflect the
            // reader's current state.
            m_updateOutingPropertiesPending = false;

            return result;
        }

        #endregion
    }
}
