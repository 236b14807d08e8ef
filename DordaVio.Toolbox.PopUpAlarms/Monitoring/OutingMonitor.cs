using System;
using System.Collections.ObjectModel;
using System.Linq;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.PopUpAlarms.Monitoring
{
    /// <summary>
    /// Monitors changes to an <see cref="Outing"/>.
    /// </summary>
    public sealed class OutingMonitor
        : IDisposable
    {
        /// <summary>
        /// Fixed for the life of the monitor, because Dispose has to detach exactly the handlers
        /// the constructor attached.
        /// </summary>
        private readonly bool m_hookUpChannelData;
        private readonly ObservableCollection<ChannelDefinition> m_channels;
        private readonly DataSelectionMonitor m_parent;
        /// <summary>
        /// long.MinValue means no channel data end time has been seen yet, so the first
        /// notification can never count as a reset.
        /// </summary>
        private long m_channelDataEndTime = long.MinValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="OutingMonitor"/> class.
        /// </summary>
        /// <param name="channels">The collection of channels monitored during the ADM session.</param>
        /// <param name="parent">The parent <see cref="DataSelectionMonitor"/>.</param>
        /// <param name="outing">The outing.</param>
        /// <param name="hookUpChannelData">if set to <c>true</c> then channel data change notifications are enabled.</param>
        /// <exception cref="ArgumentNullException">
        /// channels
        /// or
        /// parent
        /// </exception>
        /// <exception cref="ArgumentException">outing</exception>
        internal OutingMonitor(ObservableCollection<ChannelDefinition> channels, DataSelectionMonitor parent, Outing outing, bool hookUpChannelData)
        {
            if (channels == null)
            {
                throw new ArgumentNullException("channels");
            }
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (outing == null)
            {
                // This throws ArgumentException, not ArgumentNullException, so callers catching by
                // type should allow for both.
                throw new ArgumentException("outing");
            }
            m_channels = channels;
            m_parent = parent;
            m_hookUpChannelData = hookUpChannelData;
            Outing = outing;
            Outing.StatusChannelDefinitionsChanged += new EventHandler(Outing_StatusChannelDefinitionsChanged);
            if (m_hookUpChannelData)
            {
                Outing.LapMarkers.ChannelDataTimesChanged += new EventHandler<TimesChangedEventArgs>(Outing_LapMarkers_ChannelDataTimesChanged);
            }
            Outing.Terminating += new EventHandler(Outing_Terminating);
            // Called once at construction to publish the definitions the outing already carries,
            // before any change event fires.
            UpdateNames();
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
            if (disposing && Outing != null)
            {
                Outing.StatusChannelDefinitionsChanged -= new EventHandler(Outing_StatusChannelDefinitionsChanged);
                if (m_hookUpChannelData)
                {
                    Outing.LapMarkers.ChannelDataTimesChanged -= new EventHandler<TimesChangedEventArgs>(Outing_LapMarkers_ChannelDataTimesChanged);
                }
                Outing.Terminating -= new EventHandler(Outing_Terminating);
                // A null Outing marks the monitor as disposed and keeps a second Dispose from
                // detaching handlers twice.
                Outing = null;
            }
        }

        /// <summary>
        /// Gets the outing.
        /// </summary>
        /// <value class="property-description">The outing.</value>
        /// <remarks>
        /// If <see cref="P:Outing" /> is <c>null</c>, the class has been disposed.
        /// </remarks>
        public Outing Outing { get; private set; }

        /// <summary>
        /// Occurs when the <see cref="P:Outing"/> is reset, e.g. connection to the DAS is lost.
        /// </summary>
        public event EventHandler OutingReset;

        /// <summary>
        /// Called when the <see cref="P:Outing"/> is reset, e.g. connection to the DAS is lost.
        /// </summary>
        private void OnOutingReset()
        {
            if (OutingReset != null)
            {
                OutingReset(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handles the StatusChannelDefinitionsChanged event of the Outing control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Outing_StatusChannelDefinitionsChanged(object sender, EventArgs e)
        {
            UpdateNames();
        }

        /// <summary>
        /// Handles the ChannelDataTimesChanged event of the LapMarkers control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="TimesChangedEventArgs"/> instance containing the event data.</param>
        private void Outing_LapMarkers_ChannelDataTimesChanged(object sender, TimesChangedEventArgs e)
        {
            // Reset detection needs a previous end time, so nothing is raised until one has been
            // recorded.
            if (m_channelDataEndTime != long.MinValue)
            {
                // If the channel data has been reset then reset the alarm engine
                if (e.Region.End < m_channelDataEndTime || e.Region.Start > m_channelDataEndTime || e.Region.End == long.MaxValue)
                {
                    OnOutingReset();
                }
            }
            // An open-ended region (long.MaxValue) is never stored, so the next comparison is
            // still made against the last finite end.
            if (e.Region.End != long.MaxValue)
            {
                m_channelDataEndTime = e.Region.End;
            }
        }

        /// <summary>
        /// Handles the Terminating event of the Outing control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void Outing_Terminating(object sender, EventArgs e)
        {
            // Goes through the parent, which removes this monitor from the shared list and
            // disposes it.
            m_parent.RemoveOuting();
        }

        /// <summary>
        /// Update the status channel names.
        /// </summary>
        private void UpdateNames()
        {
            if (Outing.StatusChannelDefinitions != null)
            {
                foreach (var kvp in Outing.StatusChannelDefinitions)
                {
                    // SingleOrDefault throws if the shared list holds two channels with the same
                    // name, so names in m_channels must stay unique.
                    var def = (from c in m_channels where c.Name == kvp.Key select c).SingleOrDefault();
                    if (def == null)
                    {
                        // New status channels are added to the collection every outing shares;
                        // entries are never removed here, even when a definition disappears.
                        m_channels.Add(new ChannelDefinition(kvp.Key, kvp.Value));
                    }
                    else
                    {
                        // Existing entries are updated in place so evaluators already subscribed
                        // to the definition see the change.
                        def.StatusChannelDefinition = kvp.Value;
                    }
                }
            }
        }
    }
}
