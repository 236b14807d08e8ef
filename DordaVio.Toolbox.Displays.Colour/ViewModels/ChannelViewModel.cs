using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.Colour.ViewModels
{
    /// <summary>
    /// Viewmodel for a channel
    /// </summary>
    public class ChannelViewModel : IDisposable, INotifyPropertyChanged
    {
        private Channel m_channel;
        private QuantifiedName m_channelName;
        private DataSelectionItem m_dataSelectionItem;
        private DataSelection m_dataSelection;
        private long m_cursorTime;
        /// <summary>
        /// The time of the last read. Together with a nonzero m_value it lets UpdateValue skip the
        /// channel lookup. A new channel or a change of its data sets it to long.MinValue so the
        /// next update reads the channel again.
        /// </summary>
        private long m_lastCursorTime;
        private uint m_value;

        /// <summary>
        /// Constructs a ChannelViewModel
        /// </summary>
        /// <param name="dataSelectionItem">the data selection the channel belongs to</param>
        /// <param name="channelName">the name of the channel</param>
        public ChannelViewModel(DataSelectionItem dataSelectionItem, QuantifiedName channelName)
        {
            // Only the constructor rejects null. The setter accepts null and then leaves Channel
            // null.
            if(dataSelectionItem == null) { throw new ArgumentNullException("dataSelectionItem"); }
            
            m_channelName = channelName;
            DataSelectionItem = dataSelectionItem;
        }

        /// <summary>
        /// Dispose of this object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Only event subscriptions are released here, so channel and data selection events
            // stop reaching this object.
            if(disposing)
            {
                CleanUpDataSelection();
                Channel = null;
            }
        }

        /// <summary>
        /// The name of the channel
        /// </summary>
        public string Name
        {
            get { return m_channelName.Name; }
        }

        /// <summary>
        /// The data selection the channel belongs to
        /// </summary>
        public DataSelectionItem DataSelectionItem
        {
            get { return m_dataSelectionItem; }

            set
            {
                if(m_dataSelectionItem != value)
                {
                    // The old channel and data selection are unhooked before the field changes, so
                    // no handler is left on objects this viewmodel no longer uses.
                    Channel = null;
                    CleanUpDataSelection();

                    m_dataSelectionItem = value;

                    if(m_dataSelectionItem != null)
                    {
                        m_dataSelection = m_dataSelectionItem.DataSelection;
                        m_dataSelection.Terminating += this.m_dataSelection_Terminating;

                        // The channel is looked up by name in the new selection. The Channel
                        // setter subscribes to its events.
                        Channel = m_dataSelection.GetChannel(m_channelName);
                    }
                }
            }
        }

        /// <summary>
        /// The name of the data selection the channel belongs to
        /// </summary>
        public string DataSelectionName
        {
            // Null when there is no data selection item.
            get { return m_dataSelectionItem?.OutingCaption; }
        }

        /// <summary>
        /// The value of the channel at the last time the time was set using UpdateCursorTime
        /// </summary>
        public uint Value
        {
            get { return m_value; }

            private set
            {
                if(m_value != value)
                {
                    m_value = value;
                    OnPropertyChanged("Value");
                }
            }
        }

        /// <summary>
        /// The underlying channel of this viewmodel
        /// </summary>
        public Channel Channel
        {
            get { return m_channel; }

            private set
            {
                if(m_channel != value)
                {
                    // Handlers come off the old channel before the new one is stored, so each
                    // channel carries at most one pair of handlers from this object.
                    if(m_channel != null)
                    {
                        m_channel.DataChanged -= this.m_channel_DataChanged;
                        m_channel.Terminating -= this.m_channel_Terminating;
                    }

                    m_channel = value;
                    m_lastCursorTime = long.MinValue;

                    if(m_channel != null)
                    {
                        m_channel.Terminating += this.m_channel_Terminating;
                        m_channel.DataChanged += this.m_channel_DataChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Notify when the channel's data has been changed
        /// </summary>
        public event EventHandler ChannelDataChanged;

        /// <summary>
        /// Update the viewmodel based on a new cursor time
        /// </summary>
        /// <param name="cursorTime">the new cursor time</param>
        public void UpdateCursorTime(long cursorTime)
        {
            m_cursorTime = cursorTime;
            UpdateValue();
        }

        private void UpdateValue()
        {
            // The channel is read again only when the value is zero or the cursor time differs
            // from the last read, so a nonzero value at an unchanged time is kept without another
            // lookup.
            if(m_value == 0 || m_cursorTime != m_lastCursorTime)
            {
                double value = double.NaN;

                // The fallback runs only when the channel exists and is Available but has no
                // sample exactly at the cursor. With no channel, or one not Available, value stays
                // NaN.
                if(m_channel != null && m_channel.State == DataState.Available && !m_channel.GetValueAtTime(m_cursorTime, ref value))
                {
                    // A copy is passed so GetPreviousValue cannot move the stored cursor time.
                    // GetNextValue gets the field itself by ref, so any time it writes back
                    // becomes m_cursorTime and then m_lastCursorTime.
                    long time = m_cursorTime;

                    // The previous sample is preferred and the next one is tried only when there
                    // is none before. When neither exists the result is NaN.
                    if(!m_channel.GetPreviousValue(ref time, ref value) && !m_channel.GetNextValue(ref m_cursorTime, ref value))
                    {
                        value = double.NaN;
                    }
                }

                m_lastCursorTime = m_cursorTime;
                // The sample is truncated to a 32-bit colour value, which the cell template turns
                // into a brush.
                Value = (uint)value;
            }
        }

        private void m_channel_DataChanged(object sender, EventArgs e)
        {
            m_lastCursorTime = long.MinValue;
            // This object is raised as the sender so listeners can tell which cell's data changed.
            ChannelDataChanged?.Invoke(this, EventArgs.Empty);
        }

        private void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            // Only the selection subscription is dropped here. The channel has its own Terminating
            // handler.
            CleanUpDataSelection();
        }

        private void m_channel_Terminating(object sender, EventArgs e)
        {
            Channel = null;
        }

        private void CleanUpDataSelection()
        {
            if(m_dataSelection != null)
            {
                m_dataSelection.Terminating -= this.m_dataSelection_Terminating;
                m_dataSelection = null;
            }
        }

        /// <summary>
        /// Property changed event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Method to inform listeners of <see cref="PropertyChanged"/> event handlers of property change.
        /// The name of the property to be reported is obtained from the Property name through the <see cref="CallerMemberNameAttribute"/> attribute.
        /// </summary>
        /// <param name="propertyName">The property name. Defaults to the name of the calling property.</param>
        protected void OnPropertyChanged([CallerMemberName]string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
