namespace Qualefen.Toolbox.ViewModels
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using Assets;
    using Infrastructure;
    using DordaVio.DataAnalysis;

    /// <summary>
    /// View model for the @see cref="TimeRegionsMetricView"/>.
    /// </summary>
    public class TimeRegionsMetricViewModel : MetricViewModel, INotifyPropertyChanged
    {
        //==========================================================================================
        // Constructor & Destructor
        //==========================================================================================

        /// <summary>
        /// Construct an instance of this class.
        /// </summary>
        /// <param name="timeRegions">Time regions to display.</param>
        /// <param name="dataSelection">Data selection.</param>
        /// <param name="properties">Display properties.</param>
        public TimeRegionsMetricViewModel(ObservableCollection<ITimeRegion> timeRegions, DataSelection dataSelection, MetricDisplayProperties properties)
            : base(dataSelection, properties, false)
        {
            // Set meta-data
            ValueComparer = properties.ValueComparer;
            m_highlightBest = properties.HighlightBestValue;

            // Set the initial time regions.
            TimeRegions = timeRegions;
        }

        /// <summary>
        /// Releases the unmanaged and - optionally - managed resources used by the object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Going through the setter detaches every collection and region handler before the
                // base disposes.
                TimeRegions = null;
            }

            base.Dispose(disposing);
        }

        //==========================================================================================
        // Properties
        //==========================================================================================

        /// <summary>
        /// Value as a formatted string.
        /// </summary>
        public Collection<string> Values
        {
            get { return GetValue(ValuesProperty) as Collection<string>; }
        }

        /// <summary>
        /// The value (as a string) to highlight.
        /// </summary>
        public string HighlightValue
        {
            get
            {
                // -1 means no region is highlighted. An index past the current values also yields
                // an empty string.
                if (HighlightValueIndex == -1 || HighlightValueIndex >= Values.Count)
                {
                    return String.Empty;
                }

                return Values[HighlightValueIndex];
            }
        }

        /// <summary>
        /// The index of the value to highlight.
        /// </summary>
        public int HighlightValueIndex { get; private set; }

        /// <summary>
        /// Numerical equivalents of the values to display
        /// </summary>
        public Collection<double> DisplayValues
        {
            get { return m_displayValues; }
        }

        /// <summary>
        /// The time regions to visualize.
        /// </summary>
        public ObservableCollection<ITimeRegion> TimeRegions
        {
            get { return m_timeRegions; }
            set
            {
                if (value != m_timeRegions)
                {
                    // Unsubscribe from changes to the old collection
                    if (m_timeRegions != null)
                    {
                        // Detach from the old collection and each of its regions so they stop
                        // triggering updates and no longer keep this view model reachable through
                        // their event handlers.
                        m_timeRegions.CollectionChanged -= TimeRegions_CollectionChanged;
                        foreach (var region in m_timeRegions)
                        {
                            region.RegionChanged -= region_RegionChanged;
                        }
                    }

                    // Set the new regions
                    m_timeRegions = value;

                    // Subscribe to changes to the new collection
                    if (m_timeRegions != null)
                    {
                        m_timeRegions.CollectionChanged += TimeRegions_CollectionChanged;
                        foreach (var region in m_timeRegions)
                        {
                            // Each region is watched individually, so edits to a region recompute
                            // the values even when the collection itself does not change.
                            region.RegionChanged += region_RegionChanged;
                        }
                    }

                    // Recompute for the new collection. Setting null leaves an empty Values
                    // collection and the no-value text.
                    UpdateValue();
                }
            }
        }

        /// <summary>
        /// Comparer for comparing the relative magnitude of values.
        /// </summary>
        public IComparer<double> ValueComparer { get; private set; }

        /// <summary>
        /// Font size for the text that displays the value.
        /// </summary>
        public double ValueFontSize
        {
            get { return m_valueFontSize; }
            set
            {
                if (value != m_valueFontSize)
                {
                    m_valueFontSize = value;
                    // Reuses one shared args instance instead of allocating one per change.
                    OnPropertyChanged(s_valueFontSizeChanged);
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Collection of Time Regions has changed.
        /// </summary>
        void TimeRegions_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (var region in e.OldItems.Cast<ITimeRegion>())
                {
                    region.RegionChanged -= region_RegionChanged;
                }
            }

            if (e.NewItems != null)
            {
                foreach (var region in e.NewItems.Cast<ITimeRegion>())
                {
                    region.RegionChanged += region_RegionChanged;
                }
            }

            // Recompute after any change to membership or order of the collection.
            UpdateValue();
        }

        /// <summary>
        /// Time region changed.
        /// </summary>
        void region_RegionChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        #endregion Event Handlers

        /// <summary>
        /// Update the value displayed by the metric.
        /// </summary>
        protected override void UpdateValue()
        {
            // Any call that arrives while an update is running, such as one from an event raised
            // during the loop, returns at once and is dropped rather than queued.
            if (m_updating)
            {
                return;
            }

            m_updating = true;

            var values = new Collection<string>();
            var displayValues = new Collection<double>();
            // Used only when there is no collection. An empty collection joins to an empty string
            // instead.
            var valueString = ToolboxAssets.String_NoValue;

            var scalar = Scalar;
            // Availability is checked once, before the loop. If it is not available, every region
            // gets the no-value text and NaN.
            var available = (scalar != null) && (scalar.State == DataState.Available);

            // Iterate over the time regions
            if (m_timeRegions != null)
            {
                foreach (var timeRegion in m_timeRegions)
                {
                    // Get the value from the data provider
                    if (available)
                    {
                        // The one scalar is pointed at each region in turn, so GetDisplayValue
                        // reads for that region. Afterwards it is left on the last region.
                        scalar.TimeRegion = timeRegion.Region;

                        // Attempt to get the display value for this region.
                        double displayValue = double.NaN;
                        if (GetDisplayValue(ref displayValue))
                        {
                            // Format and add the value to the results collection
                            values.Add(FormatValue(displayValue));
                            displayValues.Add(displayValue);
                        }
                        // No value available.
                        else
                        {
                            values.Add(ToolboxAssets.String_NoValue);
                            // NaN marks a missing value and keeps the numbers aligned one-to-one
                            // with the regions, since ranking below indexes both by the same
                            // position.
                            displayValues.Add(double.NaN);
                        }
                    }
                    else
                    {
                        values.Add(ToolboxAssets.String_NoValue);
                        // Same NaN placeholder, so there is still one entry per region when the
                        // scalar has no available data.
                        displayValues.Add(double.NaN);
                    }
                }

                // Concatenate the value strings together for ValueString.
                valueString = String.Join(", ", values);
            }

            // Replaced, not cleared, so a reference taken earlier from DisplayValues keeps the old
            // numbers.
            m_displayValues = displayValues;

            // Set the actual values
            SetValue(ValuesPropertyKey, values);

            // If we have some display values and a comparer, find the index 
            // of the best performance.
            if (m_displayValues.Any() && (ValueComparer != null))
            {
                var highlightedIndex = -1;
                double? highlightedValue = null;

                // Indexes both m_timeRegions and m_displayValues by i, which relies on the loop
                // above adding exactly one entry per region. m_displayValues is non-empty only
                // when m_timeRegions was non-null at that loop, so m_timeRegions cannot be null
                // here.
                for (var i = 0; i < m_timeRegions.Count; ++i)
                {
                    // Ignore any timeRegions we have been asked not to include in
                    // performance ranking
                    if (!m_timeRegions[i].IncludeInPerformanceRanking)
                    {
                        continue;
                    }

                    var v = m_displayValues[i];

                    // Regions without a value are never highlighted. If every included value is
                    // NaN, or every region is excluded, the index stays -1.
                    if (double.IsNaN(v))
                    {
                        continue;
                    }

                    // Select the first value as highlighted
                    if (!highlightedValue.HasValue)
                    {
                        // The first included, non-NaN value seeds the comparison.
                        highlightedValue = v;
                        highlightedIndex = i;
                    }
                    else
                    {
                        // The comparison is strict, so ties keep the earlier region. With a
                        // comparer that ranks larger numbers as greater and m_highlightBest set,
                        // values 5, 7, 7 highlight index 1. With it clear, 5, 3, 3 also highlight
                        // index 1.
                        if (m_highlightBest && (ValueComparer.Compare(v, highlightedValue.Value) > 0))
                        {
                            highlightedValue = v;
                            highlightedIndex = i;
                        }
                        else if (!m_highlightBest && (ValueComparer.Compare(v, highlightedValue.Value) < 0))
                        {
                            highlightedValue = v;
                            highlightedIndex = i;
                        }
                    }
                }

                HighlightValueIndex = highlightedIndex;
            }
                // No display values, or no comparer means no value highlighted
            else
            {
                HighlightValueIndex = -1;
            }

            // Set the formatted value and release the guard
            SetValue(ValuePropertyKey, valueString);
            m_updating = false;
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// The property changed event handler.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raise the PropertyChanged event.
        /// </summary>
        /// <param name="args">The event args.</param>
        protected void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, args);
            }
        }
        #endregion

        //==========================================================================================
        // Member Data
        //==========================================================================================

        /// <summary>
        /// Read-only property key for the formatted display values.
        /// </summary>
        protected static readonly DependencyPropertyKey ValuesPropertyKey = DependencyProperty.RegisterReadOnly(
            "Values",
            typeof(Collection<string>),
            typeof(TimeRegionsMetricViewModel),
            new PropertyMetadata());

        /// <summary>
        /// Dependency property for the formatted display values.
        /// </summary>
        public static readonly DependencyProperty ValuesProperty = ValuesPropertyKey.DependencyProperty;

        /// <summary>
        /// Time regions to visualize.
        /// </summary>
        private ObservableCollection<ITimeRegion> m_timeRegions;

        /// <summary>
        /// Numeric display values
        /// </summary>
        private Collection<double> m_displayValues = new Collection<double>();

        /// <summary>
        /// True if the highest datum should be highlighted.
        /// </summary>
        private readonly bool m_highlightBest;

        /// <summary>
        /// Font size for the text that displays the value.
        /// </summary>
        private double m_valueFontSize = 30.0;

        /// <summary>
        /// Guard against re-entracy.
        /// </summary>
        private bool m_updating = false;
        private static PropertyChangedEventArgs s_valueFontSizeChanged = new PropertyChangedEventArgs("ValueFontSize");
    }
}
