// Stand-in for the native half of TelemetrySetup in DordaVio.DataAccess (compiled into that assembly,
// see DordaVio.DataAccess's project file). The native setup record is lost; the stand-in keeps the channel names in
// the order they were added, which is what a provider numbers its channels by.
using System;
using System.Collections.Generic;
using DordaVio.Calibration;

namespace DordaVio.DataAccess
{
    public sealed partial class TelemetrySetup
    {
        private readonly List<string> m_channelNames = new List<string>();

        /// <summary>
        /// The names of the channels added so far, in order.
        /// </summary>
        internal IList<string> ChannelNames => m_channelNames;

        private void Initialize()
        {
        }

        private void DisposeUnmanaged()
        {
            m_channelNames.Clear();
        }

        protected override void AddBasicChannelCore(string name, DataType dataType, Quantity quantity, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups)
        {
            m_channelNames.Add(name);
        }

        protected override void AddNormalizedChannelCore(string name, DataType rawDataType, DataType returnedDataType, Quantity quantity, double gain, double offset, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups)
        {
            m_channelNames.Add(name);
        }

        private void AddMathChannelCore(string name, DataType dataType, Quantity quantity, PcodeRecord pcode, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups)
        {
            m_channelNames.Add(name);
        }

        public override void AddBlob(string name, Guid category, byte[] data)
        {
        }

        public override void SetGroups(IEnumerable<string> groups)
        {
        }
    }
}
