using System;
using System.ComponentModel;
using System.Runtime.Serialization;

using DordaVio.Toolbox.Branding;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Metrics.Export;

namespace DordaVio.Toolbox.Metrics
{
    [Serializable]
    public class TimeRegionsMetricTable : MetricTable, ISerializable, ITimeRegionMetricsSettings
    {
        private static readonly PropertyChangedEventArgs s_showLapPerformancePropertyChangedEventArgs = new PropertyChangedEventArgs("ShowLapPerformance");
        private static readonly PropertyChangedEventArgs s_includeOutLapsPropertyChangedEventArgs = new PropertyChangedEventArgs("IncludeOutLaps");
        private static readonly PropertyChangedEventArgs s_includeInLapsPropertyChangedEventArgs = new PropertyChangedEventArgs("IncludeInLaps");
        private static readonly PropertyChangedEventArgs s_includeSlowLapsPropertyChangedEventArgs = new PropertyChangedEventArgs("IncludeSlowLaps");
        private static readonly PropertyChangedEventArgs s_slowLapFilterEnabledPropertyChangedEventArgs = new PropertyChangedEventArgs("SlowLapFilterEnabled");
        private static readonly PropertyChangedEventArgs s_lapOrderingPropertyChangedEventArgs = new PropertyChangedEventArgs("LapOrdering");
        private static readonly PropertyChangedEventArgs s_lapPerformanceBrandedTextPropertyChangedEventArgs = new PropertyChangedEventArgs("LapPerformanceBrandedText");

        private static readonly UnitsDatabase s_unitsDatabase = UnitsDatabase.Instance;

        private MinimumTimeRegionDuration m_minimumDuration = MinimumTimeRegionDuration.AboveAverage;
        private bool m_showLapPerformance;
        private bool m_includeOutLaps = true, m_includeInLaps = true, m_includeSlowLaps = true;
        private bool m_slowLapFilterEnabled;
        private LapOrdering m_lapOrdering;
        
        private string m_brandedLapText, m_lapPerformanceBrandedText;

        /// <summary>
        /// Create a metric table that lists metrics vs laps.
        /// </summary>
        public TimeRegionsMetricTable()
        {
            // Overrides the AboveAverage field initialiser for new tables. The property setter
            // does nothing when the value is unchanged.
            MinimumDuration = MinimumTimeRegionDuration.None;
            SetLapTextFromBranding();
        }

        #region ISerializable Members
        #region persistence

        private const int s_currentVersion = 2;

        private const string s_persistFileVersion = "LapFileVersion";
        private const string s_persistMinimumDuration = "LapCutOff";
        private const string s_persistShowLapPerformance = "ShowLapPerformance";

        private const string s_persistIncludeOutLaps = "IncludeOutLaps";
        private const string s_persistIncludeInLaps = "IncludeInLaps";
        private const string s_persistIncludeSlowLaps = "IncludeSlowLaps";
        private const string s_persistLapOrdering = "LapOrdering";

        #endregion

        /// <summary>
        /// This constructor is required for serialization (it is called by the framework).
        /// </summary>
        /// <param name="info">The information from which to construct the metric table.</param>
        /// <param name="context">The context.</param>
        /// <exception cref="T:System.ArgumentNullException">The info parameter is null.</exception>
        public TimeRegionsMetricTable(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            int version = info.GetInt32(s_persistFileVersion);
            if (version > s_currentVersion)
                throw new PersistenceVersionTooNewException();

            // Stored as an int, so any integer is cast back without a range check. Going through
            // the property also pushes the value to existing items.
            MinimumDuration = (MinimumTimeRegionDuration)info.GetInt32(s_persistMinimumDuration);

            // Version 1 data has no lap filter or ordering fields, so the field defaults are kept:
            // all laps included and the default ordering.
            if (version > 1)
            {
                m_includeOutLaps = info.GetBoolean(s_persistIncludeOutLaps);
                m_includeInLaps = info.GetBoolean(s_persistIncludeInLaps);
                m_includeSlowLaps = info.GetBoolean(s_persistIncludeSlowLaps);
                m_lapOrdering = (LapOrdering)info.GetValue(s_persistLapOrdering, typeof(LapOrdering));
                m_showLapPerformance = info.GetBoolean(s_persistShowLapPerformance);
            }

            // Branding text is never persisted. It is rebuilt on load so that it matches the
            // current branding.
            SetLapTextFromBranding();
        }

        /// <summary>
        /// This method is required for serialization (it is called by the framework).
        /// </summary>
        /// <param name="info">The information from which to construct the metric table.</param>
        /// <param name="context">The context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(s_persistFileVersion, s_currentVersion);
            info.AddValue(s_persistMinimumDuration, (int)m_minimumDuration);
            info.AddValue(s_persistIncludeOutLaps, m_includeOutLaps);
            info.AddValue(s_persistIncludeInLaps, m_includeInLaps);
            info.AddValue(s_persistIncludeSlowLaps, m_includeSlowLaps);
            info.AddValue(s_persistLapOrdering, m_lapOrdering, typeof(LapOrdering));
            info.AddValue(s_persistShowLapPerformance, m_showLapPerformance);

            base.GetObjectData(info, context);
        }

        #endregion
        /// <summary>
        /// Gets the number of rows in the fixed heading area (the area at the top that remains still when the table scrolls vertically).
        /// </summary>
        public override int FixedRowCount
        {
            get
            {
                return 2; // header row (wide) + heading column (narrow - usually just outing numbers)
            }
        }

        /// <summary>
        /// Gets the number of fixed columns. See FixedRowCount.
        /// </summary>
        /// <value></value>
        public override int FixedColumnCount
        {
            get
            {
                return 1; // laps column
            }
        }

        /// <summary>
        /// Gets or sets the ADM model.
        /// </summary>
        protected override ADM ADM
        {
            get { return base.ADM; }
            set
            {
                // Handlers are moved only on a real change, so the same model is never subscribed
                // twice.
                if (ADM != value)
                {
                    // Unsubscribe from the old model so that it does not keep this table alive or
                    // drive updates to it.
                    if (ADM != null)
                    {
                        ADM.SlowLapFilterEnabledChanged -= ADM_SlowLapFilterEnabledChanged;
                        ADM.PerformanceFormatChanged -= ADM_PerformanceFormatChanged;
                        ADM.TimeFormatChanged -= ADM_TimeFormatChanged;
                        ADM.TimePrecisionChanged -= ADM_TimePrecisionChanged;
                        ADM.SpeedUnitChanged -= ADM_SpeedUnitChanged;
                        ADM.SpeedPrecisionChanged -= ADM_SpeedPrecisionChanged;
                    }

                    base.ADM = value;

                    if (ADM != null)
                    {
                        ADM.SlowLapFilterEnabledChanged += ADM_SlowLapFilterEnabledChanged;
                        ADM.PerformanceFormatChanged += ADM_PerformanceFormatChanged;
                        ADM.TimeFormatChanged += ADM_TimeFormatChanged;
                        ADM.TimePrecisionChanged += ADM_TimePrecisionChanged;
                        ADM.SpeedUnitChanged += ADM_SpeedUnitChanged;
                        ADM.SpeedPrecisionChanged += ADM_SpeedPrecisionChanged;
                    }

                    // The cached slow-lap flag is resynchronised here and falls back to false when
                    // there is no model.
                    SlowLapFilterEnabled = ADM != null ? ADM.SlowLapFilterEnabled : false;
                    // Also clears the performance text to empty when the model is removed.
                    UpdateLapPerformanceBrandedText();
                }
            }
        }

        /// <summary>
        /// Gets the selected text for showing in laps.
        /// </summary>
        /// <value>The show in laps branded text.</value>
        public string ShowInLapsBrandedText { get; private set; }

        /// <summary>
        /// Gets the selected text for showing slow laps.
        /// </summary>
        /// <value>The show slow laps branded text.</value>
        public string ShowSlowLapsBrandedText { get; private set; }

        /// <summary>
        /// Gets the selected text for showing out laps.
        /// </summary>
        /// <value>The show out laps branded text.</value>
        public string ShowOutLapsBrandedText { get; private set; }

        /// <summary>Gets the selected text for lap order.</summary>
        /// <value>The lap ordering branded text.</value>
        public string LapOrderBrandedText { get; private set; }

        /// <summary>
        /// Gets the selected text for showing lap performance.
        /// </summary>
        /// <value>The lap performance branded text.</value>
        public string LapPerformanceBrandedText
        {
            get { return m_lapPerformanceBrandedText; }
            private set
            {
                if (m_lapPerformanceBrandedText != value)
                {
                    m_lapPerformanceBrandedText = value;
                    OnPropertyChanged(s_lapPerformanceBrandedTextPropertyChangedEventArgs);
                    if (LapPerformanceBrandedTextChanged != null)
                        LapPerformanceBrandedTextChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Occurs when the LapPerformanceBrandedText property has changed.</summary>
        public event EventHandler LapPerformanceBrandedTextChanged;

        #region implementation

        /// <summary>Gets the number of subrows used for the outing header row.</summary>
        protected override int OutingHeaderSubRowCount
        {
            get { return 1; }
        }

        /// <summary>Gets the number of subrows used for the region header row.</summary>
        protected override int RegionHeaderSubRowCount
        {
            get { return 1; }
        }

        /// <summary>Gets the header labels for each of the selected time segment types.</summary>
        protected override string[] RegionDescriptions
        {
            get { return new[] {m_brandedLapText}; }
        }

        protected override OutingLayout OutingLayout
        {
            get { return OutingLayout.GroupedColumns; }
        }
        #endregion

        #region ITableDisplay Members

        #region utility functions

        /// <summary>Make sure ADM changes are handled.</summary>
        private void ADM_SlowLapFilterEnabledChanged(object sender, EventArgs e)
        {
            // cause formatting of text
            SlowLapFilterEnabled = ADM.SlowLapFilterEnabled;
        }

        /// <summary>Make sure ADM changes are handled.</summary>
        private void ADM_PerformanceFormatChanged(object sender, EventArgs e)
        {
            UpdateLapPerformanceBrandedText();
        }

        /// <summary>Make sure ADM changes are handled.</summary>
        private void ADM_TimeFormatChanged(object sender, EventArgs e)
        {
            UpdateLapPerformanceBrandedText();
        }

        /// <summary>Make sure ADM changes are handled.</summary>
        private void ADM_TimePrecisionChanged(object sender, EventArgs e)
        {
            UpdateLapPerformanceBrandedText();
        }

        /// <summary>Make sure ADM changes are handled.</summary>
        private void ADM_SpeedUnitChanged(object sender, EventArgs e)
        {
            UpdateLapPerformanceBrandedText();
        }

        /// <summary>Make sure ADM changes are handled.</summary>
        private void ADM_SpeedPrecisionChanged(object sender, EventArgs e)
        {
            UpdateLapPerformanceBrandedText();
        }

        /// <summary>Updates the lap performance branded text using the current settings.</summary>
        private void UpdateLapPerformanceBrandedText()
        {
            string lapPerformanceBrandedText = string.Empty;

            if (ADM != null)
            {
                // The performance format enum is written with its default string form, followed by
                // the unit in brackets. For example, "LAP LapTime (min:sec)".
                lapPerformanceBrandedText = m_brandedLapText + " " + ADM.PerformanceFormat;
                if (ADM.PerformanceFormat == PerformanceFormat.LapTime)
                {
                    string timeUnitName;
                    switch (ADM.TimeFormat)
                    {
                        case TimeFormat.Seconds:
                            timeUnitName = "sec";
                            break;
                        case TimeFormat.MinuteSeconds:
                            timeUnitName = "min:sec";
                            break;
                        case TimeFormat.HourMinuteSeconds:
                            timeUnitName = "hr:min:sec";
                            break;
                        default:
                            // Any time format not listed here throws, so a new TimeFormat value
                            // needs a case added here.
                            throw new UnexpectedEnumValueException("ADM.TimeFormat", (int)ADM.TimeFormat, typeof(TimeFormat));
                    }
                    lapPerformanceBrandedText += " (" + timeUnitName + ")";
                }
                else
                {
                    lapPerformanceBrandedText += " (" + s_unitsDatabase.UnitAbbr(Quantity.Speed, ADM.SpeedUnit) + ")";
                }
            }

            LapPerformanceBrandedText = lapPerformanceBrandedText;
        }

        /// <summary>
        /// Gets the lap text from branding.
        /// </summary>
        private void SetLapTextFromBranding()
        {
            // The branding object is disposed once the strings have been read. The strings are
            // kept as plain copies.
            using (var branding = new BrandingInfo())
            {
                m_brandedLapText = branding.GetBrandedText(BrandingText.Lap, BrandingCapitalisation.Uppercase);

                // The plural is formed by appending "s" to the branded word, for example "LAP"
                // becomes "LAPs".
                string laps = m_brandedLapText + "s";

                ShowOutLapsBrandedText = "Show " + branding.GetBrandedText(BrandingText.Out_Flag, BrandingCapitalisation.Uppercase) + " " + laps;
                ShowInLapsBrandedText = "Show " + branding.GetBrandedText(BrandingText.In_Flag, BrandingCapitalisation.Uppercase) + " " + laps;
                ShowSlowLapsBrandedText = "Show Slow " + laps;
                LapOrderBrandedText = m_brandedLapText + " Order";
            }
        }

        #endregion utility functions

        /// <summary>Gets the minimum region duration that will be shown in the table.</summary>
        public MinimumTimeRegionDuration MinimumDuration
        {
            get { return m_minimumDuration; }
            set
            {
                if (value != m_minimumDuration)
                {
                    // update the selection items
                    var items = DataSelectionItems;
                    if (items != null)
                    {
                        // The explicit cast in foreach throws if any item is not a
                        // TableTimeRegionsDataSelectionItem. CreateDataSelectionItem always builds
                        // that type.
                        foreach (TableTimeRegionsDataSelectionItem item in items)
                        {
                            // The enum value is passed on as a number of seconds, so its
                            // underlying integer values carry meaning.
                            item.SetMinimumDurationSeconds((int)value);
                        }
                    }
                    // The field is updated after the items, and no change notification is raised
                    // for this property.
                    m_minimumDuration = value;
                }
            }
        }

        /// <summary>Gets or sets whether rows displaying lap performance are shown or not.</summary>
        public bool ShowLapPerformance
        {
            get { return m_showLapPerformance; }
            set
            {
                if (m_showLapPerformance != value)
                {
                    m_showLapPerformance = value;
                    OnPropertyChanged(s_showLapPerformancePropertyChangedEventArgs);
                    if (ShowLapPerformanceChanged != null)
                        ShowLapPerformanceChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Occurs when the ShowLapPerformance property has changed.</summary>
        public event EventHandler ShowLapPerformanceChanged;

        /// <summary>Gets whether in-laps in selections are used for calculations or not.</summary>
        public bool IncludeInLaps
        {
            get { return m_includeInLaps; }
            set
            {
                if (m_includeInLaps != value)
                {
                    var items = DataSelectionItems;
                    if (items != null)
                    {
                        foreach (TableTimeRegionsDataSelectionItem item in items)
                        {
                            item.SetIncludeInLaps(value);
                        }
                    }
                    // Items are updated before the field is stored and before the notification, so
                    // listeners see consistent data.
                    m_includeInLaps = value;
                    OnPropertyChanged(s_includeInLapsPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>Gets whether out-laps in selections are used for calculations or not.</summary>
        public bool IncludeOutLaps
        {
            get { return m_includeOutLaps; }
            set
            {
                if (m_includeOutLaps != value)
                {
                    var items = DataSelectionItems;
                    if (items != null)
                    {
                        foreach (TableTimeRegionsDataSelectionItem item in items)
                        {
                            item.SetIncludeOutLaps(value);
                        }
                    }
                    m_includeOutLaps = value;
                    OnPropertyChanged(s_includeOutLapsPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>Gets whether slow laps are used for calculations or not.</summary>
        public bool IncludeSlowLaps
        {
            get { return m_includeSlowLaps; }
            set
            {
                if (m_includeSlowLaps != value)
                {
                    var items = DataSelectionItems;
                    if (items != null)
                    {
                        foreach (TableTimeRegionsDataSelectionItem item in items)
                        {
                            item.SetIncludeSlowLaps(value);
                        }
                    }
                    m_includeSlowLaps = value;
                    OnPropertyChanged(s_includeSlowLapsPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>Gets whether the Analysis Data Model is enabling slow laps.</summary>
        public bool SlowLapFilterEnabled
        {
            get { return m_slowLapFilterEnabled; }
            private set
            {
                // This is changed only through the model events. It is read-only to callers and
                // not persisted, because it reflects the model.
                if (m_slowLapFilterEnabled != value)
                {
                    m_slowLapFilterEnabled = value;
                    OnPropertyChanged(s_slowLapFilterEnabledPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>Gets or sets the order in which laps are listed.</summary>
        public LapOrdering LapOrdering
        {
            get { return m_lapOrdering; }
            set
            {
                if (m_lapOrdering != value)
                {
                    var items = DataSelectionItems;
                    if (items != null)
                    {
                        foreach (TableTimeRegionsDataSelectionItem item in items)
                        {
                            item.SetLapOrdering(value);
                        }
                    }
                    m_lapOrdering = value;
                    OnPropertyChanged(s_lapOrderingPropertyChangedEventArgs);
                }
            }
        }

        /// <summary>
        /// Gets whether a separate selection is used for local pause time computation, or (if not), that the overall pause time is backfilled for each selection.
        /// </summary>
        protected override bool SupportsLocalPause
        {
            // This table uses a separate selection for local pause time instead of backfilling the
            // overall pause.
            get { return true; }
        }

        /// <summary>Factory function to create a new DataSelectionItem.</summary>
        /// <param name="dataSelection">The DataSelection to be represented by the DataSelectionItem.</param>
        /// <returns>A new DataSelectionItem class.</returns>
        protected override DataSelectionItem CreateDataSelectionItem(DataSelection dataSelection)
        {
            return new TableTimeRegionsDataSelectionItem(dataSelection, this);
        }

        #endregion
    }
}
