/*
 * Carries a channel's name, stored data type, quantity, display properties and display groups,
 * taking each value from the constructor unchecked, so nulls pass through.
 */
using System.Collections.Generic;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Describes one channel of a data set as a reader reports it.
    /// </summary>
    public sealed class ChannelInfo
    {
        public ChannelInfo(string name, DataType pdsDataType, Quantity quantity, ChannelDisplayProperties displayProperties, IEnumerable<string> groups)
        {
            Name = name;
            PdsDataType = pdsDataType;
            Quantity = quantity;
            DisplayProperties = displayProperties;
            // The caller's sequence itself is kept, so a lazy query runs again on each enumeration
            // of Groups.
            Groups = groups;
        }

        public string Name { get; }

        public DataType PdsDataType { get; }

        public Quantity Quantity { get; }

        public ChannelDisplayProperties DisplayProperties { get; }

        public IEnumerable<string> Groups { get; }
    }
}
