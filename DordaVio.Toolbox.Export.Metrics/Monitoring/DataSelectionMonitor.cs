/*
 * Watches one data selection for a TaskMonitor and reduces its changes to a few events: outing
 * change, termination, changes to named event sets, lap marker readiness and outing number change.
 * Named event sets are watched only on request through HookupEvent and UnhookEvent. The
 * m_notifiedLapMarkers flag controls the lap marker notification and is re-armed on each outing
 * change. Dispose removes every subscription and sets DataSelection to null, and later calls check
 * for that null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DordaVio.Toolbox.Export.Metrics.Monitoring
{
    /// <summary>
    /// Monitor for a data selection.
    /// </summary>
    public sealed class DataSelectionMonitor
        : IDisposable
    {
        #region Construction and Disposal

        /// <summary>
        /// Instantiates a new DataSelectionMonitor instance.
        /// </summary>
        /// <param name="parent">
        /// The parent task monitor.
        /// </param>
        /// <param name="dataSelection">
        /// The data selection being monitored.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="parent"/> is null.
        /// </exception>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="dataSelection"/> is null.
        /// </exception>
        internal DataSelectionMonitor(TaskMonitor parent, DordaVio.DataAnalysis.DataSelection dataSelection)
        {
            if (ReferenceEquals(parent, null))
            {
                throw new ArgumentNullException(nameof(parent));
            }

            if (ReferenceEquals(dataSelection, null))
            {
                throw new ArgumentNullException(nameof(dataSelection));
            }

            m_parent = parent;
            DataSelection = dataSelection;
            DataSelection.TimeRegionsChanged += DataSelection_TimeRegionsChanged;
            DataSelection.OutingChanged += DataSelection_OutingChanged;
            // This subscription keeps the cached outing number current; see UpdateOutingNumber.
            DataSelection.OutingProperties.PropertiesChanged += DataSelection_OutingProperties_PropertiesChanged;
            DataSelection.Terminating += DataSelection_Terminating;

            // The LapMarkers object is held separately so its handlers can be removed and the
            // field cleared independently when the markers terminate.
            m_lapMarkers = DataSelection.LapMarkers;
            m_lapMarkers.MarkersChanged += m_lapMarkers_MarkersChanged;
            m_lapMarkers.Terminating += m_lapMarkers_Terminating;

            // This records the starting outing number silently, because m_outingNumber is still
            // int.MinValue at this point.
            UpdateOutingNumber();
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A null DataSelection means the monitor is already disposed, so a second Dispose
                // does nothing.
                if (!ReferenceEquals(DataSelection, null))
                {
                    // Every hooked event set is unsubscribed here, so event handlers cannot
                    // outlive the monitor.
                    foreach (var eventSet in m_triggerEvents)
                    {
                        eventSet.DataChanged -= eventSet_DataChanged;
                        eventSet.Terminating -= eventSet_Terminating;
                    }
                    m_triggerEvents.Clear();

                    // The field may already be null if the markers raised Terminating earlier.
                    if (!ReferenceEquals(m_lapMarkers, null))
                    {
                        m_lapMarkers.MarkersChanged -= m_lapMarkers_MarkersChanged;
                        m_lapMarkers.Terminating -= m_lapMarkers_Terminating;
                        m_lapMarkers = null;
                    }

                    DataSelection.TimeRegionsChanged -= DataSelection_TimeRegionsChanged;
                    DataSelection.OutingChanged -= DataSelection_OutingChanged;
                    DataSelection.OutingProperties.PropertiesChanged -= DataSelection_OutingProperties_PropertiesChanged;
                    DataSelection.Terminating -= DataSelection_Terminating;
                    DataSelection = null;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the data selection being monitored.
        /// </summary>
        public DordaVio.DataAnalysis.DataSelection DataSelection { get; private set; }

        #endregion

        #region Events

        /// <summary>
        /// Raised when the outing is changed.
        /// </summary>
        public event EventHandler OutingChanged;
        /// <summary>
        /// Raised when the data selection is terminating.
        /// </summary>
        public event EventHandler Terminating;
        /// <summary>
        /// Raised when events are changed.
        /// </summary>
        public event EventHandler<EventsChangedEventArgs> EventsChanged;
        /// <summary>
        /// Raised when the lap markers are changed.
        /// </summary>
        public event EventHandler LapMarkersChanged;
        /// <summary>
        /// Raised when the outing number is changed.
        /// </summary>
        public event EventHandler OutingNumberChanged;

        #endregion

        #region Event Monitoring

        /// <summary>
        /// Holds the event sets currently subscribed, at most one per name.
        /// </summary>
        private readonly List<DordaVio.DataAnalysis.EventSet> m_triggerEvents = new List<DordaVio.DataAnalysis.EventSet>();

        /// <summary>
        /// Subscribes to the named event set unless one with that name is already held. After
        /// disposal it does nothing.
        /// </summary>
        internal void HookupEvent(string name)
        {
            if (!ReferenceEquals(DataSelection, null))
            {
                if (!m_triggerEvents.Any(t => t.Name == name))
                {
                    var eventSet = DataSelection.GetEvents(name);
                    eventSet.DataChanged += eventSet_DataChanged;
                    eventSet.Terminating += eventSet_Terminating;
                    m_triggerEvents.Add(eventSet);
                }
            }
        }

        /// <summary>
        /// Finds the event set by name; HookupEvent keeps names unique, so SingleOrDefault finds at
        /// most one. An unknown name is ignored.
        /// </summary>
        internal void UnhookEvent(string name)
        {
            var eventSet = m_triggerEvents.SingleOrDefault(t => t.Name == name);
            if (!ReferenceEquals(eventSet, null))
            {
                m_triggerEvents.Remove(eventSet);
                eventSet.DataChanged -= eventSet_DataChanged;
                eventSet.Terminating -= eventSet_Terminating;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Clearing the flag means the new outing gets no LapMarkersChanged until it has time
        /// regions again.
        /// </summary>
        private void DataSelection_OutingChanged(object sender, EventArgs e)
        {
            m_notifiedLapMarkers = false;
            OutingChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribers hear Terminating before the parent removes and disposes this monitor, so
        /// DataSelection is still set while they handle it.
        /// </summary>
        private void DataSelection_Terminating(object sender, EventArgs e)
        {
            Terminating?.Invoke(this, EventArgs.Empty);
            m_parent.RemoveDataSelection(this);
        }

        /// <summary>
        /// Once notified, every marker change is passed on. Before that, a change is passed on only
        /// if both the markers and the time regions are non-empty, and that sets the flag. For
        /// example, markers that arrive while TimeRegions is empty are ignored, and the later
        /// TimeRegionsChanged raises the event instead.
        /// </summary>
        private void m_lapMarkers_MarkersChanged(object sender, EventArgs e)
        {
            if (m_notifiedLapMarkers ||
                (m_lapMarkers.Any() && DataSelection.TimeRegions.Any()))
            {
                m_notifiedLapMarkers = true;
                LapMarkersChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The null check covers repeated calls. After this, marker changes are no longer passed on
        /// and Dispose skips the markers.
        /// </summary>
        private void m_lapMarkers_Terminating(object sender, EventArgs e)
        {
            if (!ReferenceEquals(m_lapMarkers, null))
            {
                m_lapMarkers.MarkersChanged -= m_lapMarkers_MarkersChanged;
                m_lapMarkers.Terminating -= m_lapMarkers_Terminating;
                m_lapMarkers = null;
            }
        }

        /// <summary>
        /// Raises the first notification for the current outing as soon as any time region exists.
        /// Later region changes stay silent until the flag is cleared again.
        /// </summary>
        private void DataSelection_TimeRegionsChanged(object sender, EventArgs e)
        {
            if (!m_notifiedLapMarkers && DataSelection.TimeRegions.Any())
            {
                m_notifiedLapMarkers = true;
                LapMarkersChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private void DataSelection_OutingProperties_PropertiesChanged(object sender, EventArgs e)
        {
            UpdateOutingNumber();
        }

        /// <summary>
        /// Reads the Number outing property and does nothing if it is absent. A value that
        /// Convert.ToInt32 rejects with FormatException becomes int.MinValue. The event fires only
        /// when a known number changes: MinValue to 3 is silent, 3 to 4 raises it, 4 to an
        /// unparsable value raises it, and the next number after that is silent again.
        /// </summary>
        private void UpdateOutingNumber()
        {
            if (DataSelection.OutingProperties.TryGetValue(DordaVio.DataAnalysis.StandardOutingProperty.Number, out object value))
            {
                int outingNumber = int.MinValue;
                try
                {
                    outingNumber = Convert.ToInt32(value);
                }
                catch (FormatException)
                {
                }
                if (outingNumber != m_outingNumber)
                {
                    bool notify = m_outingNumber != int.MinValue;
                    m_outingNumber = outingNumber;
                    if (notify)
                    {
                        OutingNumberChanged?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Changes whose region is TimeRegion.EntireOuting are not passed on. Any other region
        /// raises EventsChanged carrying the event set's name.
        /// </summary>
        private void eventSet_DataChanged(object sender, DordaVio.DataAnalysis.DataChangedEventArgs e)
        {
            var eventSet = (DordaVio.DataAnalysis.EventSet)sender;
            var data = eventSet.Data;
            if (e.Region != DordaVio.DataAnalysis.TimeRegion.EntireOuting)
            {
                EventsChanged?.Invoke(this, new EventsChangedEventArgs(eventSet.Name));
            }
        }

        /// <summary>
        /// An event set that is terminating is removed by its name through UnhookEvent.
        /// </summary>
        private void eventSet_Terminating(object sender, EventArgs e)
        {
            var eventSet = (DordaVio.DataAnalysis.EventSet)sender;
            UnhookEvent(eventSet.Name);
        }

        #endregion

        #region Private fields

        private readonly TaskMonitor m_parent;
        /// <summary>
        /// Becomes null once the markers terminate or the monitor is disposed.
        /// </summary>
        private DordaVio.DataAnalysis.LapMarkers m_lapMarkers = null;
        /// <summary>
        /// True once LapMarkersChanged has been raised for the current outing.
        /// </summary>
        private bool m_notifiedLapMarkers = false;
        /// <summary>
        /// int.MinValue stands for no known outing number.
        /// </summary>
        private int m_outingNumber = int.MinValue;

        #endregion
    }

    /// <summary>
    /// Event arguments for the 
    /// <see cref="DataSelectionMonitor.EventsChanged"/> event.
    /// </summary>
    public class EventsChangedEventArgs
        : EventArgs
    {
        internal EventsChangedEventArgs(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The name of the event set that was changed.
        /// </summary>
        public string Name { get; }
    }
}
