/*
 * Presents one metric from a DataSelection for WPF binding, as a formatted read-only Value string
 * and an IsDataAvailable flag. The constructor fetches the metric by name and subscribes to its
 * events, and to the selection's time-region events when asked. It then takes the metric's Scalar
 * and computes the first value synchronously. Later scalar data, state and availability events are
 * merged into one UpdateValue call posted to the application dispatcher. A value is read in SI
 * from the scalar, converted to the display unit, then formatted as a number or, for time
 * quantities, through a time format. Terminating events from the selection, metric or scalar drop
 * the matching subscriptions, and Dispose drops all three.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Globalization;
using System.Windows.Threading;

using DordaVio;
using DordaVio.DataAnalysis;

using Qualefen.UI; // TimeSpanExtensions

namespace Qualefen.Toolbox.ViewModels
{
    public class MetricViewModel : DependencyObject, IDisposable
    {

        /// <summary>
        /// With setOutingTimeRegion false the selection is not kept, so the scalar's time region is
        /// never set or updated from it.
        /// </summary>
        public MetricViewModel(DataSelection dataSelection, MetricDisplayProperties properties, bool setOutingTimeRegion = true)
        {
            if (dataSelection == null)
            {
                throw new ArgumentNullException("dataSelection");
            }

            m_properties = properties;

            m_metric = dataSelection.GetMetric(properties.Name);
            m_metric.Terminating += new EventHandler(m_metric_Terminating);
            m_metric.AvailabilityChanged += new EventHandler(m_metric_AvailabilityChanged);

            if (setOutingTimeRegion)
            {
                // This must be set before GetScalar below, because UpdateScalarTimeRegion reads it
                // when the scalar is first taken.
                m_dataSelection = dataSelection;
                m_dataSelection.Terminating += new EventHandler(m_dataSelection_Terminating);
                m_dataSelection.TimeRegionsChanged += new EventHandler(m_dataSelection_TimeRegionsChanged);
            }

            // Numeric format string used for every plain number: DecimalPlaces 3 gives "N3", and a
            // negative count is clamped to "N0".
            m_precisionString = String.Format(CultureInfo.InvariantCulture, "N{0}", m_properties.DecimalPlaces >= 0 ? m_properties.DecimalPlaces : 0);

            // A time format is chosen only for time quantities; a custom format on the properties
            // overrides the one from dataSelection.ADM.
            if (m_properties.Name.Quantity == Quantity.Time)
            {
                if (m_properties.CustomTimeFormat != null)
                    m_timeFormat = m_properties.CustomTimeFormat.Value;
                else
                    m_timeFormat = dataSelection.ADM.TimeFormat;
            }

            // Runs after the subscriptions and fields above are set, since it may apply the time
            // region. It also formats the first Value at once rather than through the dispatcher.
            GetScalar();

            // IsDataAvailable starts as true from its metadata default, so this call is what first
            // sets the real state.
            UpdateAvailability();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the data selection first, then the scalar, then the metric; CleanupMetric
        /// repeats the scalar step, which does nothing once m_scalar is null. Nothing is released
        /// when called with false.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                CleanUpDataSelection();
                CleanupScalar();
                CleanupMetric();
            }
        }

        public String Name
        {
            get
            {
                // m_metric becomes null after the metric terminates or this object is disposed, so
                // an empty string is returned then.
                if (m_metric == null)
                {
                    return String.Empty;
                }

                return m_metric.Name.Name;
            }
        }

        public String NameAndUnit
        {
            get { return m_properties.NameAndUnit; }
        }

        public String UnitString
        {
            get { return m_properties.UnitString; }
        }

        public String Description
        {
            get
            {
                if (m_metric == null)
                {
                    return String.Empty;
                }

                return m_metric.Description;
            }
        }

        /// <summary>
        /// Null whenever no value is available, since GetFormattedValue returns null in that case.
        /// </summary>
        public String Value
        {
            get { return (String)GetValue(ValueProperty); }
        }
        /// <summary>
        /// Read-only to bindings; the protected key lets this class and subclasses set it, which
        /// UpdateValue does.
        /// </summary>
        protected static readonly DependencyPropertyKey ValuePropertyKey =
            DependencyProperty.RegisterReadOnly("Value", typeof(String), typeof(MetricViewModel), new PropertyMetadata(OnValueChanged));
        public static readonly DependencyProperty ValueProperty = ValuePropertyKey.DependencyProperty;

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so ValueChanged is not
        /// raised for a repeated identical string.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MetricViewModel vm = (MetricViewModel)d;
            vm.OnValueChanged();
        }

        private void OnValueChanged()
        {
            if (ValueChanged != null)
            {
                ValueChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;

        public Boolean IsDataAvailable
        {
            get { return (Boolean)GetValue(IsDataAvailableProperty); }
        }
        /// <summary>
        /// Defaults to true until the constructor's UpdateAvailability call sets the real state.
        /// </summary>
        protected static readonly DependencyPropertyKey IsDataAvailablePropertyKey =
            DependencyProperty.RegisterReadOnly("IsDataAvailable", typeof(Boolean), typeof(MetricViewModel), new PropertyMetadata(true, OnIsDataAvailableChanged));
        public static readonly DependencyProperty IsDataAvailableProperty = IsDataAvailablePropertyKey.DependencyProperty;

        private static void OnIsDataAvailableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MetricViewModel vm = (MetricViewModel)d;
            vm.OnIsDataAvailableChanged();
        }

        private void OnIsDataAvailableChanged()
        {
            if (IsDataAvailableChanged != null)
            {
                IsDataAvailableChanged(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsDataAvailableChanged;

        public Scalar Scalar
        {
            get { return m_scalar; }
        }

        /// <summary>
        /// NaN when no value is available; otherwise the SI value converted to the display unit.
        /// </summary>
        public Double DisplayValue
        {
            get
            {
                Double displayValue = Double.NaN;
                GetDisplayValue(ref displayValue);
                return displayValue;
            }
        }

        /// <summary>
        /// NaN when there is no scalar, when its state is not Available, or when its GetValue
        /// reports failure.
        /// </summary>
        public Double SIValue
        {
            get
            {
                Double siValue = Double.NaN;
                GetSIValue(ref siValue);
                return siValue;
            }
        }

        private void m_dataSelection_Terminating(object sender, EventArgs e)
        {
            CleanUpDataSelection();
        }

        private void m_dataSelection_TimeRegionsChanged(object sender, EventArgs e)
        {
            UpdateScalarTimeRegion();
        }

        private void m_metric_Terminating(object sender, EventArgs e)
        {
            CleanupMetric();
        }

        private void m_scalar_StateChanged(object sender, StateChangedEventArgs e)
        {
            BeginInvokeUpdateValue();
        }

        /// <summary>
        /// Availability is pushed at once, but the value refresh is queued, so IsDataAvailable can
        /// change before Value does.
        /// </summary>
        private void m_metric_AvailabilityChanged(object sender, EventArgs e)
        {
            UpdateAvailability();
            BeginInvokeUpdateValue();
        }

        /// <summary>
        /// Any availability other than NotAvailable counts as available.
        /// </summary>
        private void UpdateAvailability()
        {
            this.SetValue(IsDataAvailablePropertyKey, m_metric.Availability != DataAvailability.NotAvailable);
        }
        
        private void m_scalar_DataChanged(object sender, DataChangedEventArgs e)
        {
            BeginInvokeUpdateValue();
        }

        /// <summary>
        /// Refreshes synchronously after dropping the scalar, so Value becomes null because
        /// GetSIValue now finds no scalar. This also clears the pending-update flag.
        /// </summary>
        private void m_scalar_Terminating(object sender, EventArgs e)
        {
            CleanupScalar();
            UpdateValue();
        }

        /// <summary>
        /// Merges bursts of events: while one UpdateValue is queued on the application dispatcher,
        /// further calls post nothing, and that single run reads the latest state. The flag is
        /// cleared only when UpdateValue runs.
        /// </summary>
        private void BeginInvokeUpdateValue()
        {
            if (!m_waitingForUpdateValueInvocation)
            {
                m_waitingForUpdateValueInvocation = true;
                Application.Current.Dispatcher.InvokeAsync(UpdateValue);
            }
        }

        /// <summary>
        /// A subclass overriding this must still reset the flag, or BeginInvokeUpdateValue will
        /// never post again.
        /// </summary>
        protected virtual void UpdateValue()
        {
            SetValue(MetricViewModel.ValuePropertyKey, GetFormattedValue());

            m_waitingForUpdateValueInvocation = false;
        }

        /// <summary>
        /// siValue is left untouched unless the scalar's state is Available; the result is whatever
        /// the scalar's GetValue reports.
        /// </summary>
        protected bool GetSIValue(ref Double siValue)
        {
            bool isAvailable = false;
            
            if (m_scalar != null &&
                m_scalar.State == DataState.Available)
            {
                isAvailable = m_scalar.GetValue(ref siValue);
            }
            
            return isAvailable;
        }

        /// <summary>
        /// displayValue first receives the SI value from GetSIValue and is then converted in place.
        /// </summary>
        protected bool GetDisplayValue(ref Double displayValue)
        {
            bool isAvailable = false;

            if (GetSIValue(ref displayValue))
            {
                // Converting from Unit.SI means converting from SI. If the quantity or the
                // target unit is undefined, the SI value is shown unconverted.
                if (m_metric.Quantity != Quantity.Undefined && m_properties.Unit != Unit.SI)
                {
                    // convert from SI units to selected units
                    displayValue = UnitsDatabase.Instance.Convert(displayValue, m_metric.Quantity, Unit.SI, m_properties.Unit);
                }

                isAvailable = true;
            }

            return isAvailable;
        }

        protected String GetFormattedValue()
        {
            String formattedValue = null;

            Double displayValue = double.NaN;
            if (GetDisplayValue(ref displayValue))
            {
                formattedValue = FormatValue(displayValue);
            }
            
            return formattedValue;
        }
        
        /// <summary>
        /// Returns null for NaN. A time quantity becomes a TimeSpan read in the display unit, with
        /// Unit.SI taken as seconds. For example, 1.5 in Unit.Minute becomes 90 seconds. The
        /// TimeSpan.From* methods throw OverflowException for values beyond TimeSpan's range.
        /// </summary>
        public String FormatValue(Double displayValue)
        {
            string formattedValue = null;

            if (!Double.IsNaN(displayValue))
            {
                if (m_metric.Quantity == Quantity.Time)
                {
                    // MinValue marks a unit with no TimeSpan mapping. It stays so for any unit
                    // outside the four cases below, and the value is then shown as a plain number.
                    TimeSpan ts = TimeSpan.MinValue;
                    switch (m_properties.Unit)
                    {
                        case Unit.Millisecond:
                            ts = TimeSpan.FromMilliseconds(displayValue);
                            break;

                        case Unit.SI:
                            ts = TimeSpan.FromSeconds(displayValue);
                            break;

                        case Unit.Minute:
                            ts = TimeSpan.FromMinutes(displayValue);
                            break;

                        case Unit.Hour:
                            ts = TimeSpan.FromHours(displayValue);
                            break;

                    }

                    if (ts != TimeSpan.MinValue)
                    {
                        // The TimeSpan helpers come from Qualefen.UI's TimeSpanExtensions; a time
                        // format outside the three cases falls back to the numeric format.
                        switch (m_timeFormat)
                        {
                            case TimeFormat.HoursMinutesAndSeconds:
                                formattedValue = ts.ToHoursMinutesAndSecondsString(m_properties.DecimalPlaces);
                                break;

                            case TimeFormat.MinutesAndSeconds:
                                formattedValue = ts.ToMinutesAndSecondsString(m_properties.DecimalPlaces);
                                break;

                            case TimeFormat.Seconds:
                                formattedValue = ts.ToSecondsString(m_properties.DecimalPlaces);
                                break;

                            default:
                                formattedValue = displayValue.ToString(m_precisionString, CultureInfo.CurrentCulture);
                                break;
                        }
                    }
                    else
                    {
                        formattedValue = displayValue.ToString(m_precisionString, CultureInfo.CurrentCulture);
                    }
                }
                else
                {
                    formattedValue = displayValue.ToString(m_precisionString, CultureInfo.CurrentCulture);
                }
            }

            return formattedValue;
        }

        /// <summary>
        /// Formats a difference with an explicit sign inside parentheses, at the same precision as
        /// values; NaN gives null. With "N2" in a culture that uses a period as decimal separator,
        /// 1.5 becomes "(+1.50)" and 0 becomes "(+0.00)".
        /// </summary>
        public String FormatDelta(Double deltaDisplayValue)
        {
            string formattedValue = null;

            if (!Double.IsNaN(deltaDisplayValue))
            {
                formattedValue = deltaDisplayValue.ToString(m_precisionString, CultureInfo.CurrentCulture);

                if (deltaDisplayValue >= 0.0)
                {
                    // no minus sign, so add a plus sign
                    formattedValue = "+" + formattedValue;
                }
                else
                {
                    // A negative delta that rounds to zero at the metric's DecimalPlaces, clamped
                    // to at least 0, gets a '-' prefixed. With DecimalPlaces 2, -0.001 rounds to 0
                    // and gets the prefix, while -0.5 keeps only the sign from formatting.
                    double roundDisplayValue = Math.Round(deltaDisplayValue, Math.Max(0, this.m_metric.DecimalPlaces));
                    if (roundDisplayValue == 0)
                        formattedValue = "-" + formattedValue;
                }

                formattedValue = "(" + formattedValue + ")";
            }

            return formattedValue;
        }

        /// <summary>
        /// Takes the metric's Scalar only once, subscribes to it and applies the time region.
        /// Whether or not a scalar is found, Value is then refreshed synchronously.
        /// </summary>
        private void GetScalar()
        {
            if ((m_scalar == null) &&
                (m_metric != null))
            {
                m_scalar = m_metric.Data;

                if (m_scalar != null)
                {
                    m_scalar.DataChanged += new EventHandler<DataChangedEventArgs>(m_scalar_DataChanged);
                    m_scalar.StateChanged += new EventHandler<StateChangedEventArgs>(m_scalar_StateChanged);
                    m_scalar.Terminating += new EventHandler(m_scalar_Terminating);

                    UpdateScalarTimeRegion();
                }
            }

            UpdateValue();
        }

        /// <summary>
        /// Removing handlers through new delegate instances works because delegates compare equal
        /// by target and method.
        /// </summary>
        private void CleanupScalar()
        {
            if (m_scalar != null)
            {
                m_scalar.StateChanged -= new EventHandler<StateChangedEventArgs>(m_scalar_StateChanged);
                m_scalar.Terminating -= new EventHandler(m_scalar_Terminating);
                m_scalar.DataChanged -= new EventHandler<DataChangedEventArgs>(m_scalar_DataChanged);
                m_scalar = null;
            }
        }
        
        /// <summary>
        /// Spans from the first region's Start to the last region's End in enumeration order, so
        /// any gaps are covered: regions 10–20 and 30–40 give 10–40. With no regions, the scalar's
        /// region is left as it was.
        /// </summary>
        private void UpdateScalarTimeRegion()
        {
            if ((m_scalar != null) &&
                (m_dataSelection != null) &&
                m_dataSelection.TimeRegions.Any())
            {
                m_scalar.TimeRegion = new TimeRegion(m_dataSelection.TimeRegions.First().Start, m_dataSelection.TimeRegions.Last().End);
            }
        }

        private void CleanupMetric()
        {
            // Releases the scalar before the metric, so a terminating metric also stops scalar
            // updates to this view model.
            CleanupScalar();
            
            if (m_metric != null)
            {
                m_metric.AvailabilityChanged -= new EventHandler(m_metric_AvailabilityChanged);
                m_metric.Terminating -= new EventHandler(m_metric_Terminating);
                m_metric = null;
            }
        }

        private void CleanUpDataSelection()
        {
            if (m_dataSelection != null)
            {
                m_dataSelection.Terminating -= new EventHandler(m_dataSelection_Terminating);
                m_dataSelection.TimeRegionsChanged -= new EventHandler(m_dataSelection_TimeRegionsChanged);
                m_dataSelection = null;
            }
        }

        private MetricDisplayProperties m_properties;
        private DataSelection m_dataSelection;
        private Metric m_metric;
        /// <summary>
        /// Taken from m_metric.Data; null before GetScalar finds one and after the scalar
        /// terminates.
        /// </summary>
        private Scalar m_scalar;
        private String m_precisionString;
        /// <summary>
        /// Read only when the metric's quantity is Time.
        /// </summary>
        private TimeFormat m_timeFormat;
        /// <summary>
        /// Set while an UpdateValue call is queued on the dispatcher; see BeginInvokeUpdateValue.
        /// </summary>
        private bool m_waitingForUpdateValueInvocation;
    }
}
