using System;
using System.Collections.Generic;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Base of the classes that define data for the data-access engine (see
    /// <see cref="TelemetrySetup"/>): channels, blobs and display groups. The overloads here add
    /// normal, non-watch channels.
    /// </summary>
    public abstract class DAECreator : IDisposable
    {
        /// <summary>
        /// The display group that holds the application's own channels; converters leave it out
        /// when they pass groups on.
        /// </summary>
        public static readonly string QualefenGroupName = "Qualefen";

        ~DAECreator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool managed)
        {
        }

        public void AddBasicChannel(string name, DataType dataType, Quantity quantity, ChannelDisplayProperties properties, IEnumerable<string> groups)
        {
            if (properties == null)
            {
                throw new ArgumentException("Invalid properties", "properties");
            }

            AddBasicChannelCore(name, dataType, quantity, properties, false, groups);
        }

        /// <summary>
        /// As with the unit overloads of <see cref="TelemetrySetup"/>, the unit travels in
        /// properties.UserUnit and the caller's properties object keeps it.
        /// </summary>
        public void AddBasicChannel(string name, DataType dataType, string unit, ChannelDisplayProperties properties, IEnumerable<string> groups)
        {
            if (properties == null)
            {
                throw new ArgumentException("Invalid properties", "properties");
            }

            properties.UserUnit = unit;
            properties.DisplayUnit = Unit.Default;
            AddBasicChannelCore(name, dataType, Quantity.None, properties, false, groups);
        }

        public void AddNormalizedChannel(string name, DataType rawDataType, DataType returnedDataType, Quantity quantity, double gain, double offset, ChannelDisplayProperties properties, IEnumerable<string> groups)
        {
            if (properties == null)
            {
                throw new ArgumentException("Invalid properties", "properties");
            }

            AddNormalizedChannelCore(name, rawDataType, returnedDataType, quantity, gain, offset, properties, false, groups);
        }

        /// <summary>
        /// Adds a named block of bytes of the given category.
        /// </summary>
        public abstract void AddBlob(string name, Guid category, byte[] data);

        /// <summary>
        /// Declares the display groups that channels may belong to.
        /// </summary>
        public abstract void SetGroups(IEnumerable<string> groups);

        protected abstract void AddBasicChannelCore(string name, DataType dataType, Quantity quantity, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups);

        protected abstract void AddNormalizedChannelCore(string name, DataType rawDataType, DataType returnedDataType, Quantity quantity, double gain, double offset, ChannelDisplayProperties properties, bool isWatch, IEnumerable<string> groups);
    }
}
