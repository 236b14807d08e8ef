using System;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// A reference to an <see cref="AlarmChannelData"/> instance that is implicitly created/destroyed using a reference counting mechanism.
    /// </summary>
    public sealed class AlarmChannel
        : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmChannel"/> class.
        /// </summary>
        /// <param name="channelData">The channel data.</param>
        /// <exception cref="ArgumentNullException">channelData</exception>
        internal AlarmChannel(AlarmChannelData channelData)
        {
            // Each AlarmChannel holds exactly one reference to its data; the count rises here and
            // falls once on Dispose.
            if (channelData == null)
            {
                throw new ArgumentNullException("channelData");
            }
            Data = channelData;
            Data.AddRef();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            // Clearing Data after Release means a second Dispose never releases again, which would
            // otherwise throw in AlarmChannelData.Release.
            if (disposing && Data != null)
            {
                Data.Release();
                Data = null;
            }
        }

        /// <summary>
        /// Gets the channel data.
        /// </summary>
        /// <value class="property-description">The channel data.</value>
        /// <remarks>
        /// If <see cref="P:Data" /> is <c>null</c>, the class has been disposed.
        /// </remarks>
        public AlarmChannelData Data { get; private set; }
    }
}
