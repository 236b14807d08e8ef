using System;
using System.Linq;
using System.Windows.Media;
using System.Drawing;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// Represents a driver's currently selected channel and value.
    /// </summary>
    /// <remarks>
    /// Exposes properties for setting current value, datum value and black box channel.
    /// </remarks>
    public class ChannelValueViewModel : Microsoft.Practices.Prism.ViewModel.NotificationObject, IValueComparisonViewModel, IDisposable
    {
        #region Fields
        /// <summary>
        /// The channel's display properties.
        /// </summary>
        private ChannelDisplayProperties m_properties;

        /// <summary>
        /// The string used to format the current and datum values.
        /// </summary>
        private string m_precisionString;

        /// <summary>
        /// The channel monitor for the current value.
        /// </summary>
        private ChannelMonitor m_currentMonitor = null;

        /// <summary>
        /// The channel monitor for the datum value.
        /// </summary>
        private ChannelMonitor m_datumMonitor = null;

        /// <summary>
        /// Used to determine whether the monitors should use distance or time-based cursors.
        /// </summary>
        private Qualefen.Toolbox.Infrastructure.IComparisonTaskSource m_comparisonTaskSource;

        /// <summary>
        /// The datum data selection.
        /// </summary>
        private DordaVio.DataAnalysis.DataSelection m_datumDataSelection;

        /// <summary>
        /// The task source's task.
        /// </summary>
        private DordaVio.DataAnalysis.Task m_task;

        /// <summary>
        /// The widest string representing a current value.
        /// </summary>
        private string m_widestCurrentValue;

        /// <summary>
        /// The widest string representing a datum value.
        /// </summary>
        private string m_widestDatumValue;

        /// <summary>
        /// The widest string representing a delta value.
        /// </summary>
        private string m_widestDeltaValue;
        #endregion

        #region Construction
        /// <summary>
        /// Construct a ChannelValueViewModel.
        /// </summary>
        /// <param name="taskSource">Supplies data from additional data selections.</param>
        /// <param name="properties">The channel's display properties.</param>
        public ChannelValueViewModel(DordaVio.Toolbox.Displays.ITaskSource taskSource, ChannelDisplayProperties properties)
        {
            // Validate input.
            if (taskSource == null)
                throw new ArgumentNullException("taskSource");
            if (properties == null)
                throw new ArgumentNullException("properties");

            // Cache fields.
            m_properties = properties;
            // The display properties' colour is copied component by component, alpha included,
            // into a WPF brush.
            ColorBrush = new SolidColorBrush(
                System.Windows.Media.Color.FromArgb(
                m_properties.Color.A,
                m_properties.Color.R,
                m_properties.Color.G,
                m_properties.Color.B)
                );
            // Negative decimal places are clamped to zero, so 2 gives "N2" and -1 gives "N0". The
            // format string is built invariantly, but values are formatted in the current culture,
            // so 1234.5 with "N2" is "1,234.50" in en-US and uses that culture's separators
            // elsewhere.
            m_precisionString = string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "N{0}",
                (m_properties.DecimalPlaces >= 0) ? m_properties.DecimalPlaces : 0);

            // Monitor datum selection if available.
            m_comparisonTaskSource = taskSource as Qualefen.Toolbox.Infrastructure.IComparisonTaskSource;
            // Without a comparison task source the datum selection is never tracked. IsDatumLoaded
            // then stays false, and DatumValue and DeltaValue stay null even if a datum monitor
            // exists.
            if (m_comparisonTaskSource != null)
            {
                m_comparisonTaskSource.DatumDataSelectionChanged += m_comparisonTaskSource_DatumDataSelectionChanged;
                HookupDatumDataSelection();
            }

            // Monitor task.
            m_task = taskSource.Task;
            m_task.CursorTimeChanged += m_task_CursorTimeChanged;
            m_task.Terminating += m_task_Terminating;
            // Read once here and handed to both monitors, so they start at the same cursor.
            long cursorTime = m_task.Cursor;

            // Monitor current channel data selection.
            DordaVio.DataAnalysis.DataSelection currentDataSelection = taskSource.GetDataSelection(true);
            // Without a current selection no monitor is created, and CurrentValue shows NoValue
            // for this object's lifetime.
            if (currentDataSelection != null)
            {
                // The monitor's first update is only queued, so by the time the callback runs
                // m_currentMonitor has been assigned and the CursorTime set by the initializer is
                // already in place. The CursorTime setter's own update request is dropped, as one
                // is still pending.
                m_currentMonitor = new ChannelMonitor(currentDataSelection, properties, () =>
                    {
                        RaisePropertyChanged(() => CurrentValue);
                        // The delta changes with either side, but is only announced when the other
                        // side can have a value; IsDatumValueValid also requires a loaded datum.
                        if (IsDatumValueValid)
                            RaisePropertyChanged(() => DeltaValue);
                    }, taskSource, false) { CursorTime = cursorTime };
            }

            // Monitor datum channel data selection.
            DordaVio.DataAnalysis.DataSelection datumDataSelection = taskSource.GetDataSelection(false);
            if (datumDataSelection != null)
            {
                m_datumMonitor = new ChannelMonitor(datumDataSelection, properties, () =>
                    {
                        RaisePropertyChanged(() => DatumValue);
                        // Likewise, the delta is only announced when a current monitor exists.
                        if (IsCurrentValueValid)
                            RaisePropertyChanged(() => DeltaValue);
                    }, taskSource, true) { CursorTime = cursorTime };
            }
        }
        #endregion

        #region Disposal
        /// <summary>
        /// Dispose of this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called as the implementation of Dispose. 
        /// </summary>
        /// <param name="disposing">Specify true if called from Dispose and false if called from the finaliser.</param>
        /// <remarks>
        /// Since this class does not have any finaliser the disposing parameter will always be true and can be ignored.
        /// </remarks>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                UnhookDatumDataSelection();

                if (m_comparisonTaskSource != null)
                {
                    m_comparisonTaskSource.DatumDataSelectionChanged -= m_comparisonTaskSource_DatumDataSelectionChanged;
                    m_comparisonTaskSource = null;
                }

                UnhookTask();
            }
        }
        #endregion

        #region Channel properties
        /// <summary>
        /// The name of the channel.
        /// </summary>
        public string Name
        {
            get { return m_properties.Name.Name; }
        }

        /// <summary>
        /// The unit string of the channel.
        /// </summary>
        public string UnitString
        {
            get { return m_properties.UnitString; }
        }

        /// <summary>
        /// The name and unit string of the channel.
        /// </summary>
        public string NameAndUnit
        {
            get { return m_properties.NameAndUnit; }
        }

        /// <summary>
        /// The current value of the channel.
        /// </summary>
        public string CurrentValue
        {
            // With no current monitor the NoValue text is shown, whereas the datum and delta yield
            // null instead.
            get { return (!IsCurrentValueValid) ? Toolbox.Assets.ToolboxAssets.String_NoValue : FormatCurrent(m_currentMonitor.Value); }
        }

        /// <summary>
        /// Whether the current value is or can be valid.
        /// </summary>
        private bool IsCurrentValueValid
        {
            get { return m_currentMonitor != null; }
        }

        /// <summary>
        /// The widest string that represents the current value given the minimum and maximum values over which it will vary.
        /// </summary>
        /// <remarks>
        /// This is used for determining the maximum string length required for the CurrentValue property.
        /// </remarks>
        public string WidestCurrentValue
        {
            get
            { 
                // Computed once, on first read, from the text at that moment and the display
                // range, then cached. Later value or range changes do not widen it. With range -10
                // to 250 at one decimal place both ends are five characters, so the result is
                // "00000" unless the current text is longer.
                if (m_widestCurrentValue == null)
                {
                    // Work out the maximum number of characters in the current, minimum, maximum or NoValue strings.
                    int numberOfCharacters = 0;
                    if (CurrentValue != null)
                        numberOfCharacters = CurrentValue.Length;
                    // Obtain the range.
                    Range range = m_properties.DisplayRange;
                    if (range != null)
                    {
                        numberOfCharacters = Math.Max(numberOfCharacters, FormatCurrent(range.Minimum).Length);
                        numberOfCharacters = Math.Max(numberOfCharacters, FormatCurrent(range.Maximum).Length);
                    }

                    // Construct the widest string from the number of characters.
                    m_widestCurrentValue = ConstructWidestString(numberOfCharacters);
                }
                
                // Return the widest string we've determined.
                return m_widestCurrentValue;
            }
        }

        /// <summary>
        /// The datum value of the channel.
        /// </summary>
        public string DatumValue
        {
            get { return (!IsDatumValueValid) ? null : FormatDatum(m_datumMonitor.Value); }
        }

        /// <summary>
        /// Whether the datum value is or can be valid.
        /// </summary>
        private bool IsDatumValueValid
        {
            get { return IsDatumLoaded && m_datumMonitor != null; }
        }

        /// <summary>
        /// Whether an datum comparison file is available.
        /// </summary>
        public bool IsDatumLoaded
        {
            get { return m_datumDataSelection != null && m_datumDataSelection.Outing != null; }
        }

        /// <summary>
        /// The widest string representing a datum value.
        /// </summary>
        public string WidestDatumValue
        {
            get
            {
                // No width is worked out until a datum is loaded. When the datum value is null the
                // count stays zero and the cached result stays null, so the width is retried on
                // the next read. The range is only considered once a datum value exists.
                if (m_widestDatumValue == null && IsDatumLoaded)
                {
                    // Work out the maximum number of characters in the current, minimum or maximum datum strings.
                    int numberOfCharacters = 0;
                    if (DatumValue != null)
                    {
                        numberOfCharacters = DatumValue.Length;
                        // Obtain the range.
                        Range range = m_properties.DisplayRange;
                        if (range != null)
                        {
                            numberOfCharacters = Math.Max(numberOfCharacters, FormatDatum(range.Minimum).Length);
                            numberOfCharacters = Math.Max(numberOfCharacters, FormatDatum(range.Maximum).Length);
                        }
                    }

                    // Construct the widest string from the number of characters.
                    m_widestDatumValue = ConstructWidestString(numberOfCharacters);
                }
                
                // Return the widest string we've determined.
                return m_widestDatumValue;
            }
        }

        /// <summary>
        /// Whether all values are deltas.
        /// </summary>
        public bool ValuesAreDeltas
        {
            get { return m_properties.ValuesAreDeltas; }
        }

        /// <summary>
        /// The difference between the datum and current value.
        /// </summary>
        public string DeltaValue
        {
            get
            {
                string deltaString = null;
                if (IsCurrentValueValid && IsDatumValueValid)
                {
                    // The delta is current minus datum, so it is positive when the current run
                    // reads higher: 12.5 against 12.7 at one decimal place gives "(-0.2)". If
                    // either side is NaN the difference is NaN and the result is null.
                    deltaString = FormatDelta(m_currentMonitor.Value - m_datumMonitor.Value);
                }
                return deltaString;
            }
        }

        /// <summary>
        /// The widest string representing a delta value.
        /// </summary>
        public string WidestDeltaValue
        {
            get
            {
                if (m_widestDeltaValue == null && IsDatumLoaded)
                {
                    // Work out the maximum number of characters in the delta string.
                    int numberOfCharacters = 0;
                    if (DeltaValue != null)
                    {
                        numberOfCharacters = DeltaValue.Length;
                        // Obtain the range.
                        Range range = m_properties.DisplayRange;
                        if (range != null)
                        {
                            // The span of the range bounds the delta width, e.g. range -10 to 250
                            // at one decimal place formats as "(+260.0)", eight characters.
                            numberOfCharacters = Math.Max(numberOfCharacters, FormatDelta(range.Maximum - range.Minimum).Length);
                        }
                    }

                    // Construct the widest string from the number of characters.
                    m_widestDeltaValue = ConstructWidestString(numberOfCharacters);
                }

                // Return the widest string we've determined.
                return m_widestDeltaValue;
            }
        }

        /// <summary>
        /// The channel colour expressed as a brush.
        /// </summary>
        public SolidColorBrush ColorBrush
        {
            get;
            private set;
        }
        #endregion

        #region Value Formatting
        /// <summary>
        /// Format a current value.
        /// </summary>
        /// <param name="displayValue">The display value.</param>
        /// <returns>A string representation of the display value or the NoValue string if the displayValue is NaN.</returns>
        public string FormatCurrent(double displayValue)
        {
            if (double.IsNaN(displayValue))
                return Qualefen.Toolbox.Assets.ToolboxAssets.String_NoValue;
            return displayValue.ToString(m_precisionString, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Format a datum value.
        /// </summary>
        /// <param name="displayValue">The value.</param>
        /// <returns>A string representation of the display value or null if the displayValue is NaN.</returns>
        public string FormatDatum(double displayValue)
        {
            if (double.IsNaN(displayValue))
                return null;
            return displayValue.ToString(m_precisionString, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Format a delta value.
        /// </summary>
        /// <param name="deltaDisplayValue">The delta display value.</param>
        /// <returns>A string representation of the delta value including a sign (+ or -) or null if the displayValue is NaN.</returns>
        public string FormatDelta(double deltaDisplayValue)
        {
            string deltaString = null;
            if (!double.IsNaN(deltaDisplayValue))
            {
                // Format using the channel's precision.
                deltaString = deltaDisplayValue.ToString(m_precisionString, System.Globalization.CultureInfo.CurrentCulture);

                // Apply a sign.
                if (deltaDisplayValue >= 0.0)
                    deltaString = "+" + deltaString;
                else
                {
                    // Negative value, but rounded to the display precision the value could be no different to zero?
                    double roundedValue = Math.Round(deltaDisplayValue, Math.Max(0, m_properties.DecimalPlaces));
                    // The "N" format on this framework drops the minus when a negative value
                    // rounds to zero, e.g. -0.04 at one decimal place gives "0.0". The minus is
                    // added back so the result reads "(-0.0)" and still shows the direction. Other
                    // negative values already carry the culture's minus sign, as in "(-0.2)".
                    if (roundedValue == 0.0)
                        deltaString = "-" + deltaString;
                    // Else sign is already included...
                }

                // Parenthesise.
                deltaString = "(" + deltaString + ")";
            }
            return deltaString;
        }

        /// <summary>
        /// Construct a string of a given length in characters.
        /// </summary>
        /// <param name="numberOfCharacters">The number of character required in the string.</param>
        /// <returns>The correctly sized string or null.</returns>
        private static string ConstructWidestString(int numberOfCharacters)
        {
            string widestString = null;
            if (numberOfCharacters > 0)
            {
                // Zeros stand in for digits so the caller gets a sample of the right length; zero
                // characters yields null.
                widestString = new string('0', numberOfCharacters);
            }
            return widestString;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Datum data selection has changed.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Nothing.</param>
        void m_comparisonTaskSource_DatumDataSelectionChanged(object sender, EventArgs e)
        {
            HookupDatumDataSelection();
            RaisePropertyChanged(() => IsDatumLoaded);
            RaisePropertyChanged(() => DatumValue);
            RaisePropertyChanged(() => DeltaValue);
        }

        /// <summary>
        /// Notify datum selection availability.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Ignored.</param>
        void m_datumDataSelection_OutingChanged(object sender, EventArgs e)
        {
            // The datum counts as loaded only while the selection has an outing, and the datum
            // and delta values follow it.
            RaisePropertyChanged(() => IsDatumLoaded);
            RaisePropertyChanged(() => DatumValue);
            RaisePropertyChanged(() => DeltaValue);
        }

        /// <summary>
        /// Data selection disposed.
        /// </summary>
        /// <param name="sender">Ignored.</param>
        /// <param name="e">Ignored.</param>
        void m_datumDataSelection_Terminating(object sender, EventArgs e)
        {
            UnhookDatumDataSelection();
        }
        #endregion

        #region Datum data selection handling
        /// <summary>
        /// Hookup the datum data selection.
        /// </summary>
        private void HookupDatumDataSelection()
        {
            // Releasing the previous selection first keeps exactly one pair of handlers on exactly
            // one selection, even when the same selection is handed in again.
            UnhookDatumDataSelection();

            m_datumDataSelection = m_comparisonTaskSource.DatumDataSelection;

            if (m_datumDataSelection != null)
            {
                m_datumDataSelection.OutingChanged += m_datumDataSelection_OutingChanged;
                m_datumDataSelection.Terminating += m_datumDataSelection_Terminating;
            }
        }

        /// <summary>
        /// Unhook the datum data selection if available.
        /// </summary>
        private void UnhookDatumDataSelection()
        {
            if (m_datumDataSelection != null)
            {
                m_datumDataSelection.Terminating -= m_datumDataSelection_Terminating;
                m_datumDataSelection.OutingChanged -= m_datumDataSelection_OutingChanged;
                m_datumDataSelection = null;
            }
        }
        #endregion

        #region Task handling
        /// <summary>
        /// Unhook the task if available.
        /// </summary>
        private void UnhookTask()
        {
            // Monitors are disposed first; afterwards CurrentValue reads NoValue and DatumValue
            // null. Both task termination and Dispose reach here, and the null checks make the
            // second call do nothing.
            UnhookChannels();

            if (m_task != null)
            {
                m_task.CursorTimeChanged -= m_task_CursorTimeChanged;
                m_task.Terminating -= m_task_Terminating;
                m_task = null;
            }
        }

        /// <summary>
        /// Unhook all channels that may be hooked.
        /// </summary>
        private void UnhookChannels()
        {
            if (m_currentMonitor != null)
            {
                m_currentMonitor.Dispose();
                m_currentMonitor = null;
            }
            if (m_datumMonitor != null)
            {
                m_datumMonitor.Dispose();
                m_datumMonitor = null;
            }
        }

        /// <summary>
        /// Update the channel monitors' cursor times.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="eventArgs">Nothing.</param>
        void m_task_CursorTimeChanged(object sender, EventArgs eventArgs)
        {
            // The time is only used by a monitor whose task source is not a comparison task
            // source; otherwise setting it just queues a refresh. m_task is non-null here because
            // this handler is removed whenever it is cleared.
            long cursorTime = m_task.Cursor;

            // Update cursors.
            if (m_currentMonitor != null)
                m_currentMonitor.CursorTime = cursorTime;
            if (m_datumMonitor != null)
                m_datumMonitor.CursorTime = cursorTime;
        }

        /// <summary>
        /// Handle task termination.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Nothing.</param>
        void m_task_Terminating(object sender, EventArgs e)
        {
            UnhookTask();
        }
        #endregion

        #region ChannelMonitor
        /// <summary>
        /// Monitors a channel.
        /// </summary>
        /// <remarks>
        /// This class hooks up the channel and handles notification of new data and cursor times.
        /// </remarks>
        private class ChannelMonitor : IDisposable
        {
            #region Fields
            /// <summary>
            /// The current data selection cursor time.
            /// </summary>
            private long m_cursorTime;

            /// <summary>
            /// The data selection to monitor.
            /// </summary>
            private DordaVio.DataAnalysis.DataSelection m_dataSelection;

            /// <summary>
            /// The data selection start time.
            /// </summary>
            private long m_dataSelectionStartTime;

            /// <summary>
            /// The channel to monitor.
            /// </summary>
            private DordaVio.DataAnalysis.Channel m_channel;

            /// <summary>
            /// A flag which forces only a single call to update the value at a time.
            /// </summary>
            private bool m_updatingValue;

            /// <summary>
            /// The section of code invoked when the channel's value changes.
            /// </summary>
            private Action m_updateValue;

            /// <summary>
            /// The channel's current value unformatted.
            /// </summary>
            private double m_value = double.NaN;

            /// <summary>
            /// The channel's current formatted value.
            /// </summary>
            private string m_formattedValue = Qualefen.Toolbox.Assets.ToolboxAssets.String_NoValue;

            /// <summary>
            /// Used to determine whether the monitors should use distance or time-based cursors.
            /// </summary>
            private Qualefen.Toolbox.Infrastructure.IComparisonTaskSource m_taskSource;

            /// <summary>
            /// Used to determine whether the monitors should use distance or time-based cursors.
            /// </summary>
            private Qualefen.Toolbox.Infrastructure.IDistanceModeManager m_distanceModeManager;

            /// <summary>
            /// Determines whether the datum or current task cursor time will be used.
            /// </summary>
            private bool m_useDatum;
            #endregion

            #region Construction
            /// <summary>
            /// Construct a ChannelMonitor.
            /// </summary>
            /// <param name="dataSelection">The data selection which contains the channel to monitor.</param>
            /// <param name="properties">The channel to monitor.</param>
            /// <param name="updateValue">A section of code which is invoked when the channel's value changes.</param>
            /// <param name="taskSource">Is used to determine whether task, datum or distance cursors are required.</param>
            /// <param name="useDatum">Whether datum or current task cursors are required.</param>
            public ChannelMonitor(DordaVio.DataAnalysis.DataSelection dataSelection, ChannelDisplayProperties properties, Action updateValue, DordaVio.Toolbox.Displays.ITaskSource taskSource, bool useDatum)
            {
                // Cache fields.
                m_dataSelection = dataSelection;
                m_dataSelection.TimesChanged += m_dataSelection_TimesChanged;
                m_dataSelection.Terminating += m_dataSelection_Terminating;
                m_dataSelectionStartTime = m_dataSelection.StartTime;
                // The channel may be absent from this selection; then no channel events are hooked
                // and every update yields NaN.
                m_channel = dataSelection.GetChannel(properties.Name, properties.Unit);

                if (m_channel != null)
                {
                    m_channel.AvailabilityChanged += m_channel_AvailabilityChanged;
                    m_channel.DataChanged += m_channel_DataChanged;
                    m_channel.StateChanged += m_channel_StateChanged;
                    m_channel.Terminating += m_channel_Terminating;
                }

                m_updateValue = updateValue;

                // Cache fields which determine whether we are using distance or time mode cursors.
                m_taskSource = taskSource as Qualefen.Toolbox.Infrastructure.IComparisonTaskSource;
                // The distance-mode manager is only looked for on a task source that is also a
                // comparison task source. A change of mode re-reads the value at the new cursor.
                if (m_taskSource != null)
                {
                    m_distanceModeManager = taskSource as Qualefen.Toolbox.Infrastructure.IDistanceModeManager;
                    if (m_distanceModeManager != null)
                    {
                        m_distanceModeManager.IsDistanceModeChanged += m_distanceModeManager_IsDistanceModeChanged;
                    }
                }

                // Cache as later update methods will require them.
                m_useDatum = useDatum;

                // Initial update.
                Update();
            }
            #endregion

            #region Disposal
            /// <summary>
            /// Dispose of this object.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Called as the implementation of Dispose. 
            /// </summary>
            /// <param name="disposing">Specify true if called from Dispose and false if called from the finaliser.</param>
            /// <remarks>
            /// Since this class does not have any finaliser the disposing parameter will always be true and can be ignored.
            /// </remarks>
            protected virtual void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (m_distanceModeManager != null)
                    {
                        m_distanceModeManager.IsDistanceModeChanged -= m_distanceModeManager_IsDistanceModeChanged;
                        m_distanceModeManager = null;
                    }

                    // A DoUpdate already queued still runs after disposal; it finds the selection
                    // null, sets NaN and invokes the callback.
                    UnhookDataSelection();
                }
            }
            #endregion

            #region Task management
            /// <summary>
            /// Update the cursor time to display data for.
            /// </summary>
            public long CursorTime
            {
                set
                {
                    m_cursorTime = value;
                    // Every assignment queues an update, even when the time is unchanged.
                    Update();
                }
            }

            /// <summary>
            /// Obtain the unformatted value.
            /// </summary>
            public double Value
            {
                get
                {
                    return m_value;
                }
            }

            /// <summary>
            /// Unhook the data selection if still hooked.
            /// </summary>
            private void UnhookDataSelection()
            {
                UnhookChannel();

                if (m_dataSelection != null)
                {
                    m_dataSelection.TimesChanged -= m_dataSelection_TimesChanged;
                    m_dataSelection.Terminating -= m_dataSelection_Terminating;
                    m_dataSelection = null;
                }
            }

            /// <summary>
            /// Unhook the channel if still hooked.
            /// </summary>
            private void UnhookChannel()
            {
                if (m_channel != null)
                {
                    m_channel.AvailabilityChanged -= m_channel_AvailabilityChanged;
                    m_channel.StateChanged -= m_channel_StateChanged;
                    m_channel.Terminating -= m_channel_Terminating;
                    m_channel.DataChanged -= m_channel_DataChanged;
                    m_channel = null;
                }
            }

            /// <summary>
            /// Update the start time.
            /// </summary>
            /// <param name="sender">Not used.</param>
            /// <param name="e">Nothing.</param>
            void m_dataSelection_TimesChanged(object sender, EventArgs e)
            {
                // The start time offsets every cursor read, so it is refreshed before the value is
                // re-read.
                m_dataSelectionStartTime = m_dataSelection.StartTime;
                Update();
            }

            /// <summary>
            /// Data selection termination.
            /// </summary>
            /// <param name="sender">Not used.</param>
            /// <param name="e">Nothing.</param>
            void m_dataSelection_Terminating(object sender, EventArgs e)
            {
                // This also unhooks the channel, so later updates yield NaN.
                UnhookDataSelection();
            }

            /// <summary>
            /// Update the channel's acqusition association.
            /// </summary>
            /// <param name="sender">Not used.</param>
            /// <param name="e">Nothing.</param>
            void m_channel_AvailabilityChanged(object sender, EventArgs e)
            {
                Update();
            }

            /// <summary>
            /// Data availability in the channel.
            /// </summary>
            /// <param name="sender">Not used.</param>
            /// <param name="e">Nothing.</param>
            void m_channel_DataChanged(object sender, DordaVio.DataAnalysis.DataChangedEventArgs e)
            {
                Update();
            }

            /// <summary>
            /// Called when the channel's state changes.
            /// </summary>
            /// <param name="sender">Not used.</param>
            /// <param name="e">Nothing.</param>
            void m_channel_StateChanged(object sender, DordaVio.DataAnalysis.StateChangedEventArgs e)
            {
                Update();
            }

            /// <summary>
            /// Handle channel termination.
            /// </summary>
            /// <param name="sender">Not used.</param>
            /// <param name="e">Nothing.</param>
            void m_channel_Terminating(object sender, EventArgs e)
            {
                UnhookChannel();
            }

            /// <summary>
            /// Handle changes to distance mode.
            /// </summary>
            /// <param name="sender">Not used.</param>
            /// <param name="e">Nothing.</param>
            void m_distanceModeManager_IsDistanceModeChanged(object sender, EventArgs e)
            {
                Update();
            }
            #endregion

            #region Update method
            /// <summary>
            /// Update the cursor's value.
            /// </summary>
            private void Update()
            {
                // If an update requested is already pending, ignore this one.
                if (!m_updatingValue)
                {
                    // Invoke update...
                    m_updatingValue = true;
                    // Updates are coalesced. While one DoUpdate is queued on the current thread's
                    // dispatcher, further requests are dropped. DoUpdate clears the flag before
                    // reading, so a change arriving during it queues another pass. Because the
                    // read is deferred, the value and the callback always come after the
                    // triggering event, never inside it.
                    System.Windows.Threading.Dispatcher.CurrentDispatcher.InvokeAsync(DoUpdate);
                }
            }

            /// <summary>
            /// Update the cursor's value.
            /// </summary>
            private void DoUpdate()
            {
                // Clear cached flag.
                m_updatingValue = false;

                // Obtain value...
                if (m_dataSelection != null && m_channel != null)
                {
                    // A failed lookup leaves NaN, which formats as NoValue for the current value
                    // and as null for datum and delta.
                    long valueTime;
                    // Are we using a distance or time-based cursor?
                    if (m_taskSource != null)
                    {
                        // Get the corresponding time.
                        valueTime = m_dataSelectionStartTime + ((m_useDatum) ? m_taskSource.DatumCursorTime : m_taskSource.CurrentCursorTime);
                    }
                    else
                    {
                        // Just add the time offset of the data selection to the cursor time to obtain the actual value time.
                        valueTime = m_dataSelectionStartTime + m_cursorTime;
                    }

                    // Obtain value for channel and time.
                    if (!m_channel.GetValueAtTime(valueTime, ref m_value))
                        m_value = double.NaN;
                }
                else
                    m_value = double.NaN;

                // Notify changes...
                m_updateValue();
            }
            #endregion
        }
        #endregion
    }
}
