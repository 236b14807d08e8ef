/*
 * Exposes the lap markers of a data selection's current outing through a stable object, swapping
 * the inner collection when the outing changes and re-raising its events. The Subscribe and
 * Unsubscribe overrides keep a connection count, and handlers on the data selection and the inner
 * markers are attached only while that count is above zero. Every property returns zero when there
 * is no inner collection, while the indexer throws. When the outing changes or the inner markers
 * terminate, listeners receive a markers-changed event and both time-changed events for the entire
 * outing so they can reload.
 */
using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration
{
    sealed class LapMarkersProxy : LapMarkers
    {
        private DataSelection m_ds;
        /// <summary>
        /// The two flags guard each attach and detach, so handlers are never added twice or removed
        /// when absent.
        /// </summary>
        private bool m_dsSubscribed;
        private LapMarkers m_lapMarkers;
        private bool m_lapMarkersSubscribed;
        /// <summary>
        /// Number of Subscribe calls not yet matched by Unsubscribe.
        /// </summary>
        private int m_nConnections;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ds">A <see cref="DataSelection"/></param>
        public LapMarkersProxy(DataSelection ds)
        {
            m_ds = ds;
            // The count is still 0 here, so this only stores the current outing's markers without
            // attaching handlers.
            GetLapMarkers();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                ClearLapMarkers();
                UnsubscribeFromDataSelection();
                m_ds = null;
            }
        }

        ~LapMarkersProxy()
        {
            // With false, Dispose(bool) only calls the base and skips every unsubscribe step.
            Dispose(false);
        }

        /// <summary>
        /// Gets the total number of lap markers, including pit markers, start / finish markers
        /// and the switch lap marker.
        /// </summary>
        public override int Count
        {
            get
            {
                int count = 0;
                
                // Zero when the selection has no outing, the outing has no markers, or the data
                // selection has terminated.
                if (m_lapMarkers != null)
                {
                    count = m_lapMarkers.Count;
                }

                return count;
            }
        }

        /// <summary>
        /// Gets a <see cref="LapMarker"/> in the lap markers collection by its zero based index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public override LapMarker this[int index]
        {
            get
            {
                if (m_lapMarkers == null)
                {
                    // Thrown for every index, including 0, when no markers are available; Count
                    // reports 0 in that case.
                    throw new IndexOutOfRangeException();
                }

                return m_lapMarkers[index];
            }
        }

        /// <summary>
        /// Gets the distance correction applied when recording the outing i.e. the difference (in
        /// meters) between the timed and channel distances.
        /// </summary>
        public override double ShiftedDistance
        {
            get
            {
                double shiftedDistance = 0.0;
                
                if (m_lapMarkers != null)
                {
                    shiftedDistance = m_lapMarkers.ShiftedDistance;
                }

                return shiftedDistance;
            }
        }

        public override long OutingStartTime
        {
            get
            {
                long time = 0;
                if (m_lapMarkers != null)
                {
                    time = m_lapMarkers.OutingStartTime;
                }

                return time;
            }
        }

        public override long OutingEndTime
        {
            get
            {
                long time = 0;
                if (m_lapMarkers != null)
                {
                    time = m_lapMarkers.OutingEndTime;
                }

                return time;
            }
        }

        public override long ChannelDataStartTime
        {
            get
            {
                long time = 0;
                if (m_lapMarkers != null)
                {
                    time = m_lapMarkers.ChannelDataStartTime;
                }

                return time;
            }
        }

        public override long ChannelDataEndTime
        {
            get
            {
                long time = 0;
                if (m_lapMarkers != null)
                {
                    time = m_lapMarkers.ChannelDataEndTime;
                }

                return time;
            }
        }

        internal void Terminate()
        {
            OnTerminating(EventArgs.Empty);
        }

        private void GetLapMarkers()
        {
            // The old collection is detached before the reference is replaced, so events from a
            // previous outing's markers stop reaching this proxy.
            ClearLapMarkers();
            if (m_ds != null)
            {
                Outing o = m_ds.Outing;
                if (o != null)
                {
                    m_lapMarkers = o.LapMarkers;
                    // Without listeners, attaching is deferred; Subscribe attaches when the first
                    // connection arrives.
                    if (m_lapMarkers != null && m_nConnections > 0)
                    {
                        SubscribeToLapMarkers();
                    }
                }
            }
        }

        private void ClearLapMarkers()
        {
            if (m_nConnections > 0)
            {
                UnsubscribeFromLapMarkers();
            }

            m_lapMarkers = null;
        }

        protected override void Subscribe()
        {
            // Example: the first Subscribe finds 0, attaches to both sources and leaves 1; a
            // second only raises the count to 2.
            if (m_nConnections == 0)
            {
                SubscribeToDataSelection();
                SubscribeToLapMarkers();
            }
            ++m_nConnections;
        }

        private void SubscribeToLapMarkers()
        {
            if (m_lapMarkers != null && !m_lapMarkersSubscribed)
            {
                m_lapMarkers.Terminating += new EventHandler(LapMarkersTerminating);
                m_lapMarkers.MarkersChanged += new EventHandler(LapMarkersMarkersChanged);
                m_lapMarkers.OutingTimesChanged += new EventHandler<TimesChangedEventArgs>(LapMarkersOutingTimesChanged);
                m_lapMarkers.ChannelDataTimesChanged += new EventHandler<TimesChangedEventArgs>(LapMarkersChannelDataTimesChanged);
                m_lapMarkersSubscribed = true;
            }
        }

        private void SubscribeToDataSelection()
        {
            if (m_ds != null && !m_dsSubscribed)
            {
                m_ds.Terminating += new EventHandler(OnDSTerminating);
                m_ds.OutingChanged += new EventHandler(OnOutingChanged);
                m_dsSubscribed = true;
            }
        }

        protected override void Unsubscribe()
        {
            // Example: from 2 the count drops to 1 and the handlers stay; from 1 it drops to 0 and
            // both sources are detached.
            --m_nConnections;
            if (m_nConnections == 0)
            {
                UnsubscribeFromLapMarkers();
                UnsubscribeFromDataSelection();
            }
        }

        private void UnsubscribeFromLapMarkers()
        {
            // The flag makes a repeated call do nothing, for example ClearLapMarkers running after
            // Unsubscribe has already detached the handlers.
            if (m_lapMarkers != null && m_lapMarkersSubscribed)
            {
                m_lapMarkers.Terminating -= new EventHandler(LapMarkersTerminating);
                m_lapMarkers.MarkersChanged -= new EventHandler(LapMarkersMarkersChanged);
                m_lapMarkers.OutingTimesChanged -= new EventHandler<TimesChangedEventArgs>(LapMarkersOutingTimesChanged);
                m_lapMarkers.ChannelDataTimesChanged -= new EventHandler<TimesChangedEventArgs>(LapMarkersChannelDataTimesChanged);
                m_lapMarkersSubscribed = false;
            }
        }
       
        private void UnsubscribeFromDataSelection()
        {
            if (m_ds != null && m_dsSubscribed)
            {
                m_ds.Terminating -= new EventHandler(OnDSTerminating);
                m_ds.OutingChanged -= new EventHandler(OnOutingChanged);
                m_dsSubscribed = false;
            }
        }

        private void LapMarkersTerminating(object sender, EventArgs e)
        {
            // With the inner collection gone the proxy now reports zeros, so listeners are told to
            // reload everything.
            ClearLapMarkers();
            OnMarkersChanged();
            OnOutingTimesChanged(new TimesChangedEventArgs(TimeRegion.EntireOuting));
            OnChannelDataTimesChanged(new TimesChangedEventArgs(TimeRegion.EntireOuting));
        }

        private void LapMarkersMarkersChanged(object sender, EventArgs e)
        {
            OnMarkersChanged();
        }

        private void LapMarkersOutingTimesChanged(object sender, TimesChangedEventArgs e)
        {
            OnOutingTimesChanged(e);
        }

        private void LapMarkersChannelDataTimesChanged(object sender, TimesChangedEventArgs e)
        {
            OnChannelDataTimesChanged(e);
        }

        private void OnDSTerminating(object sender, EventArgs e)
        {
            ClearLapMarkers();
            UnsubscribeFromDataSelection();
            // With the selection dropped, later GetLapMarkers calls leave the markers null, and a
            // later Subscribe has nothing to attach to.
            m_ds = null;
        }

        private void OnOutingChanged(object sender, EventArgs e)
        {
            // Fetching the new outing's markers first means handlers of the events below already
            // read the new values.
            GetLapMarkers();
            OnMarkersChanged();
            OnOutingTimesChanged(new TimesChangedEventArgs(TimeRegion.EntireOuting));
            OnChannelDataTimesChanged(new TimesChangedEventArgs(TimeRegion.EntireOuting));
        }
    }
}
