using System;
using System.Threading;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Holds a set of data for an alarm channel.
    /// </summary>
    public sealed class AlarmChannelData
    {
        private readonly QuantifiedName m_name;
        private readonly Action<QuantifiedName> m_onFinalRelease;
        private int m_refCount;
        private Channel m_channel;
        private bool m_haveValue;
        private double m_value;
        /// <summary>
        /// long.MinValue means no sample time is known, and is also used after an open-ended data
        /// region.
        /// </summary>
        private long m_time = long.MinValue; // Last sample time - channel data times are inclusive of end time because they can indicate the last sample time.
        /// <summary>
        /// Starts dirty so the first read of Value or HasValue pulls the latest sample from the
        /// channel.
        /// </summary>
        private bool m_dataDirty = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmChannelData"/> class.
        /// </summary>
        /// <param name="name">The identifying name.</param>
        /// <param name="dataSelection">The <see cref="DataSelection"/> associated with the channel.</param>
        /// <param name="onFinalRelease">The method to call when the last reference is released.</param>
        internal AlarmChannelData(QuantifiedName name, DataSelection dataSelection, Action<QuantifiedName> onFinalRelease)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (dataSelection == null)
            {
                throw new ArgumentNullException("dataSelection");
            }
            if (onFinalRelease == null)
            {
                throw new ArgumentNullException("onFinalRelease");
            }
            m_name = name;
            m_onFinalRelease = onFinalRelease;
            // The channel is taken once from the selection; after Terminating it stays null, and
            // HasValue then reports false.
            m_channel = dataSelection.GetChannel(name);
            m_channel.Terminating += new EventHandler(m_channel_Terminating);
            m_channel.DataChanged += new EventHandler<DataChangedEventArgs>(m_channel_DataChanged);
        }

        /// <summary>
        /// Increases the reference count by 1.
        /// </summary>
        internal void AddRef()
        {
            m_refCount++;
        }

        /// <summary>
        /// Decreases the reference count by 1 and releases the channel data when the reference count reaches 0.
        /// </summary>
        internal void Release()
        {
            if (m_refCount == 0)
            {
                throw new NotSupportedException();
            }
            m_refCount--;
            if (m_refCount == 0)
            {
                // Unhooking before notifying the owner ensures the channel no longer calls back
                // into data that is being discarded.
                UnHook();
                m_onFinalRelease(m_name);
            }
        }

        /// <summary>
        /// Gets the most recent value of the channel.
        /// </summary>
        /// <value class="property-description">The most recent value of the channel..</value>
        public double Value
        {
            get
            {
                // The latest sample is fetched only when read, so a burst of DataChanged events
                // costs one fetch.
                UpdateToLatestSample();
                return m_value;
            }
        }

        /// <summary>
        /// Raised when the <see cref="P:Value"/> changes.
        /// </summary>
        /// <value class="event-description">The most recent value of the channel.</value>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Invokes the <see cref="ValueChanged"/> event.
        /// </summary>
        private void OnValueChanged()
        {
            // Reading the delegate once keeps it from becoming null between the check and the call
            // if a handler unsubscribes on another thread.
            EventHandler handler = Volatile.Read(ref ValueChanged);
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gets a value indicating whether samples have been received for the channel.
        /// </summary>
        /// <value class="property-description">A <see cref="Boolean"/> value which, when <c>true</c>, indicates that the channel data contains one or more samples.</value>
        public bool HasValue
        {
            get
            {
                UpdateToLatestSample();
                return m_haveValue;
            }
        }

        /// <summary>
        /// Gets the most recent sample time.
        /// </summary>
        /// <value class="property-description">The most recent sample time.</value>
        public long Time
        {
            get
            {
                // This getter does not refresh, so Time can still be long.MinValue until Value or
                // HasValue has been read.
                return m_time;
            }
        }

        /// <summary>
        /// Unhooks from the current channel.
        /// </summary>
        private void UnHook()
        {
            if (m_channel != null)
            {
                m_channel.DataChanged -= new EventHandler<DataChangedEventArgs>(m_channel_DataChanged);
                m_channel.Terminating -= new EventHandler(m_channel_Terminating);
                m_channel = null;
            }
        }

        /// <summary>
        /// Handles the Terminating event of the channel.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_channel_Terminating(object sender, EventArgs e)
        {
            UnHook();
        }

        /// <summary>
        /// Handles the DataChanged event of the channel.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="DataChangedEventArgs"/> instance containing the event data.</param>
        private void m_channel_DataChanged(object sender, DataChangedEventArgs e)
        {
            // While a refresh is pending, only regions that extend past the known time are passed
            // on; once data has been read, any change is.
            if (!m_dataDirty || e.Region.End > m_time)
            {
                if (e.Region.End < long.MaxValue)
                {
                    m_time = e.Region.End;
                }
                else
                {
                    // An open-ended region gives no usable end time, so the time is taken from the
                    // last sample on the next refresh.
                    m_time = long.MinValue;
                }
                m_dataDirty = true;
                OnValueChanged();
            }
        }

        /// <summary>
        /// Updates the current value to reflect the latest sample in the channel.
        /// </summary>
        private void UpdateToLatestSample()
        {
            if (m_dataDirty)
            {
                // Cleared before reading, so if the channel is gone or empty HasValue reports
                // false rather than a stale true.
                m_dataDirty = false;
                m_haveValue = false;
                if (m_channel != null && m_channel.Data != null)
                {
                    int count = m_channel.Data.Count;
                    if (count > 0)
                    {
                        // Only the last block's last value is used, which assumes each block holds
                        // at least one value; an empty block would make index -1.
                        DataBlock db = m_channel.Data[count - 1];
                        int index = db.Values.Count - 1;
                        m_value = db.Values[index];
                        // A known region end takes priority over the sample's own time; the sample
                        // time is used only when no end time is known.
                        if (m_time == long.MinValue)
                        {
                            m_time = db.Times[index];
                        }
                        m_haveValue = true;
                    }
                }
            }
        }
    }
}
