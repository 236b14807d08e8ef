/*
 * Translates cursor times between the two data selections of a comparison task: the datum at index
 * 0 and the current at index 1, when there are exactly two. Task.Cursor holds a single time. In
 * distance mode, the getters and setters convert that time to or from the other selection's time
 * at which the same distance has been covered since each selection's start. The distance channels
 * used for matching are looked up by alias and bound once per selection. They are rebound when the
 * selections change or the alias changes, and released when a channel terminates or on dispose.
 */
using System;
using DordaVio;
using DordaVio.DataAnalysis;
using Qualefen.Infrastructure;
using DordaVio.Toolbox;
using DordaVio.Toolbox.Displays;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox {
    /// <summary>
    /// Provides a task source for a comparison task that adds properties for aligning the current and datum cursors.
    /// </summary>
    public sealed class ComparisonTaskSource : TaskSource, IComparisonTaskSource {
        /// <summary>
        /// Initializes a new instance of the ComparisonTaskSource class using the specified task, data source and mode managers.
        /// </summary>
        /// <param name="task">The task to be used for populating the task source.</param>
        /// <param name="source">The data source for the task source.</param>
        /// <param name="distanceModeManager">The distance mode manager instance.</param>
        /// <param name="comparisonModeManager">The comparison mode manager instance.</param>
        /// <param name="channelAliasResolver">The resolver used to find the distance channel.</param>
        public ComparisonTaskSource(Task task, ADM source, IDistanceModeManager distanceModeManager, IComparisonModeManager comparisonModeManager, ChannelAliasResolver channelAliasResolver)
            : base(task, source, distanceModeManager, comparisonModeManager, StartFinishLineMode.FromDatum) {
            // The resolver must be set before HookupChannels, which calls Resolve on it, and it
            // must not be null.
            m_channelAliasResolver = channelAliasResolver;
            m_channelAliasResolver.AliasChanged += m_channelAliasResolver_AliasChanged;

            // A selection that does not exist at this point leaves its channel unbound until the
            // selections change.
            HookupChannels();
        }

        /// <summary>
        /// Clearing the resolver also makes a later OnDataSelectionsChanged skip rebinding, so no
        /// channel subscriptions are recreated after dispose.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                if (m_channelAliasResolver != null) {
                    m_channelAliasResolver.AliasChanged -= m_channelAliasResolver_AliasChanged;
                    m_channelAliasResolver = null;
                }

                CleanupChannel(ref m_currentDistanceChannel);
                CleanupChannel(ref m_datumDistanceChannel);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Implements IComparisonTaskSource.CurrentDataSelection.
        /// </summary>
        public DataSelection CurrentDataSelection {
            // Null unless there are exactly two selections; a null selection makes
            // FindCursorTimeMatchingValue return times unchanged and HookupChannels skip binding.
            get { return Task == null || Task.DataSelections.Count != 2 ? null : Task.DataSelections[1]; }
        }
        public event EventHandler CurrentDataSelectionChanged {
            add { m_currentDataSelectionChanged += value; }
            remove { m_currentDataSelectionChanged -= value; }
        }
        /// <summary>
        /// Raised from OnDataSelectionsChanged.
        /// </summary>
        private EventHandler m_currentDataSelectionChanged;

        /// <summary>
        /// Implements IComparisonTaskSource.DatumDataSelection.
        /// </summary>
        public DataSelection DatumDataSelection {
            get { return Task == null || Task.DataSelections.Count != 2 ? null : Task.DataSelections[0]; }
        }
        public event EventHandler DatumDataSelectionChanged {
            add { m_datumDataSelectionChanged += value; }
            remove { m_datumDataSelectionChanged -= value; }
        }
        /// <summary>
        /// Raised from both OnDataSelectionsChanged and OnDatumChanged.
        /// </summary>
        private EventHandler m_datumDataSelectionChanged;




        /// <summary>
        /// Gets or sets the cursor time of the ADDataSelection that is not the datum.
        /// </summary>
        public long CurrentCursorTime {
            get {
                // Without a task there is no cursor, so the start of the entire outing is
                // returned.
                if (Task == null) return TimeRegion.EntireOuting.Start;
                return GetCurrentCursorTime(Task.Cursor);
            }
            set { SetCurrentCursorTime(value); }
        }

        /// <summary>
        /// Gets or sets the cursor time of the ADDataSelection that is the datum.
        /// </summary>
        public long DatumCursorTime {
            get {
                if (Task == null) return TimeRegion.EntireOuting.Start;
                return GetDatumCursorTime(Task.Cursor);
            }
            set { SetDatumCursorTime(value); }
        }

        #region SDF - seriously difficult functions

        /// <summary>
        /// True only when DatumIndex is within range and that selection is the active one; a
        /// missing task, a missing collection or a bad index gives false, so callers treat the
        /// current selection as active.
        /// </summary>
        private bool DatumIsActiveDataSelection {
            get {
                bool result = false;

                Task task = Task;
                if (task != null) {
                    DataSelections ds = task.DataSelections;
                    if (ds != null) {
                        int index = task.DatumIndex;
                        if (index >= 0 && index < ds.Count && task.ActiveDataSelection == ds[index])
                            result = true;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Task.Cursor is a time in the active selection; when the datum is active it is converted
        /// to the current selection's time at equal distance, otherwise it already is the current
        /// time.
        /// </summary>
        public long GetCurrentCursorTime(long cursorTime) {
            if (IsDistanceMode && DatumIsActiveDataSelection)
                cursorTime = GetCurrentCursorTimeMatchingDistanceAtDatumCursorTime(cursorTime);
            return cursorTime;
        }

        #region Implementation of Get/SetCurrentCursorTime

        /// <summary>
        /// Inverse of GetCurrentCursorTime: with the datum active, the given current time is stored
        /// as the datum time at the matching distance.
        /// </summary>
        void SetCurrentCursorTime(long cursorTime) {
            if (Task != null) {
                if (IsDistanceMode && DatumIsActiveDataSelection)
                    Task.Cursor = GetDatumCursorTimeMatchingDistanceAtCurrentCursorTime(cursorTime);
                else
                    Task.Cursor = cursorTime;
            }
        }

        #endregion

        /// <summary>
        /// Mirror of GetCurrentCursorTime: conversion happens only when the current selection is
        /// active, because the cursor then holds a current time.
        /// </summary>
        public long GetDatumCursorTime(long cursorTime) {
            if (IsDistanceMode && !DatumIsActiveDataSelection)
                cursorTime = GetDatumCursorTimeMatchingDistanceAtCurrentCursorTime(cursorTime);
            return cursorTime;
        }

        #region Implementation of Get/SetDatumCursorTime

        /// <summary>
        /// With the current selection active, the given datum time is stored as the current time at
        /// the matching distance; otherwise it is stored as given.
        /// </summary>
        void SetDatumCursorTime(long cursorTime) {
            if (Task != null) {
                if (IsDistanceMode && !DatumIsActiveDataSelection)
                    Task.Cursor = GetCurrentCursorTimeMatchingDistanceAtDatumCursorTime(cursorTime);
                else
                    Task.Cursor = cursorTime;
            }
        }

        #endregion

        public long GetCurrentCursorTimeMatchingDistanceAtDatumCursorTime(long cursorTime) {
            return FindCursorTimeMatchingValue(cursorTime, DatumDataSelection, CurrentDataSelection, m_datumDistanceChannel, m_currentDistanceChannel);
        }

        public long GetDatumCursorTimeMatchingDistanceAtCurrentCursorTime(long cursorTime) {
            return FindCursorTimeMatchingValue(cursorTime, CurrentDataSelection, DatumDataSelection, m_currentDistanceChannel, m_datumDistanceChannel);
        }

        /// <summary>
        /// Finds the target cursor time matching the value at the source cursor time using the optionally specified source and
        /// target channels.
        /// </summary>
        /// <param name="cursorTime">The cursor time representing the source cursor time.</param>
        /// <param name="sourceDataSelection">The source data selection.</param>
        /// <param name="targetDataSelection">The target data selection.</param>
        public static long FindCursorTimeMatchingValue(long cursorTime, DataSelection sourceDataSelection, DataSelection targetDataSelection, Channel sourceChannel, Channel targetChannel) {
            // If any selection, outing or channel is missing, the time is returned unchanged, so
            // matching silently turns into an identity mapping.
            if (sourceDataSelection != null && sourceDataSelection.Outing != null && sourceChannel != null &&
                targetDataSelection != null && targetDataSelection.Outing != null && targetChannel != null) {
                double sv, tv;
                // Cursor times are relative to each selection's start, so the start values anchor
                // both channels and the source lookup adds StartTime to the cursor.
                if (sourceChannel.GetValueAtOrNearestToTime(sourceDataSelection.StartTime, out sv) && 
                    targetChannel.GetValueAtOrNearestToTime(targetDataSelection.StartTime, out tv)) {

                    // Offset between the two distance readings at the selection starts, so that
                    // distance is compared as covered since each start.
                    double delta = sv - tv;

                    double svt;
                    // If no source value exists at the cursor, the original time is returned.
                    if (sourceChannel.GetValueAtOrNearestToTime(sourceDataSelection.StartTime + cursorTime, out svt)) {

                        // Get the time at target for this value
                        bool getatstart = false;
                        long at = 0;
                        // Example: source start 100, target start 50 and source at cursor 400 give
                        // delta 50 and rv 350, which lies 300 past the target start, just as 400
                        // lies 300 past 100.
                        double rv = svt - delta;
                        // On success the absolute time found is made relative to the target start
                        // again.
                        if (targetChannel.GetTimeAtValue(rv, targetDataSelection.TimeRegion, InterpolationMode.AbsoluteAccuracyValueThenStart, out at, out getatstart))
                            cursorTime = at - targetDataSelection.StartTime;
                        else if (rv <= tv)
                            cursorTime = 0;
                        else
                            cursorTime = targetDataSelection.EndTime - targetDataSelection.StartTime;
                    }
                }
            }

            return cursorTime;
        }

        /// <summary>
        /// The base runs first so that the selection properties reflect the new selections before
        /// the channels are rebound. Both events are raised whichever selection changed.
        /// </summary>
        protected override void OnDataSelectionsChanged() {
            base.OnDataSelectionsChanged ();

            // Skipped after dispose, when the resolver has been cleared.
            if (m_channelAliasResolver != null) {
                CleanupChannel(ref m_currentDistanceChannel);
                CleanupChannel(ref m_datumDistanceChannel);

                HookupChannels();
            }

            if (m_currentDataSelectionChanged != null) m_currentDataSelectionChanged(this, EventArgs.Empty);
            if (m_datumDataSelectionChanged != null) m_datumDataSelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// A datum change only reorders which selection is the datum, so only the datum event is
        /// raised.
        /// </summary>
        protected override void OnDatumChanged() {
            base.OnDatumChanged();

            if (m_datumDataSelectionChanged != null) m_datumDataSelectionChanged(this, EventArgs.Empty);
        }

        #endregion

        #region Distance details

        /// <summary>
        /// Also used as the channel name, with a length quantity, when the alias does not resolve.
        /// </summary>
        private static readonly string s_distanceChannelAlias = "Corrected Distance";

        private ChannelAliasResolver m_channelAliasResolver;
        private Channel m_currentDistanceChannel;
        private Channel m_datumDistanceChannel;

        /// <summary>
        /// Other aliases do not affect distance matching, so only this one triggers a rebind.
        /// </summary>
        private void m_channelAliasResolver_AliasChanged(object sender, AliasChangedEventArgs<ChannelDisplayProperties> e) {
            if (e.Alias == s_distanceChannelAlias) {
                CleanupChannel(ref m_currentDistanceChannel);
                CleanupChannel(ref m_datumDistanceChannel);

                HookupChannels();
            }
        }

        private void HookupChannels() {
            var cdp = m_channelAliasResolver.Resolve(s_distanceChannelAlias);
            // Falls back to a name built from the alias itself when the resolver returns nothing.
            var qn = cdp != null ? cdp.Name : new QuantifiedName(s_distanceChannelAlias, Quantity.Length);

            // Only empty fields are bound, so callers clear both fields first to force a rebind; a
            // selection that is null now stays unbound until the next rebind.
            if (m_currentDistanceChannel == null && CurrentDataSelection != null) {
                m_currentDistanceChannel = CurrentDataSelection.GetChannel(qn);
                m_currentDistanceChannel.DataChanged += channel_DataChanged;
                m_currentDistanceChannel.StateChanged += channel_StateChanged;
                m_currentDistanceChannel.Terminating += channel_Terminating;
            }

            if (m_datumDistanceChannel == null && DatumDataSelection != null) {
                m_datumDistanceChannel = DatumDataSelection.GetChannel(qn);
                m_datumDistanceChannel.DataChanged += channel_DataChanged;
                m_datumDistanceChannel.StateChanged += channel_StateChanged;
                m_datumDistanceChannel.Terminating += channel_Terminating;
            }
        }

        /// <summary>
        /// Taken by ref so that the caller's field is nulled, and HookupChannels will then bind it
        /// again.
        /// </summary>
        private void CleanupChannel(ref Channel channel) {
            if (channel != null) {
                channel.Terminating -= channel_Terminating;
                channel.DataChanged -= channel_DataChanged;
                channel.StateChanged -= channel_StateChanged;
                channel = null;
            }
        }

        private void channel_DataChanged(object sender, DataChangedEventArgs e) {
        }

        private void channel_StateChanged(object sender, StateChangedEventArgs e) {
        }

        /// <summary>
        /// A terminating channel is released, so matching for that side returns times unchanged
        /// until the next rebind.
        /// </summary>
        private void channel_Terminating(object sender, EventArgs e) {
            if (sender == m_currentDistanceChannel)
                CleanupChannel(ref m_currentDistanceChannel);
            else if (sender == m_datumDistanceChannel)
                CleanupChannel(ref m_datumDistanceChannel);
        }

        #endregion
    }
}
