/*
 * Drives a map from the task's datum data selection and keeps its cursor in
 * TaskSource.DatumCursorTime as an offset from the start of that selection's time region. It also
 * watches the current data selection: while distance mode is on, any change to that selection's
 * times repositions this map's cursor. Both subscriptions are dropped when the current selection
 * terminates or on dispose, and cleanup can run twice because the field is nulled.
 */
using System;
using Qualefen.Toolbox.Infrastructure;
using System.Windows;
using Microsoft.Maps.MapControl.WPF;
using DordaVio;
using DordaVio.DataAnalysis;
using MapSegmentType = DordaVio.DataAnalysis.MapSegmentType;

namespace Qualefen.Toolbox.Models
{
    public class DatumMapModel : MapModel, IDatumMapModel
    {
        #region Constructors

        public DatumMapModel(IComparisonTaskSource taskSource, ChannelAliasResolver channelAliasResolver, IMapSettings mapSettings, ITimeRegionsModel timeRegions, ITrackMapModel trackMap)
            : base(taskSource, channelAliasResolver, taskSource.DatumDataSelection, mapSettings, timeRegions, trackMap)
        {
            m_currentDataSelection = taskSource.CurrentDataSelection;
            if (m_currentDataSelection != null)
            {
                m_currentDataSelection.Terminating += m_currentDataSelection_Terminating;
                m_currentDataSelection.TimesChanged += m_currentDataSelection_TimesChanged;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                CleanUpCurrentDataSelection();
            base.Dispose(disposing);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Converts between absolute map time and the task's relative cursor: with a region start
        /// of 1000, a DatumCursorTime of 250 reads as 1250, and setting 1300 stores 300.
        /// </summary>
        protected override long MapCursorTime
        {
            get
            {
                return DataSelection.TimeRegion.Start + (TaskSource != null ? TaskSource.DatumCursorTime : 0);
            }
            set
            {
                TaskSource.DatumCursorTime = value - DataSelection.TimeRegion.Start;
            }
        }

        #endregion

        #region Private Member Functions

        private void CleanUpCurrentDataSelection()
        {
            // Clean up old data selection
            if (m_currentDataSelection != null)
            {
                m_currentDataSelection.Terminating -= m_currentDataSelection_Terminating;
                m_currentDataSelection.TimesChanged -= m_currentDataSelection_TimesChanged;
                m_currentDataSelection = null;
            }
        }

        private void m_currentDataSelection_Terminating(object sender, EventArgs e)
        {
            CleanUpCurrentDataSelection();
        }

        /// <summary>
        /// Time changes are ignored outside distance mode or when there is no distance mode
        /// manager.
        /// </summary>
        private void m_currentDataSelection_TimesChanged(object sender, EventArgs e)
        {
            if (DistanceModeManager != null && DistanceModeManager.IsDistanceMode)
                UpdateCursorPosition(false);
        }

        #endregion

        #region Fields

        private DataSelection m_currentDataSelection;

        #endregion
    }
}
