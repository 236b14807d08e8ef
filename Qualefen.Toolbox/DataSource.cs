using System;
using System.Drawing;
using Microsoft.Practices.Prism.Events;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox;
using Qualefen.Toolbox.Assets;
using Qualefen.Toolbox.Events;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Infrastructure.Events;
using Qualefen.Toolbox.Models;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Owns the program's two tasks in the ADM: the comparison task (the datum outing's data
    /// selection at index 0, the current outing's at index 1) and the single-outing task. Outings
    /// selected through the event aggregator are loaded into them.
    /// </summary>
    public sealed class DataSource : IDisposable
    {
        private readonly IEventAggregator m_eventAggregator;
        private readonly ADM m_adm;
        private GPSCircuitMap m_map;

        public DataSource(IEventAggregator eventAggregator, ADM adm, IDistanceModeManager distanceModeManager, IComparisonModeManager comparisonModeManager, ChannelAliasResolver channelAliasResolver)
        {
            if (eventAggregator == null) throw new ArgumentNullException("eventAggregator");
            if (adm == null) throw new ArgumentNullException("adm");

            m_eventAggregator = eventAggregator;
            m_adm = adm;

            // The comparison task source reads both selections as soon as it is built.
            Task comparisonTask = m_adm.Tasks.AddNew();
            comparisonTask.IsComparisonTask = true;
            comparisonTask.AddDataSelection();
            comparisonTask.AddDataSelection();
            comparisonTask.DatumIndex = 0;
            ComparisonTaskSource = new ComparisonTaskSource(comparisonTask, m_adm, distanceModeManager, comparisonModeManager, channelAliasResolver);

            Task singleTask = m_adm.Tasks.AddNew();
            singleTask.AddDataSelection();
            SingleTaskSource = new SingleTaskSource(singleTask, m_adm, distanceModeManager, comparisonModeManager);

            m_eventAggregator.GetEvent<CurrentOutingSelectedEvent>().Subscribe(OnCurrentOutingSelected);
            m_eventAggregator.GetEvent<DatumOutingSelectedEvent>().Subscribe(OnDatumOutingSelected);
        }

        public ComparisonTaskSource ComparisonTaskSource { get; private set; }

        public SingleTaskSource SingleTaskSource { get; private set; }

        /// <summary>
        /// Makes the GPS circuit map of the three maps the ADM's circuit map, and announces it.
        /// </summary>
        public void SetMap(ITrackMapModel trackMap, ICurrentMapModel currentMap, IDatumMapModel datumMap, ICurrentTimeRegionsModel currentTimeRegions, IDatumTimeRegionsModel datumTimeRegions)
        {
            GPSCircuitMap oldMap = m_map;
            m_map = new GPSCircuitMap(trackMap, currentMap, datumMap, currentTimeRegions, datumTimeRegions, ToDrawingColor(ToolboxAssets.MapCornerColor), ToDrawingColor(ToolboxAssets.MapStraightColor));
            m_adm.CircuitMap = m_map;
            m_eventAggregator.GetEvent<GPSCircuitMapSetEvent>().Publish(m_map);
            if (oldMap != null)
                oldMap.Dispose();
        }

        /// <summary>
        /// The current outing goes into the comparison's current selection and the single task;
        /// null clears them.
        /// </summary>
        private void OnCurrentOutingSelected(Outing outing)
        {
            DataSelection current = ComparisonTaskSource.CurrentDataSelection;
            if (current != null)
                current.Outing = outing;
            if (SingleTaskSource.DataSelection != null)
                SingleTaskSource.DataSelection.Outing = outing;
        }

        private void OnDatumOutingSelected(Outing outing)
        {
            DataSelection datum = ComparisonTaskSource.DatumDataSelection;
            if (datum != null)
                datum.Outing = outing;
        }

        private static Color ToDrawingColor(System.Windows.Media.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public void Dispose()
        {
            if (m_map != null)
            {
                if (m_adm.CircuitMap == m_map)
                    m_adm.CircuitMap = null;
                m_map.Dispose();
                m_map = null;
            }
            if (ComparisonTaskSource != null)
            {
                ComparisonTaskSource.Dispose();
                ComparisonTaskSource = null;
            }
            if (SingleTaskSource != null)
            {
                SingleTaskSource.Dispose();
                SingleTaskSource = null;
            }
        }
    }
}
