/*
 * Splits one data selection's time range into regions, each running from an occurrence of a start
 * event to the following occurrence of an end event, and labels each region with its start and end
 * offsets from the selection start. It looks up the two event sets by name from the data selection
 * and uses the time format and precision of the data selection's ADM object for the labels. Any
 * change to the event sets, the selection times or the time settings marks the regions dirty for
 * recalculation. On dispose it detaches every handler it attached.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections.Generic;
using System.Linq;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Metrics
{
    #region BetweenMetricDataSelectionItem

    /// <summary>
    /// a <see cref="DataSelectionItem"/> for the <see cref="BetweenEventsMetricTable"/>
    /// </summary>
    /// <seealso cref="BetweenEventsMetricTable"/>
    /// <seealso cref="BetweenEventsMetricTable.CreateDataSelectionItem"/>    
    public class BetweenEventsDataSelectionItem : DataSelectionItem, ITableDataSelectionItem
    {
        /// <summary>
        /// Both sets are null until GetEvents has resolved two non-empty names, and are set back to
        /// null when either set terminates.
        /// </summary>
        private EventSet m_startEventSet = null;
        private EventSet m_endEventSet = null;
        /// <summary>
        /// True when both names are the same string; this chooses how the search steps forward in
        /// CalculateNamesAndRegions.
        /// </summary>
        private bool m_startAndEndAreSameEventSet = false;
        /// <summary>
        /// Kept so the handlers can be detached later and so the time format and precision can be
        /// read when labels are built.
        /// </summary>
        private ADM m_adm = null;

        internal BetweenEventsDataSelectionItem(DataSelection dataSelection, BetweenEventsMetricTable table, string startEvent, string endEvent)
            : base(dataSelection, table)
        {
            this.Table = table;

            // With empty names, GetEvents does nothing and AreEventsDefined stays false.
            SetEvents(startEvent, endEvent);

            m_adm = dataSelection.ADM;
            m_adm.Terminating += new EventHandler(m_adm_Terminating);
            m_adm.TimeFormatChanged += new EventHandler(m_adm_TimeFormatChanged);
            m_adm.TimePrecisionChanged += new EventHandler(m_adm_TimePrecisionChanged);
        }

        protected override void Dispose(bool disposing)
        {
            // Detaching here keeps the event sets and the ADM object from calling into a disposed
            // item.
            if (disposing)
            {
                ClearEvents();
                ClearADM();
            }
            base.Dispose(disposing);
        }

        public MetricTable Table { get; }

        public bool AreEventsDefined { get; private set; }

        public void SetEvents(string startEvent, string endEvent)
        {
            ClearEvents();
            GetEvents(startEvent, endEvent);

            MarkRegionsDirty();
        }

        protected override void OnDataSelectionTimesChanged(object sender, EventArgs e)
        {
            // Regions are clipped to the selection's time region and labelled relative to its
            // start, so they go stale when its times change.
            MarkRegionsDirty();
            base.OnDataSelectionTimesChanged(sender, e);
        }

        #region cell content

        protected override bool CalculateNamesAndRegions(out string[,] names, out TimeRegion[] regions)
        {
            List<TimeRegion> timeRegions = new List<TimeRegion>();
            TimeRegion selectionRegion = DataSelection.TimeRegion;
            if (m_startEventSet != null && m_endEventSet != null)
            {
                long time = selectionRegion.Start;
                bool keepLooping = true;
                while (keepLooping)
                {           // find start event        
                    // A negative index from either search ends the loop, so the loop stops once no
                    // further start or end event is found.
                    int iStart = m_startEventSet.GetNearestEvent(time, true, selectionRegion);
                    if (iStart >= 0)
                    {  // found start event, find end
                        long start = m_startEventSet[iStart].Time;
                        // For a single set, the end search starts one tick after the start, so an
                        // event cannot end its own region. The next start search then begins at
                        // that end, so each end event also opens the next region. If the search
                        // returns the first event at or after the given time, events at 10, 20 and
                        // 30 give regions 10–20 and 20–30.
                        if (m_startAndEndAreSameEventSet)
                        {
                            time = start + 1;
                        }
                        else
                        {
                            // For two different sets, an end event at the same time as the start
                            // can close the region, and the next start search begins one tick
                            // after that end.
                            time = start;
                        }
                        int iEnd = m_endEventSet.GetNearestEvent(time, true, selectionRegion);
                        if (iEnd >= 0)
                        {  // found region
                            long end = m_endEventSet[iEnd].Time;
                            if (m_startAndEndAreSameEventSet)
                            {
                                time = end;
                            }
                            else
                            {
                                time = end + 1;
                            }
                            // add region
                            TimeRegion region = new TimeRegion(start, end);
                            timeRegions.Add(region);
                        }
                        else
                        {
                            keepLooping = false;
                        }
                    }
                    else
                    {
                        keepLooping = false;
                    }
                }

            }

            if (timeRegions.Any())
            {
                names = new string[timeRegions.Count, 2];
                regions = timeRegions.ToArray();

                // These defaults apply once the ADM object has terminated and been released:
                // seconds with three decimals.
                TimeFormat tf = TimeFormat.Seconds;
                short tp = 3;
                if (m_adm != null)
                {
                    tf = m_adm.TimeFormat;
                    tp = m_adm.TimePrecision;
                }

                if (tp < 0)
                {
                    tp = 0;
                }

                # region Time Format String

                // construct time format string
                StringBuilder sb = new StringBuilder();
                // Placeholder 0 holds the seconds, 1 the minutes and 2 the hours. With precision 3
                // and hours-minutes-seconds, the string is "{2:00}:{1:00}:{0:00.000}".
                switch (tf)
                {
                    case TimeFormat.Seconds:
                        sb.Append("{0:0.");
                        break;
                    case TimeFormat.MinutesSeconds:
                        sb.Append("{1:00}:{0:00.");
                        break;
                    case TimeFormat.HoursMinutesSeconds:
                        sb.Append("{2:00}:{1:00}:{0:00.");
                        break;
                    default:
                        sb.Append("{0:0.");
                        break;
                }
                sb.Append(new String('0', (int)tp));
                sb.Append("}");
                string tfs = sb.ToString();

                #endregion

                #region Create Condition Name Strings

                for (int i = 0; i < timeRegions.Count; i++)
                {
                    TimeRegion region = timeRegions[i];

                    // Labels are offsets from the selection start, not absolute times.
                    double seconds0 = Time.ToSeconds(region.Start - selectionRegion.Start);
                    double seconds1 = Time.ToSeconds(region.End - selectionRegion.Start);
                    long minutes0 = 0;
                    long minutes1 = 0;
                    long hours0 = 0;
                    long hours1 = 0;

                    if ((tf == TimeFormat.HoursMinutesSeconds) || (tf == TimeFormat.MinutesSeconds))
                    {
                        // Whole minutes come from truncating the seconds, and the remainder keeps
                        // its fraction. For 3725.5 s, minutes = 62 and seconds = 5.5;
                        // hours-minutes-seconds then gives hours = 1 and minutes = 2, printed as
                        // "01:02:05.500".
                        minutes0 = (long)seconds0 / 60;
                        minutes1 = (long)seconds1 / 60;
                        seconds0 = seconds0 - (minutes0 * 60);
                        seconds1 = seconds1 - (minutes1 * 60);

                        // split whole hours off the minutes
                        if (tf == TimeFormat.HoursMinutesSeconds)
                        {
                            hours0 = minutes0 / 60;
                            hours1 = minutes1 / 60;
                            minutes0 = minutes0 - (hours0 * 60);
                            minutes1 = minutes1 - (hours1 * 60);
                        }
                    }

                    // Column 0 holds the start label and column 1 the end label, which fill the
                    // table's two region header sub-rows.
                    names[i, 0] = string.Format(tfs, seconds0, minutes0, hours0);
                    names[i, 1] = string.Format(tfs, seconds1, minutes1, hours1);
                    regions[i] = region;
                }
                #endregion

                return true;
            }
            else
            {
                // With no regions, the item reports a single placeholder row covering the entire
                // outing and returns false.
                names = new string[1, 2];
                names[0, 0] = "No Regions";
                names[0, 1] = string.Empty;
                regions = new TimeRegion[1] { TimeRegion.EntireOuting };
                return false;
            }
        }

        #endregion

        private void GetEvents(string startEvent, string endEvent)
        {
            ClearEvents();

            // The asserts only fire in debug builds; the nested checks below make empty names or a
            // missing data selection leave both sets unset in any build.
            Debug.Assert(startEvent != string.Empty);
            Debug.Assert(endEvent != string.Empty);
            Debug.Assert(DataSelection != null);

            if (startEvent != string.Empty)
            {
                if (endEvent != string.Empty)
                {
                    if (DataSelection != null)
                    {
                        m_startEventSet = DataSelection.GetEvents(startEvent);
                        m_startEventSet.Terminating += new EventHandler(m_startEventSet_Terminating);
                        m_startEventSet.StateChanged += new EventHandler<StateChangedEventArgs>(m_startEventSet_StateChanged);
                        m_startEventSet.DataChanged += new EventHandler<DataChangedEventArgs>(m_startEventSet_DataChanged);

                        m_endEventSet = DataSelection.GetEvents(endEvent);
                        // The end set shares the start set's handlers, so a change or termination
                        // of either set is handled the same way.
                        m_endEventSet.Terminating += new EventHandler(m_startEventSet_Terminating);
                        m_endEventSet.StateChanged += new EventHandler<StateChangedEventArgs>(m_startEventSet_StateChanged);
                        m_endEventSet.DataChanged += new EventHandler<DataChangedEventArgs>(m_startEventSet_DataChanged);


                        m_startAndEndAreSameEventSet = (startEvent == endEvent);

                        // This is set only after both sets have been fetched and subscribed.
                        AreEventsDefined = true;
                    }
                }
            }
        }

        private void ClearEvents()
        {
            AreEventsDefined = false;
            if (m_startEventSet != null)
            {
                // Removing a freshly created delegate works because delegates compare equal when
                // their target and method match.
                m_startEventSet.Terminating -= new EventHandler(m_startEventSet_Terminating);
                m_startEventSet.StateChanged -= new EventHandler<StateChangedEventArgs>(m_startEventSet_StateChanged);
                m_startEventSet.DataChanged -= new EventHandler<DataChangedEventArgs>(m_startEventSet_DataChanged);
                m_startEventSet = null;
            }
            if (m_endEventSet != null)
            {
                m_endEventSet.Terminating -= new EventHandler(m_startEventSet_Terminating);
                m_endEventSet.StateChanged -= new EventHandler<StateChangedEventArgs>(m_startEventSet_StateChanged);
                m_endEventSet.DataChanged -= new EventHandler<DataChangedEventArgs>(m_startEventSet_DataChanged);
                m_endEventSet = null;
            }
            m_startAndEndAreSameEventSet = false;
        }

        private void ClearADM()
        {
            if (m_adm != null)
            {
                m_adm.Terminating -= new EventHandler(m_adm_Terminating);
                m_adm.TimeFormatChanged -= new EventHandler(m_adm_TimeFormatChanged);
                m_adm.TimePrecisionChanged -= new EventHandler(m_adm_TimePrecisionChanged);
                m_adm = null;
            }
        }

        #region Event Handlers

        private void m_startEventSet_StateChanged(object sender, StateChangedEventArgs e)
        {
            MarkRegionsDirty();
        }

        private void m_startEventSet_DataChanged(object sender, DataChangedEventArgs e)
        {
            MarkRegionsDirty();
        }

        private void m_startEventSet_Terminating(object sender, EventArgs e)
        {
            // When either set terminates, both are released, so the next calculation yields the
            // "No Regions" row until SetEvents is called again.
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

        private void m_adm_Terminating(object sender, EventArgs e)
        {
            // After the ADM object terminates, labels fall back to seconds with three decimals.
            ClearADM();
        }

        #endregion
    }
    #endregion
}
