/*
 * Declares read access to recorded data: names and descriptions of channels, events, blobs and
 * constants, time-bounded queries for channel data, events and split markers, overall time ranges,
 * and outing information with a change event.
 */
using System.Collections.Generic;

namespace DordaVio.DataAccess
{
    public interface IPdsReader
    {
        OutingInformation OutingInformation { get; }

        event System.EventHandler OutingInformationChanged;

        ICollection<string> GetAllGroupNames();

        ICollection<string> GetAllChannelNames();

        ICollection<ChannelInfo> GetAllChannelDescriptions();

        /// <summary>
        /// Takes a channel name and a start and end time as longs, and returns the matching data
        /// blocks as an ordered list.
        /// </summary>
        IList<ChannelDataBlock> GetInRangeData(string channelName, long startTime, long endTime);

        TimeRegion GetTimeRange();

        TimeRegion GetChannelTimeRange();

        TimeRegion GetEventTimeRange();

        // Events methods

        ICollection<string> GetAllEventNames();

        ICollection<EventInfo> GetAllEventDescriptions();

        // Events info

        IList<Event> GetInRangeEvents(string eventName, long startTime, long endTime);

        // Blobs methods below

        ICollection<string> GetAllBlobNames();

        ICollection<string> GetBlobNamesByCategory(System.ValueType category);

        Blob GetBlob(string blobName);

        ICollection<string> GetAllConstantNames();

        Constant GetConstant(string constantName);

        IList<RegionMarker> GetRegionMarkers();

        IList<SplitMarker> GetInRangeSplitMarkers(long startTime, long endTime);

        /// <summary>
        /// Returns the format records as the result and a separate support flag through the out
        /// parameter.
        /// </summary>
        IList<global::FileFormatAppRecord> GetFileFormatSupportInfo(out bool bIsSupported);
    }
}
