// Stand-in for the RT reader of DordaVio.DataAccess, the managed face of the lost native RT client
// (compiled into DordaVio.DataAccess, see DordaVio.DataAccess's project file). The stand-in opens no connection:
// its data set stays empty and it raises no data, setup, lap or source events.
using System;
using System.Collections.Generic;
using System.Net;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Stand-in base of the real-time readers.
    /// </summary>
    public abstract class RTReader : IDisposable
    {
        protected RTReader(RTReaderSettings settings)
        {
        }

        protected RTReader(RTReaderSettings settings, TelemetryForwarder forwarder)
        {
        }

        /// <summary>
        /// The data received so far: none, as the stand-in receives nothing.
        /// </summary>
        public IPdsReader Reader { get; } = new EmptyDataSet();

        public bool HasError => false;

        public string Status => string.Empty;

        public event SetupChangeHandler SetupChange;

        public event ChannelDataHandler ChannelData;

        public event EventsChangeHandler EventsChange;

        public event LapUpdateHandler NewLap;

        public event HasErrorChangedHandler HasErrorChanged;

        public event StatusChangedHandler StatusChanged;

        protected void Connect(string server, ushort port, string source)
        {
        }

        protected void Connect(IPAddress localInterface, string watchMachine, IList<string> telemetryMachines)
        {
        }

        public void RequestChannels(IEnumerable<string> channelNames)
        {
        }

        public void RequestAllEvents()
        {
        }

        public void RefreshEvents()
        {
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// A data set that holds nothing.
        /// </summary>
        private sealed class EmptyDataSet : IPdsReader
        {
            public OutingInformation OutingInformation => null;

            public event EventHandler OutingInformationChanged;

            public ICollection<string> GetAllGroupNames() => new string[0];

            public ICollection<string> GetAllChannelNames() => new string[0];

            public ICollection<ChannelInfo> GetAllChannelDescriptions() => new ChannelInfo[0];

            public IList<ChannelDataBlock> GetInRangeData(string channelName, long startTime, long endTime) => new ChannelDataBlock[0];

            public TimeRegion GetTimeRange() => new TimeRegion(0, 0);

            public TimeRegion GetChannelTimeRange() => new TimeRegion(0, 0);

            public TimeRegion GetEventTimeRange() => new TimeRegion(0, 0);

            public ICollection<string> GetAllEventNames() => new string[0];

            public ICollection<EventInfo> GetAllEventDescriptions() => new EventInfo[0];

            public IList<Event> GetInRangeEvents(string eventName, long startTime, long endTime) => new Event[0];

            public ICollection<string> GetAllBlobNames() => new string[0];

            public ICollection<string> GetBlobNamesByCategory(ValueType category) => new string[0];

            public Blob GetBlob(string blobName) => throw ErrorHandler.GetExceptionForHResult((int)HResult.DaUnknownId);

            public ICollection<string> GetAllConstantNames() => new string[0];

            public Constant GetConstant(string constantName) => throw ErrorHandler.GetExceptionForHResult((int)HResult.DaUnknownId);

            public IList<RegionMarker> GetRegionMarkers() => new RegionMarker[0];

            public IList<SplitMarker> GetInRangeSplitMarkers(long startTime, long endTime) => new SplitMarker[0];

            public IList<global::FileFormatAppRecord> GetFileFormatSupportInfo(out bool bIsSupported)
            {
                bIsSupported = false;
                return new global::FileFormatAppRecord[0];
            }
        }
    }

    /// <summary>
    /// Stand-in for the native half of the direct-connection reader: the forwarding constructor and
    /// the source lookup, which gets no answer here.
    /// </summary>
    public sealed partial class DirectConnectionRTReader
    {
        private DirectConnectionRTReader(DirectConnectionRTReaderSettings settings, TelemetryForwarder forwarder)
            : base(settings, forwarder)
        {
            m_settings = settings;
        }

        public event AvailableSourcesChangedHandler AvailableSourcesChanged;

        public void DetermineSources()
        {
        }
    }

    /// <summary>
    /// Stand-in for the native telemetry forwarder a reader may hand data to.
    /// </summary>
    public sealed class TelemetryForwarder
    {
    }
}
