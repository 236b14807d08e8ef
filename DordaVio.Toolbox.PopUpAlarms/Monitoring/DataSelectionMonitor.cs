using System;
using System.Collections.ObjectModel;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.PopUpAlarms.Monitoring
{
    /// <summary>
    /// Monitors changes to a <see cref="DataSelection"/>.
    /// </summary>
    internal class DataSelectionMonitor
        : IDisposable
    {
        /// <summary>
        /// The channel list and the outings list belong to the caller; this monitor only adds to
        /// and removes from them and never replaces them.
        /// </summary>
        private readonly ObservableCollection<ChannelDefinition> m_channels;
        private readonly ObservableCollection<OutingMonitor> m_outings;
        private readonly TaskMonitor m_parent;
        /// <summary>
        /// Holds at most one outing monitor, the one built for the selection's current outing; null
        /// when the selection has no outing.
        /// </summary>
        private OutingMonitor m_outing;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSelectionMonitor"/> class.
        /// </summary>
        /// <param name="channels">The collection of channels monitored during the adm linking session.</param>
        /// <param name="outings">The collection of current running outings.</param>
        /// <param name="parent">The parent <see cref="TaskMonitor"/>.</param>
        /// <param name="dataSelection">The data selection.</param>
        public DataSelectionMonitor(ObservableCollection<ChannelDefinition> channels, ObservableCollection<OutingMonitor> outings, TaskMonitor parent, DataSelection dataSelection)
        {
            if (channels == null)
            {
                throw new ArgumentNullException("channels");
            }
            if (outings == null)
            {
                throw new ArgumentNullException("outings");
            }
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (dataSelection == null)
            {
                throw new ArgumentNullException("dataSelection");
            }
            m_channels = channels;
            m_outings = outings;
            m_parent = parent;
            // Handlers are attached before AddOuting so a change raised while the outing monitor
            // is being built is not lost.
            DataSelection = dataSelection;
            DataSelection.EnableRealTimePopUpAlarmsChanged += new EventHandler(DataSelection_EnableRealTimePopUpAlarmsChanged);
            DataSelection.OutingChanged += new EventHandler(DataSelection_OutingChanged);
            DataSelection.Terminating += new EventHandler(DataSelection_Terminating);
            // Builds the outing monitor right away, so a selection that already has an outing is
            // tracked without waiting for an event.
            AddOuting();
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
            if (disposing)
            {
                // The outing monitor is removed while DataSelection is still set, because later
                // teardown depends on it and it is cleared below.
                RemoveOuting();
                if (DataSelection != null)
                {
                    DataSelection.EnableRealTimePopUpAlarmsChanged -= new EventHandler(DataSelection_EnableRealTimePopUpAlarmsChanged);
                    DataSelection.OutingChanged -= new EventHandler(DataSelection_OutingChanged);
                    DataSelection.Terminating -= new EventHandler(DataSelection_Terminating);
                    // A null DataSelection marks this monitor as disposed, and the null check
                    // above makes a second Dispose harmless.
                    DataSelection = null;
                }
            }
        }

        /// <summary>
        /// Gets the data selection.
        /// </summary>
        /// <value class="property-description">The data selection.</value>
        /// <remarks>
        /// If <see cref="P:DataSelection" /> is <c>null</c>, the class has been disposed.
        /// </remarks>
        public DataSelection DataSelection { get; private set; }

        /// <summary>
        /// Handles the Terminating event of the DataSelection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DataSelection_Terminating(object sender, EventArgs e)
        {
            // The parent disposes this monitor and drops it from its list, so nothing here may
            // touch DataSelection after this call.
            m_parent.RemoveDataSelection(this);
        }

        /// <summary>
        /// Handles the OutingChanged event of the DataSelection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DataSelection_OutingChanged(object sender, EventArgs e)
        {
            // Rebuilding rather than updating in place means the old outing's handlers are always
            // detached before the new outing is hooked.
            RemoveOuting();
            AddOuting();
        }

        /// <summary>
        /// Handles the EnableRealTimePopUpAlarmsChanged event of the DataSelection control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void DataSelection_EnableRealTimePopUpAlarmsChanged(object sender, EventArgs e)
        {
            // The real-time flag decides both whether channel data is hooked and whether the
            // outing is published, so the monitor has to be rebuilt.
            RemoveOuting();
            AddOuting();
        }

        /// <summary>
        /// Add the outing.
        /// </summary>
        internal void AddOuting()
        {
            var outing = DataSelection.Outing;
            if (outing != null)
            {
                bool isRealTime = DataSelection.EnableRealTimePopUpAlarms;
                // Even with real-time alarms off, a monitor is built so that status channel
                // definitions still feed the shared channel list.
                m_outing = new OutingMonitor(m_channels, this, outing, isRealTime);
                // Only real-time outings are added to the shared list that the alarm engine
                // watches.
                if (isRealTime)
                {
                    m_outings.Add(m_outing);
                }
            }
        }

        /// <summary>
        /// Removes the outing.
        /// </summary>
        internal void RemoveOuting()
        {
            if (m_outing != null)
            {
                // Removing a monitor that was never added (the non-real-time case) has no effect
                // on the collection.
                m_outings.Remove(m_outing);
                m_outing.Dispose();
                m_outing = null;
            }
        }
    }
}
