/*
 * Wraps one data selection for the colour display and mirrors its colour, outing caption,
 * real-time flag, pause state and times into local fields, raising a change event for pause,
 * real-time, start time and end time. The constructor subscribes to the selection's events and the
 * handler's pause event, copies the current values, then runs the outing logic. That logic
 * attaches to the selection's current outing and, only for a real-time selection, to the outing's
 * lap markers. Start time follows the selection's own times, while end time comes only from the
 * lap-marker event. Dispose, or the selection terminating, detaches outing handlers before
 * selection handlers and clears both references.
 */
using System;
using System.Drawing;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.Colour
{
    public class DataSelectionItem
    {
        /// <summary>
        /// Not readonly because CleanupDataSelection sets it to null, after also removing every
        /// handler that reads it.
        /// </summary>
        private DataSelection m_dataSelection;
        private readonly DataSelectionItemHandler m_dataSelectionItemHandler;
        private bool m_isPaused = false;
        private bool m_isRealTime = false;
        private long m_startTime = 0;
        private long m_endTime = 0;
        /// <summary>
        /// Held separately from the selection so the handlers of the previous outing can still be
        /// removed after the selection has switched to a new outing.
        /// </summary>
        private Outing m_outing;
        /// <summary>
        /// Lazily built caption cache; null marks it stale, and both caption and outing changes
        /// reset it to null.
        /// </summary>
        private string m_outingCaption;
        private Color m_colour;

        /// <summary>
        /// m_isRealTime is copied before OnOutingChanged runs, so the IsRealTime setter there sees
        /// no change and raises nothing. OnOutingChanged then hooks the outing and seeds StartTime
        /// and, for a real-time selection, EndTime.
        /// </summary>
        public DataSelectionItem(DataSelection dataSelection, DataSelectionItemHandler dataSelectionItemHandler)
        {
            m_dataSelection = dataSelection;
            m_dataSelection.Terminating += m_dataSelection_Terminating;
            m_dataSelection.CaptionChanged += m_dataSelection_CaptionChanged;
            m_dataSelection.ColorChanged += m_dataSelection_ColorChanged;
            m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;
            m_dataSelection.OutingChanged += m_dataSelection_OutingChanged;
            m_dataSelectionItemHandler = dataSelectionItemHandler;
            m_dataSelectionItemHandler.IsPausedChanged += m_dataSelectionItemHandler_IsPausedChanged;
            m_isPaused = m_dataSelectionItemHandler.IsPaused;
            m_colour = m_dataSelection.Color;
            m_isRealTime = m_dataSelection.RealTime;
            OnOutingChanged();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path does any work. The handler's pause event is removed first, then
        /// the outing and the selection are detached in the same order as on termination.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_dataSelectionItemHandler != null)
                {
                    m_dataSelectionItemHandler.IsPausedChanged -= m_dataSelectionItemHandler_IsPausedChanged;
                }
                CleanupOuting();
                CleanupDataSelection();
            }
        }

        public DataSelection DataSelection
        {
            get { return m_dataSelection; }
        }

        public string OutingCaption
        {
            get
            {
                // After a caption or outing change the cache is null, so the next read fetches the
                // current caption. With no selection or no outing an empty string is cached, and
                // it is kept until the next caption or outing change.
                if (m_outingCaption == null)
                {
                    m_outingCaption = m_dataSelection?.Outing?.Caption ?? string.Empty;
                }
                return m_outingCaption;
            }
        }

        public Color Colour
        {
            get
            {
                return m_colour;
            }
        }

        public event EventHandler IsPausedChanged;
        public bool IsPaused
        {
            get { return m_isPaused; }
            // This private setter and the ones below raise their event only on an actual change,
            // so assigning the same value again is silent.
            private set
            {
                if (m_isPaused != value)
                {
                    m_isPaused = value;
                    IsPausedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler IsRealTimeChanged;
        public bool IsRealTime
        {
            get { return m_isRealTime; }
            private set
            {
                if (m_isRealTime != value)
                {
                    m_isRealTime = value;
                    IsRealTimeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler StartTimeChanged;
        public long StartTime
        {
            get { return m_startTime; }
            private set
            {
                if (m_startTime != value)
                {
                    m_startTime = value;
                    StartTimeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler EndTimeChanged;
        public long EndTime
        {
            get { return m_endTime; }
            private set
            {
                if (m_endTime != value)
                {
                    m_endTime = value;
                    EndTimeChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        void m_dataSelectionItemHandler_IsPausedChanged(object sender, EventArgs e)
        {
            IsPaused = m_dataSelectionItemHandler.IsPaused;
        }

        /// <summary>
        /// The outing is detached first because CleanupOuting needs both m_outing and the real-time
        /// flag. The item stays in its handler's list, and its pause subscription is removed only
        /// by Dispose.
        /// </summary>
        void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            CleanupOuting();
            CleanupDataSelection();
        }

        /// <summary>
        /// Only invalidates the cache, and no event is raised; the next OutingCaption read rebuilds
        /// it.
        /// </summary>
        void m_dataSelection_CaptionChanged(object sender, EventArgs e)
        {
            m_outingCaption = null;
        }

        /// <summary>
        /// The colour is refreshed without raising any change notification.
        /// </summary>
        void m_dataSelection_ColorChanged(object sender, EventArgs e)
        {
            m_colour = m_dataSelection.Color;
        }

        void m_dataSelection_TimesChanged(object sender, EventArgs e)
        {
            OnDataSelectionTimesChanged();
        }

        /// <summary>
        /// Only StartTime is taken from the selection; EndTime is set solely by the lap-marker
        /// handler.
        /// </summary>
        private void OnDataSelectionTimesChanged()
        {
            StartTime = m_dataSelection.StartTime;
        }

        void m_dataSelection_OutingChanged(object sender, EventArgs e)
        {
            OnOutingChanged();
        }

        /// <summary>
        /// CleanupOuting runs while m_isRealTime still holds the old flag, so it removes the
        /// lap-marker handler only if one was added. The updated flag then decides whether the new
        /// outing's lap markers are hooked. The handler is called once directly, so EndTime is set
        /// without waiting for a change, and StartTime is read again last.
        /// </summary>
        private void OnOutingChanged()
        {
            m_outingCaption = null;
            CleanupOuting();
            IsRealTime = m_dataSelection.RealTime;
            m_outing = m_dataSelection.Outing;
            if (m_outing != null)
            {
                m_outing.Terminating += m_outing_Terminating;
                if (m_isRealTime)
                {
                    m_outing.LapMarkers.OutingTimesChanged += m_outing_LapMarkers_OutingTimesChanged;
                    m_outing_LapMarkers_OutingTimesChanged(null, new TimesChangedEventArgsHelper().GetTimesChangedEventArgs(m_outing.LapMarkers.OutingStartTime, m_outing.LapMarkers.OutingEndTime));
                }
            }
            OnDataSelectionTimesChanged();
        }

        /// <summary>
        /// The real-time check matches HookupTask's rule that lap-marker handlers are added only
        /// for real-time outings. A second call does nothing because m_outing is cleared.
        /// </summary>
        private void CleanupOuting()
        {
            if (m_outing != null)
            {
                if (m_isRealTime)
                {
                    m_outing.LapMarkers.OutingTimesChanged -= m_outing_LapMarkers_OutingTimesChanged;
                }
                m_outing.Terminating -= m_outing_Terminating;
                m_outing = null;
            }
        }

        private void CleanupDataSelection()
        {
            if (m_dataSelection != null)
            {
                m_dataSelection.Terminating -= m_dataSelection_Terminating;
                m_dataSelection.CaptionChanged -= m_dataSelection_CaptionChanged;
                m_dataSelection.ColorChanged -= m_dataSelection_ColorChanged;
                m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
                m_dataSelection.OutingChanged -= m_dataSelection_OutingChanged;
                m_dataSelection = null;
            }
        }

        /// <summary>
        /// Drops only the outing; the selection stays hooked, so a later OutingChanged can attach a
        /// new outing.
        /// </summary>
        void m_outing_Terminating(object sender, EventArgs e)
        {
            CleanupOuting();
        }

        /// <summary>
        /// Only the end of the region is used; its start is ignored.
        /// </summary>
        void m_outing_LapMarkers_OutingTimesChanged(object sender, TimesChangedEventArgs e)
        {
            EndTime = e.Region.End;
        }
    }
}
