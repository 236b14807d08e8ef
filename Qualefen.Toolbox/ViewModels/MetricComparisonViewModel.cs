namespace Qualefen.Toolbox.ViewModels
{
    #region Using Directives

    using System;

    using Microsoft.Practices.Prism.ViewModel;

    using Qualefen.Toolbox.Assets;
    using Qualefen.Toolbox.Infrastructure;
    using DordaVio.DataAnalysis;
    using DordaVio.Toolbox;
    using DordaVio.Toolbox.Displays;

    #endregion // Using Directives

    /// <summary>
    /// View-model representation of racing data metrics.
    /// </summary>
    public class MetricComparisonViewModel : NotificationObject, IValueComparisonViewModel, IDisposable
    {
        /// <summary>
        /// Null when the task source is not an IComparisonTaskSource. In that case no datum is
        /// tracked, IsDatumLoaded stays false, and the datum and delta values stay null.
        /// </summary>
        private IComparisonTaskSource m_comparisonTaskSource;
        private DataSelection m_datumDataSelection;

        private MetricViewModel m_currentMetric;
        private MetricViewModel m_datumMetric;
        private TimeRegionsMetricViewModel m_currentTimeRegionsMetric;
        private TimeRegionsMetricViewModel m_datumTimeRegionsMetric;

        /// <summary>
        /// Null means single-value mode using Value and DisplayValue. When set, it indexes the
        /// time-region Values and DisplayValues.
        /// </summary>
        private int? m_valueIndex;

        /// <summary>
        /// Constructs an instance of the <see cref="MetricComparisonViewModel"/> type.
        /// This constructor is most appropriate when the metrics have static time slots, fixed during data-logging, and
        /// the specific time slot values that are represented by this comparison view-model must change depending on 
        /// the time on track.
        /// </summary>
        /// <param name="taskSource">The task source.</param>
        /// <param name="currentMetric">The metric for the current data selection.</param>
        /// <param name="datumMetric">The metric for the datum data selection.</param>
        /// <param name="valueIndex">The index of the value represented by this comparison UI.</param>
        public MetricComparisonViewModel(ITaskSource taskSource, IComparisonModeManager comparisonModeManager, TimeRegionsMetricViewModel currentMetric, TimeRegionsMetricViewModel datumMetric, int valueIndex)
            : this(taskSource, comparisonModeManager, (MetricViewModel)currentMetric, (MetricViewModel)datumMetric)
        {
            // The chained constructor has already attached ValueChanged through the base-typed
            // references. These fields only add indexed access.
            this.m_currentTimeRegionsMetric = currentMetric;
            this.m_datumTimeRegionsMetric = datumMetric;
            this.m_valueIndex = valueIndex;
        }

        /// <summary>
        /// Constructs an instance of the <see cref="MetricComparisonViewModel"/> type.
        /// </summary>
        /// <param name="currentMetric">The metric for the current data selection.</param>
        /// <param name="datumMetric">The metric for the datum data selection.</param>
        public MetricComparisonViewModel(ITaskSource taskSource, IComparisonModeManager comparisonModeManager, MetricViewModel currentMetric, MetricViewModel datumMetric)
        {
            if (taskSource == null)
            {
                throw new ArgumentNullException("taskSource");
            }

            this.m_comparisonTaskSource = taskSource as IComparisonTaskSource;
            if (m_comparisonTaskSource != null)
            {
                m_comparisonTaskSource.DatumDataSelectionChanged += m_comparisonTaskSource_DatumDataSelectionChanged;
                HookupDatumDataSelection();
            }

            this.ComparisonModeManager = comparisonModeManager;

            m_currentMetric = currentMetric;
            // currentMetric is required and is dereferenced here. datumMetric may be null.
            m_currentMetric.ValueChanged += m_currentMetric_ValueChanged;

            m_datumMetric = datumMetric;
            if (m_datumMetric != null)
            {
                m_datumMetric.ValueChanged += m_datumMetric_ValueChanged;
            }
        }

        #region Cleanup

        /// <summary>
        /// Releases this object's resources, and instructs the GC not to call its finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (m_currentMetric != null)
                {
                    m_currentMetric.ValueChanged -= m_currentMetric_ValueChanged;
                    m_currentMetric = null;
                }

                // With these fields nulled, IsCurrentValueValid and IsDatumValueValid are false in
                // both modes after disposal.
                m_currentTimeRegionsMetric = null;

                if (m_datumMetric != null)
                {
                    m_datumMetric.ValueChanged -= m_datumMetric_ValueChanged;
                    m_datumMetric = null;
                }

                m_datumTimeRegionsMetric = null;

                UnhookDatumDataSelection();

                if (m_comparisonTaskSource != null)
                {
                    m_comparisonTaskSource.DatumDataSelectionChanged -= m_comparisonTaskSource_DatumDataSelectionChanged;
                    m_comparisonTaskSource = null;
                }
            }
        }

        #endregion // Cleanup

        #region Name

        /// <summary>
        /// Gets the name of the metric being represented by this view model.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_currentMetric.Name;
            }
        }

        #endregion // Name

        #region NameAndUnit

        /// <summary>
        /// Gets a concatenation of the name and the unit abbreviation for the metric being represented by this view-model.
        /// For example, "Average Speed (mph)".  If there's a time-slot index, it will be displayed in brackets.  E.g. "(1)".
        /// </summary>
        public string NameAndUnit
        {
            get
            {
                return this.m_currentMetric.NameAndUnit;
            }
        }

        #endregion // NameAndUnit

        #region Description

        /// <summary>
        /// Gets a describes of the metric being represented by this view model.
        /// </summary>
        public string Description
        {
            get
            {
                return this.m_currentMetric.Description;
            }
        }

        #endregion // Description

        #region ComparisonMode

        /// <summary>
        /// Gets the comparison mode manager.
        /// </summary>
        public IComparisonModeManager ComparisonModeManager { get; private set; }

        #endregion // ComparisonMode

        #region CurrentValue

        /// <summary>
        /// Gets the current value of the metric.
        /// </summary>
        public string CurrentValue
        {
            get
            {
                // CurrentValue is never null: an invalid or null value falls back to the no-value
                // string. DatumValue, in contrast, returns null.
                string currentValue = ToolboxAssets.String_NoValue;
                if (IsCurrentValueValid)
                {
                    if (!m_valueIndex.HasValue)
                    {
                        currentValue = this.m_currentMetric.Value;
                    }
                    else
                    {
                        currentValue = this.m_currentTimeRegionsMetric.Values[m_valueIndex.Value];
                    }
                }

                if (currentValue == null)
                {
                    currentValue = ToolboxAssets.String_NoValue;
                }

                return currentValue;
            }
        }

        /// <summary>
        /// Gets the current value of the metric as a <see cref="Double"/> but only if the current metric is valid, 
        /// otherwise returns an invalid value that cannot participate in arithmetic.
        /// </summary>
        private double CurrentValueAsDouble
        {
            get
            {
                // NaN stands in for an invalid value. DeltaValue only subtracts after checking
                // that both sides are valid.
                double currentValue = Double.NaN;
                if (IsCurrentValueValid)
                {
                    if (!m_valueIndex.HasValue)
                    {
                        currentValue = this.m_currentMetric.DisplayValue;
                    }
                    else
                    {
                        currentValue = this.m_currentTimeRegionsMetric.DisplayValues[m_valueIndex.Value];
                    }
                }

                return currentValue;
            }
        }

        /// <summary>
        /// Gets a <see cref="Boolean"/> value indicating whether the current value is a valid value or not.
        /// </summary>
        private bool IsCurrentValueValid
        {
            get
            {
                if (!m_valueIndex.HasValue)
                {
                    return (this.m_currentMetric != null);
                }
                else
                {
                    // The bound is checked on every read because the count is read live.
                    // DisplayValues is indexed under this same check, so it must be at least as
                    // long as Values.
                    return (this.m_currentTimeRegionsMetric != null && this.m_currentTimeRegionsMetric.Values.Count > m_valueIndex.Value);
                }
            }
        }

        #endregion // CurrentValue

        #region DatumValue

        /// <summary>
        /// Gets the metric value for the datum.
        /// </summary>
        public string DatumValue
        {
            get
            {
                string datumValue = null;
                if (IsDatumValueValid)
                {
                    if (!m_valueIndex.HasValue)
                    {
                        datumValue = this.m_datumMetric.Value;
                    }
                    else
                    {
                        datumValue = this.m_datumTimeRegionsMetric.Values[m_valueIndex.Value];
                    }
                }

                return datumValue;
            }
        }

        /// <summary>
        /// Gets the datum value as a <see cref="Double"/> but only if the datum metric is valid, 
        /// otherwise returns an invalid value that cannot participate in arithmetic.
        /// </summary>
        private double DatumValueAsDouble
        {
            get
            {
                double datumValue = Double.NaN;
                if (IsDatumValueValid)
                {
                    if (!m_valueIndex.HasValue)
                    {
                        datumValue = this.m_datumMetric.DisplayValue;
                    }
                    else
                    {
                        datumValue = this.m_datumTimeRegionsMetric.DisplayValues[m_valueIndex.Value];
                    }
                }

                return datumValue;
            }
        }

        /// <summary>
        /// Gets a <see cref="Boolean"/> value indicating whether the datum value is a valid value or not.
        /// </summary>
        private bool IsDatumValueValid
        {
            get
            {
                bool isValid = false;
                // A datum value also requires a loaded datum outing, not just a datum metric.
                if (this.IsDatumLoaded)
                {
                    if (!m_valueIndex.HasValue)
                    {
                        isValid = (this.m_datumMetric != null);
                    }
                    else
                    {
                        isValid = (this.m_datumTimeRegionsMetric != null && this.m_datumTimeRegionsMetric.Values.Count > m_valueIndex.Value);
                    }
                }

                return isValid;
            }
        }

        /// <summary>
        /// Gets a boolean value indicating whether a datum outing is currently loaded.
        /// </summary>
        public bool IsDatumLoaded
        {
            get
            {
                return (m_datumDataSelection != null && m_datumDataSelection.Outing != null);
            }
        }

        #endregion // DatumValue

        #region DeltaValue

        /// <summary>
        /// Gets the delta between the current metric and the datum metric as a display value.
        /// </summary>
        public string DeltaValue
        {
            get
            {
                string delta = null;
                if (IsCurrentValueValid && IsDatumValueValid)
                {
                    double currentValue = CurrentValueAsDouble;
                    double datumValue = DatumValueAsDouble;
                    // Positive means the current value is higher. For example, current 101.5 and
                    // datum 100.0 give FormatDelta(1.5). The current metric's formatting is used
                    // for both sides.
                    delta = this.m_currentMetric.FormatDelta(currentValue - datumValue);
                }

                return delta;
            }
        }

        #endregion // DeltaValue

        #region Event Handlers

        private void m_comparisonTaskSource_DatumDataSelectionChanged(object sender, EventArgs e)
        {
            HookupDatumDataSelection();
            this.RaisePropertyChanged(() => IsDatumLoaded);
            this.RaisePropertyChanged(() => DatumValue);
            this.RaisePropertyChanged(() => DeltaValue);
        }

        private void m_datumDataSelection_OutingChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => IsDatumLoaded);
            this.RaisePropertyChanged(() => DatumValue);
            this.RaisePropertyChanged(() => DeltaValue);
        }

        private void m_datumDataSelection_Terminating(object sender, EventArgs e)
        {
            UnhookDatumDataSelection();
        }

        #region Helpers

        private void HookupDatumDataSelection()
        {
            // Unhook first so a replaced selection no longer calls back and handlers are never
            // attached twice.
            UnhookDatumDataSelection();

            // m_comparisonTaskSource is non-null here: this is called only from the constructor
            // after the null check and from the source's own event.
            this.m_datumDataSelection = m_comparisonTaskSource.DatumDataSelection;
            if (m_datumDataSelection != null)
            {
                m_datumDataSelection.OutingChanged += m_datumDataSelection_OutingChanged;
                m_datumDataSelection.Terminating += m_datumDataSelection_Terminating;
            }
        }

        private void UnhookDatumDataSelection()
        {
            if (m_datumDataSelection != null)
            {
                m_datumDataSelection.Terminating -= m_datumDataSelection_Terminating;
                m_datumDataSelection.OutingChanged -= m_datumDataSelection_OutingChanged;
                m_datumDataSelection = null;
            }
        }

        #endregion // Helpers

        private void m_currentMetric_ValueChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => CurrentValue);
            // The delta is non-null only when both sides are valid, so it is re-raised only then.
            if (IsDatumValueValid)
            {
                this.RaisePropertyChanged(() => DeltaValue);
            }
        }

        private void m_datumMetric_ValueChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(() => DatumValue);
            if (IsCurrentValueValid)
            {
                this.RaisePropertyChanged(() => DeltaValue);
            }
        }

        #endregion // Event Handlers
    }
}
