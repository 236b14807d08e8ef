/*
 * Defines a metric table whose rows are the time regions between a named start event and end
 * event, one data selection item per data selection. It stores the two event names, persists them
 * with a version number, and pushes any change of either name to every existing item. Headers show
 * two region sub-rows, labelled with the start and end event names.
 */
using System;
using System.Security.Permissions;

using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Metrics.Export;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace DordaVio.Toolbox.Metrics
{
    /// <summary>A metric table whose regions run from an occurrence of a start event to the next occurrence of an end event.</summary>
    [Serializable]
    public class BetweenEventsMetricTable : MetricTable, ISerializable
    {
        /// <summary>
        /// Both names start empty, so items created before the names are set have no events and
        /// show "No Regions".
        /// </summary>
        public BetweenEventsMetricTable() :
            base()
        {
        }

        #region Persistence

        /// <summary>
        /// The version is written with the names; reading data whose version is higher than this
        /// throws PersistenceVersionTooNewException.
        /// </summary>
        private const int s_currentVersion = 1;
        private const string s_persistFileVersion = "BetweenEventFileVersion";

        private const string s_persistStartEvent = "StartEvent";
        private const string s_persistEndEvent = "EndEvent";

        protected BetweenEventsMetricTable(SerializationInfo info, StreamingContext context) :
            base(info, context)
        {
            if (info.GetInt32(s_persistFileVersion) > s_currentVersion)
            {
                throw new PersistenceVersionTooNewException();
            }
            
            // Only the names are restored here; items build their event sets when
            // CreateDataSelectionItem passes the names to them.
            m_startEvent = info.GetString(s_persistStartEvent);
            m_endEvent = info.GetString(s_persistEndEvent);
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(s_persistFileVersion, s_currentVersion);
            info.AddValue(s_persistStartEvent, m_startEvent);
            info.AddValue(s_persistEndEvent, m_endEvent);
            base.GetObjectData(info, context);
        }

        #endregion


        #region Overrides

        protected override DataSelectionItem CreateDataSelectionItem(DataSelection ds)
        {
            // Each item receives the current names, so items created later match the ones already
            // updated by SetEvents.
            return new BetweenEventsDataSelectionItem(ds, this, m_startEvent, m_endEvent);
        }

        public override int FixedRowCount
        {
            get
            {
                return 2;
            }
        }

        public override int FixedColumnCount
        {
            get
            {
                return 1;
            }
        }

        #endregion


        #region Properties

        private string m_startEvent = string.Empty;
        public string StartEventName
        {
            get
            {
                return m_startEvent;
            }
            set
            {
                // Setting a name to its current value does nothing, so items are not rebuilt
                // needlessly.
                if (m_startEvent != value)
                {
                    m_startEvent = value;
                    SetEvents(m_startEvent, m_endEvent);
                }
            }
        }

        private string m_endEvent = string.Empty;
        public string EndEventName
        {
            get
            {
                return m_endEvent;
            }
            set
            {
                if (m_endEvent != value)
                {
                    m_endEvent = value;
                    SetEvents(m_startEvent, m_endEvent);
                }
            }
        }

        #endregion

        #region Metric Code Implementation

        /// <summary>
        /// Unlike the property setters, this always rebuilds every item, even when the names have
        /// not changed.
        /// </summary>
        public void SetEvents(string startEvent, string endEvent)
        {
            m_startEvent = startEvent;
            m_endEvent = endEvent;

            ReadOnlyCollection<DataSelectionItem> coll = DataSelectionItems;
            if (coll != null)
            {
                // The foreach casts each item, so an item of any other type would throw
                // InvalidCastException.
                foreach (BetweenEventsDataSelectionItem item in coll)
                {
                    item.SetEvents(m_startEvent, m_endEvent);
                }
            }
        }

        #endregion

        #region MetrixTable Overides

        protected override int OutingHeaderSubRowCount
        {
            get { return 1; }
        }

        protected override int RegionHeaderSubRowCount
        {
            // The two sub-rows match the start and end labels that each item produces per region.
            get { return 2; }
        }

        protected override string[] RegionDescriptions
        {
            get
            {
                // Null and empty names both show as "<No Event>".
                string startName = string.IsNullOrEmpty(m_startEvent) ? "<No Event>" : m_startEvent;
                string endName = string.IsNullOrEmpty(m_endEvent) ? "<No Event>" : m_endEvent;
                return new string[] { startName, endName };
            }
        }

        protected override OutingLayout OutingLayout
        {
            get { return OutingLayout.GroupedColumns; }
        }
        #endregion
    }
}
