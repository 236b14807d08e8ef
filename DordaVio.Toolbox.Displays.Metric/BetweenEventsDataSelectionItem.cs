/*
 * Builds the list of time regions that lie between a start event and an end event inside the data
 * selection's time region. It also labels each region with its start and end times, measured from
 * the selection start and shown in the ADM's current time format and precision. SetEvents fetches
 * both event sets by name and subscribes to them, and the constructor also subscribes to the ADM's
 * format, precision and terminating events. Every change from these sources only calls
 * MarkRegionsDirty and leaves the rebuild to CalculateRegions, which overrides the base class's
 * region calculation. Dispose, which the data selection's terminating event also triggers, removes
 * all of these subscriptions.
 */
using System;
using System.Collections;
using System.Text;

using DordaVio;

namespace DordaVio.Toolbox.Displays
{
    /// <summary>
    /// Between events data selection item.
    /// </summary>
    internal class BetweenEventsDataSelectionItem : DataSelectionItem
    {
        #region Fields

        /// <summary>
        /// Event sets fetched by name from the data selection. They are null until both names are
        /// non-empty and a data selection exists, and null again after ClearEvents.
        /// </summary>
        private DataAnalysis.EventSet m_startEventSet;
        private DataAnalysis.EventSet m_endEventSet;
        /// <summary>
        /// True when the start and end names are equal, which changes how CalculateRegions steps
        /// its search time.
        /// </summary>
        private bool m_startAndEndAreSameEventSet;
        /// <summary>
        /// Source of the time format and precision. ClearADM sets it to null when the ADM
        /// terminates, and later calculations then fall back to default formatting.
        /// </summary>
        private DataAnalysis.ADM m_adm;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes an instance of the <c>BetweenEventsDataSelectionItem</c> class.
        /// </summary>
        /// <param name="dataSelection">The data selection.</param>
        /// <param name="selectedMetrics">An array containing the selected metrics.</param>
        /// <param name="startEvent">The starting event.</param>
        /// <param name="endEvent">The ending event.</param>
        public BetweenEventsDataSelectionItem(DataAnalysis.DataSelection dataSelection, DataAnalysis.QuantifiedName[] selectedMetrics, MetricDisplay parent, string startEvent, string endEvent)
            : base(dataSelection, selectedMetrics, parent)
        {
            // Runs before m_adm is assigned, because it needs only the base class's DataSelection.
            SetEvents(startEvent, endEvent);

            m_adm = dataSelection.ADM;
            // ClearADM removes these same three handlers.
            m_adm.Terminating += m_adm_Terminating;
            m_adm.TimeFormatChanged += m_adm_TimeFormatChanged;
            m_adm.TimePrecisionChanged += m_adm_TimePrecisionChanged;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Removes every subscription this item added before the base class disposes its own state.
        /// </summary>
        public override void Dispose()
        {
            ClearEvents();
            ClearADM();

            base.Dispose();
        }

        /// <summary>
        /// Sets the events.
        /// </summary>
        /// <param name="startEvent">The starting event.</param>
        /// <param name="endEvent">The ending event.</param>
        public void SetEvents(string startEvent, string endEvent)
        {
            // Drops the handlers on the previous event sets before new ones are fetched, so a
            // repeated call leaves no subscriptions on sets no longer in use.
            ClearEvents();
            GetEvents(startEvent, endEvent);
            MarkRegionsDirty();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Scans the data selection's time region for start/end event pairs and returns them with
        /// formatted start and end labels. When either event set is missing or no pair is found, it
        /// returns false with a single placeholder row.
        /// </summary>
        protected override bool CalculateRegions(out int regionCount, out string[,] names, out DataAnalysis.TimeRegion[] regions)
        {
            ArrayList primeRegions = new ArrayList();
            DataAnalysis.TimeRegion primeRegion = DataSelection.TimeRegion;

            if ((m_startEventSet != null) && (m_endEventSet != null))
            {
                long time = primeRegion.Start;

                bool bFindingEndEvent = true;

                while (bFindingEndEvent)
                {
                    // Each pass looks up a start event from the current search time within the
                    // prime region. A negative index means none is left and ends the scan.
                    int nStartEventIndex = m_startEventSet.GetNearestEvent(time, true, primeRegion);

                    if (nStartEventIndex >= 0)
                    {
                        long startEventTime = m_startEventSet[nStartEventIndex].Time;
                        
                        // With one event set, the end search starts one unit past the start event
                        // so the start is not taken as its own end. With two sets, an end event at
                        // the same time as the start can close the region.
                        if (m_startAndEndAreSameEventSet)
                        {
                            time = startEventTime + 1;
                        }
                        else
                        {
                            time = startEventTime;
                        }

                        int nEndEventIndex = m_endEventSet.GetNearestEvent(time, true, primeRegion);

                        if (nEndEventIndex >= 0)
                        {
                            long endEventTime = m_endEventSet[nEndEventIndex].Time;

                            // With one event set, the next search restarts at this end event so it
                            // also opens the following region. With two sets, the search restarts
                            // just past the end. If each search returns the first event at or
                            // after the search time, one set with events at 10, 20 and 30 gives
                            // regions 10–20 and 20–30; the start at 30 then finds no end and the
                            // loop stops.
                            if (m_startAndEndAreSameEventSet)
                            {
                                time = endEventTime;
                            }
                            else
                            {
                                time = endEventTime + 1;
                            }

                            DataAnalysis.TimeRegion region = new DataAnalysis.TimeRegion(startEventTime, endEventTime);
                            primeRegions.Add(region);
                        }
                        else
                        {
                            // A start with no matching end ends the scan, and that last start is
                            // not turned into a region.
                            bFindingEndEvent = false;
                        }
                    }
                    else
                    {
                        bFindingEndEvent = false;
                    }
                }
            }

            if (primeRegions.Count > 0)
            {
                regionCount = primeRegions.Count;
                names = new string[regionCount, 2];
                regions = new DataAnalysis.TimeRegion[regionCount];
             
                // Defaults used once the ADM has terminated and m_adm has been cleared.
                DataAnalysis.TimeFormat timeFormat = DataAnalysis.TimeFormat.Decimal;
                short timePrecision = 3;

                if (m_adm != null)
                {
                    timeFormat = m_adm.TimeFormat;
                    timePrecision = m_adm.TimePrecision;
                }

                // new string throws on a negative count, so a negative precision is treated as
                // zero digits.
                if (timePrecision < 0)
                {
                    timePrecision = 0;
                }

                StringBuilder formatBuilder = new StringBuilder();

                // Argument 0 is seconds, 1 is whole minutes and 2 is whole hours, matching the
                // string.Format calls below. With precision 3, the Hours format becomes
                // {2:00}:{1:00}:{0:00.000}.
                switch (timeFormat)
                {
                    case DataAnalysis.TimeFormat.Decimal:
                        formatBuilder.Append("{0:0.");
                        break;

                    case DataAnalysis.TimeFormat.Minutes:
                        formatBuilder.Append("{1:00}:{0:00.");
                        break;

                    case DataAnalysis.TimeFormat.Hours:
                        formatBuilder.Append("{2:00}:{1:00}:{0:00.");
                        break;

                    default:
                        formatBuilder.Append("{0:0.");
                        break;
                }

                formatBuilder.Append(new string('0', timePrecision));
                formatBuilder.Append("}");
                string format = formatBuilder.ToString();

                for (int n = 0; n < regionCount; ++n)
                {
                    DataAnalysis.TimeRegion region = (DataAnalysis.TimeRegion)primeRegions[n];

                    // Labels are offsets from the start of the prime region, not absolute times.
                    double startTime = DataAnalysis.Time.ToSeconds(region.Start - primeRegion.Start);
                    double endTime = DataAnalysis.Time.ToSeconds(region.End - primeRegion.Start);

                    long startMinutes = 0;
                    long endMinutes = 0;
                    long startHours = 0;
                    long endHours = 0;

                    // Splits whole minutes and hours off the seconds; the cast truncates before
                    // the division. For example, 3725.5 s in Hours format gives 62 minutes and 5.5
                    // s, then 1 hour and 2 minutes, shown as 01:02:05.500 at precision 3.
                    if ((timeFormat == DataAnalysis.TimeFormat.Hours) || (timeFormat == DataAnalysis.TimeFormat.Minutes))
                    {
                        startMinutes = (long)startTime / 60;
                        endMinutes = (long)endTime / 60;

                        startTime = startTime - (startMinutes * 60);
                        endTime = endTime - (endMinutes * 60);

                        if (timeFormat == DataAnalysis.TimeFormat.Hours)
                        {
                            startHours = startMinutes / 60;
                            endHours = endMinutes / 60;

                            startMinutes = startMinutes - (startHours * 60);
                            endMinutes = endMinutes - (endHours * 60);
                        }
                    }

                    names[n, 0] = string.Format(format, startTime, startMinutes, startHours);
                    names[n, 1] = string.Format(format,  endTime, endMinutes, endHours);

                    regions[n] = region;
                }

                return true;
            }
            else
            {
                // The placeholder row covers the entire outing, so callers still receive one
                // region and one pair of names.
                regionCount = 1;
                names = new string[1, 2];
                names[0, 0] = "No Regions";
                names[0, 1] = "";

                regions = new DataAnalysis.TimeRegion[] { DataAnalysis.TimeRegion.EntireOuting };
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Fetches and subscribes to both sets only when both names are non-empty and a data
        /// selection exists; otherwise both stay null.
        /// </summary>
        private void GetEvents(string startEvent, string endEvent)
        {
            ClearEvents();

            if ((startEvent != string.Empty) && (endEvent != string.Empty))
            {
                if (DataSelection != null)
                {
                    m_startEventSet = DataSelection.GetEvents(startEvent);
                    m_startEventSet.Terminating += EventTerminating;
                    m_startEventSet.StateChanged += EventStateChanged;
                    m_startEventSet.DataChanged += EventDataChanged;

                    m_endEventSet = DataSelection.GetEvents(endEvent);
                    m_endEventSet.Terminating += EventTerminating;
                    m_endEventSet.StateChanged += EventStateChanged;
                    m_endEventSet.DataChanged += EventDataChanged;

                    m_startAndEndAreSameEventSet = (startEvent == endEvent);
                }
            }
        }

        /// <summary>
        /// Also resets the same-set flag so it cannot carry over to a different pair of events.
        /// </summary>
        private void ClearEvents()
        {
            if (m_startEventSet != null)
            {
                m_startEventSet.Terminating -= EventTerminating;
                m_startEventSet.StateChanged -= EventStateChanged;
                m_startEventSet.DataChanged -= EventDataChanged;

                m_startEventSet = null;
            }

            if (m_endEventSet != null)
            {
                m_endEventSet.Terminating -= EventTerminating;
                m_endEventSet.StateChanged -= EventStateChanged;
                m_endEventSet.DataChanged -= EventDataChanged;

                m_endEventSet = null;
            }

            m_startAndEndAreSameEventSet = false;
        }

        private void ClearADM()
        {
            if (m_adm != null)
            {
                m_adm.Terminating -= m_adm_Terminating;
                m_adm.TimeFormatChanged -= m_adm_TimeFormatChanged;
                m_adm.TimePrecisionChanged -= m_adm_TimePrecisionChanged;

                m_adm = null;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Disposes the item when its data selection terminates, which removes all of its
        /// subscriptions.
        /// </summary>
        protected override void DataSelectionTerminating(object sender, EventArgs e)
        {
            Dispose();
        }

        protected override void DataSelectionTimesChanged(object sender, EventArgs e)
        {
            MarkRegionsDirty();
        }

        private void EventStateChanged(object sender, DataAnalysis.StateChangedEventArgs e)
        {
            MarkRegionsDirty();
        }
        
        private void EventDataChanged(object sender, DataAnalysis.DataChangedEventArgs e)
        {
            MarkRegionsDirty();
        }

        /// <summary>
        /// Drops both event sets even if only one terminated, so the next CalculateRegions returns
        /// the No Regions placeholder.
        /// </summary>
        private void EventTerminating(object sender, EventArgs e)
        {
            ClearEvents();
            MarkRegionsDirty();
        }

        private void m_adm_TimePrecisionChanged(object sender, EventArgs e)
        {
            MarkRegionsDirty();
        }

        private void m_adm_TimeFormatChanged(object sender, EventArgs e)
        {
            MarkRegionsDirty();
        }
        /// <summary>
        /// Only releases the ADM and does not mark regions dirty; later calculations use the
        /// default format and precision.
        /// </summary>
        private void m_adm_Terminating(object sender, EventArgs e)
        {
            ClearADM();
        }

        #endregion
    }
}
