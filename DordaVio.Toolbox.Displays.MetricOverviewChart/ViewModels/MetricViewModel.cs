/*
 * Holds one metric's chart state: its per-region values, its Y axis and the display settings read
 * from the chart control's metric property set. UpdateProperties copies quantity, unit, decimal
 * places, color, axis limits and valid range from that set. Each setter that affects display
 * reformats the selected value and asks every entry in Values to refresh. CreateValueViewModels
 * rebuilds Values with one entry per time region, and UpdateRegions refreshes chosen regions in
 * place. The constructor subscribes to the control's ShowOutOfRangeDataChanged event, and
 * Dispose(true) unsubscribes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using Qualefen.UI;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.Displays.MetricOverviewChart.Properties;
using DordaVio.Toolbox.Metrics;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.ViewModels
{
	[DebuggerDisplay("{QuantifiedName}")]
	public class MetricViewModel : DisposableNotifyPropertyChangedBase
	{
		#region Public Properties

		/// <summary>
		/// After CreateValueViewModels runs, this holds one entry per time region in the order of
		/// TimeRegions, and UpdateRegions indexes into it by region index.
		/// </summary>
		public ObservableCollection<MetricValueViewModel> Values { get; } = new ObservableCollection<MetricValueViewModel>();

		public AxisViewModel YAxis { get; } = new AxisViewModel();

		#endregion Public Properties

		#region Public Constructors

		/// <summary>
		/// Both arguments are required. The event handler registered here stays attached until
		/// Dispose(true), and the closing UpdateProperties call expects MetricProperties to hold an
		/// entry for quantifiedName.
		/// </summary>
		public MetricViewModel(QuantifiedName quantifiedName, DataSelectionViewModel dataSelectionViewModel)
		{
			if (quantifiedName == null)
			{
				throw new ArgumentNullException(nameof(quantifiedName));
			}

			if(dataSelectionViewModel==null)
			{
				throw new ArgumentNullException(nameof(dataSelectionViewModel));
			}

			this.QuantifiedName = quantifiedName;
			this.DataSelectionViewModel = dataSelectionViewModel;
			this.DataSelectionViewModel.ChartViewModel.Control.ShowOutOfRangeDataChanged += this.DataSelectionViewModel_ChartViewModel_Control_ShowOutOfRangeDataChanged;

			this.UpdateProperties();
		}
		
		/// <summary>
		/// Only the event subscription is released; Values and YAxis are left as they are.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing==true)
			{
				this.DataSelectionViewModel.ChartViewModel.Control.ShowOutOfRangeDataChanged -= this.DataSelectionViewModel_ChartViewModel_Control_ShowOutOfRangeDataChanged;
			}
		}

		#endregion Public Constructors

		#region Public Properties

		public QuantifiedName QuantifiedName { get; }

		public DataSelectionViewModel DataSelectionViewModel { get; }

		/// <summary>
		/// A unit change reformats SelectedValue and refreshes all Values, because both depend on
		/// the unit conversion.
		/// </summary>
		public Unit Unit
		{
			get
			{
					return this.m_unit;
			}

			private set
			{
				if (value != this.m_unit)
				{
					this.m_unit = value;
					this.OnPropertyChanged(MetricViewModel.s_unitPropertyChangedEventArgs);
					this.UpdateFormattedSelectedValue();
					this.UpdateDisplayValues();
				}
			}
		}

		public Quantity Quantity
		{
			get
			{
					return this.m_quantity;
			}

			private set
			{
				if (value != this.m_quantity)
				{
					this.m_quantity = value;
					this.OnPropertyChanged(MetricViewModel.s_quantityPropertyChangedEventArgs);
					this.UpdateFormattedSelectedValue();
					this.UpdateDisplayValues();
				}
			}
		}

		public int DecimalPlaces
		{
			get
			{
					return this.m_decimalPlaces;
			}

			private set
			{
				if (value != this.m_decimalPlaces)
				{
					this.m_decimalPlaces = value;
					this.OnPropertyChanged(MetricViewModel.s_decimalPlacesPropertyChangedEventArgs);
					// For 2 decimal places this gives the tick format "0.00", a smallest precision
					// of 0.01 and the format string "{0:0.00}".
					this.YAxis.TickLabelFormat = "0."+new string('0', this.DecimalPlaces);
					// This is 10^-DecimalPlaces, so 0 places gives 1 and 3 places gives 0.001.
					// UpdateFormattedSelectedValue rounds to multiples of it.
					this.m_smallestPrecision = Math.Pow(10, this.DecimalPlaces*-1);
					this.m_formatString = this.DecimalPlaces<0?"{0}":"{0:0."+new string('0', this.DecimalPlaces)+"}";
					this.UpdateFormattedSelectedValue();
					this.UpdateDisplayValues();
				}
			}
		}

		public SolidColorBrush Brush
		{
			get
			{
				return this.m_brush;
			}

			private set
			{
				if (value!=this.m_brush)
				{
					this.m_brush=value;
					this.OnPropertyChanged(MetricViewModel.s_brushPropertyChangedEventArgs);

					// The axis takes the metric color only when the data selection does not impose
					// its own color.
					if (this.DataSelectionViewModel.UseDataSelectionColor == false)
					{
						this.YAxis.Color = m_brush;
					}
				}
			}
		}

		/// <summary>
		/// Setting this reformats FormattedSelectedValue only; entries in Values are not touched.
		/// NaN shows as Resources.NoValue.
		/// </summary>
		public double SelectedValue
		{
			get
			{
					return this.m_selectedValue;
			}

			set
			{
				if (value != this.m_selectedValue)
				{
					this.m_selectedValue = value;
					this.OnPropertyChanged(MetricViewModel.s_selectedValuePropertyChangedEventArgs);
					this.UpdateFormattedSelectedValue();
				}
			}
		}

   		/// <summary>
   		/// The field holds Resources.NoValue until the first successful formatting.
   		/// </summary>
   		private string m_formattedSelectedValue = Resources.NoValue;
		public string FormattedSelectedValue
		{
			get
			{
					return this.m_formattedSelectedValue;
			}

			private set
			{
				if (value != this.m_formattedSelectedValue)
				{
					this.m_formattedSelectedValue = value;
					this.OnPropertyChanged(MetricViewModel.s_formattedSelectedValuePropertyChangedEventArgs);
				}
			}
		}

		public bool IsSelected
		{
			get
			{
					return this.m_isSelected;
			}

			set
			{
                if (value != m_isSelected)
                {
                    this.m_isSelected = value;
                    this.OnPropertyChanged(MetricViewModel.s_isSelectedPropertyChangedEventArgs);
                    // A selected metric is drawn on top with ZOrder Metrics.Count - 1, so with
                    // four metrics it gets 3. A deselected one drops to 0. The count is read when
                    // the flag changes.
                    this.ZOrder = this.m_isSelected==true?this.DataSelectionViewModel.Metrics.Count-1:0;
                }
			}
		}

		public int ZOrder
		{
			get
			{
					return this.m_zOrder;
			}

			private set
			{
				if (value != this.m_zOrder)
				{
					this.m_zOrder = value;
					this.OnPropertyChanged(MetricViewModel.s_zOrderPropertyChangedEventArgs);
				}
			}
		}

		#endregion Public Properties

		#region Internal Methods

		/// <summary>
		/// Converts an SI value to the configured unit and rounds it to DecimalPlaces. It returns
		/// NaN for NaN input, and also when range filtering applies and the result falls outside
		/// the valid range.
		/// </summary>
		internal double GetDisplayValue(double siValue)
		{
			double result = Double.NaN;

			if (Double.IsNaN(siValue) == false)
			{
				if (this.Quantity != Quantity.Unknown && this.Unit != Unit.SI)
				{
					// The value is treated as SI (Unit.SI as source) and converted to the
					// configured unit; with an unknown quantity or unit it is shown unconverted.
					result = s_unitsDatabase.Convert(siValue, this.Quantity, Unit.SI, this.Unit);
				}
				else
				{
					result = siValue;
				}

				// Math.Round without a MidpointRounding argument rounds midpoints to even, so at 0
				// places 2.5 becomes 2 here, while FormattedSelectedValue would show 3.
				result = Math.Round(result, this.DecimalPlaces);

				// Filtering applies only when the control hides out-of-range data and this metric
				// uses valid ranges. The bounds are compared with the converted, rounded value,
				// not the SI input.
				if (this.DataSelectionViewModel.ChartViewModel.Control.ShowOutOfRangeData == false && this.m_useValidRanges == true)
				{
					if (result < this.m_validMinimum || result > this.m_validMaximum)
					{
						result = Double.NaN;
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Refreshes every entry's shown value. It runs after changes to unit, quantity, decimal
		/// places, the property set or the control's out-of-range option.
		/// </summary>
		private void UpdateDisplayValues()
		{
			foreach (MetricValueViewModel value in this.Values)
			{
				value.UpdateDisplayValue();
			}
		}

		/// <summary>
		/// m_formatString stays null until DecimalPlaces is first assigned. Because
		/// UpdateProperties sets Quantity and Unit before DecimalPlaces, the formatting triggered
		/// by those two setters yields Resources.NoValue.
		/// </summary>
		private void UpdateFormattedSelectedValue()
		{
			string result = null;
			if(Double.IsNaN(SelectedValue)==false && this.m_formatString!=null)
			{
				// For time quantities SelectedValue is read as seconds and formatted as a time
				// span. Any unit other than second, minute or hour leaves result null, so numeric
				// formatting takes over.
				if(this.Quantity==Quantity.Time)
				{
					switch(this.Unit)
					{
						case Unit.Second:result=TimeSpan.FromSeconds(SelectedValue).ToSecondsString(this.DecimalPlaces);break;
						case Unit.Minute:result=TimeSpan.FromSeconds(SelectedValue).ToMinutesAndSecondsString(this.DecimalPlaces);break;
						case Unit.Hour:result=TimeSpan.FromSeconds(SelectedValue).ToHoursMinutesAndSecondsString(this.DecimalPlaces);break;
					}
				}

				if(result==null)
				{
					// SelectedValue is rounded to a multiple of m_smallestPrecision with midpoints
					// away from zero. For example, 3.14159 at 2 places becomes 314.159, then 314,
					// then 3.14, and at 0 places 2.5 becomes 3.
					double roundedValue=SelectedValue;
					roundedValue/=this.m_smallestPrecision;
					roundedValue=Math.Round(roundedValue, MidpointRounding.AwayFromZero);
					roundedValue*=this.m_smallestPrecision;
					result=String.Format(this.m_formatString, roundedValue);
				}

				// The unit abbreviation is appended after a space, also to the time-span strings.
				result+=" "+s_unitsDatabase.UnitAbbr(this.Quantity, this.Unit);
			}
			else
			{
				result=Resources.NoValue;  
			}

			this.FormattedSelectedValue=result;
		}

		#endregion Internal Methods
	
		#region Private Methods

		private void DataSelectionViewModel_ChartViewModel_Control_ShowOutOfRangeDataChanged(object sender, EventArgs e)
		{
			this.UpdateDisplayValues();
		}

		/// <summary>
		/// Does nothing unless the chart allows data refreshing. Otherwise it rebuilds Values from
		/// scratch, reading each value by metric index and the running region index. Each new entry
		/// takes the Index of the first chart series entry whose AxisValue equals the region
		/// identifier, or -1 when none matches.
		/// </summary>
		internal void CreateValueViewModels()
		{
			DataSelectionViewModel dataSelectionViewModel = this.DataSelectionViewModel;

			if (dataSelectionViewModel.ChartViewModel.AllowDataRefreshing == true)
			{
				this.Values.Clear();

				ChartViewModel chartViewModel = dataSelectionViewModel.ChartViewModel;

				Metric metric = dataSelectionViewModel.GetMetric(this.QuantifiedName);
				int metricIndex = dataSelectionViewModel.GetIndexOfMetric(metric);
				int regionIndex = 0;

				foreach (TimeRegion region in dataSelectionViewModel.TimeRegions)
				{
					Double value = dataSelectionViewModel.GetMetricValue(metricIndex, regionIndex);
					
					MetricValueViewModel existingChartSeriesValue = chartViewModel.OrderedChartSeries.Where(v => v.AxisValue == region.Identifier).FirstOrDefault();
					this.Values.Add(new MetricValueViewModel(this, region.Identifier, existingChartSeriesValue?.Index ?? -1) { Value = value });

					regionIndex++;
				}
			}
		}

		/// <summary>
		/// Refreshes the values at the given region indices in place. It returns false and stops at
		/// the first index that is past the end of Values or holds a null entry; indices handled
		/// before that point stay updated. An empty sequence returns true.
		/// </summary>
		internal Boolean UpdateRegions(IEnumerable<int> regionIndices)
		{
			Boolean result = true;

			DataSelectionViewModel dataSelectionViewModel = this.DataSelectionViewModel;

			Metric metric = dataSelectionViewModel.GetMetric(this.QuantifiedName);
			Int32 metricIndex = dataSelectionViewModel.GetIndexOfMetric(metric);

			foreach (Int32 regionIndex in regionIndices)
			{
				if (this.Values.Count > regionIndex)
				{
					MetricValueViewModel metricValue = this.Values[regionIndex];

					if (metricValue != null)
					{
						metricValue.Value = dataSelectionViewModel.GetMetricValue(metricIndex, regionIndex);
					}
					else
					{
						result = false;
						break;
					}
				}
				else
				{
					result = false;
					break;
				}
			}

			return result;
		}

		/// <summary>
		/// The unboxing casts require the property set to hold values of exactly these types;
		/// otherwise an InvalidCastException is thrown.
		/// </summary>
		internal void UpdateProperties()
		{
			PropertySet propertySet = this.DataSelectionViewModel.ChartViewModel.Control.MetricProperties[this.QuantifiedName];

			this.Quantity = (Quantity)propertySet.GetPropertyValue(s_quantityPropertyName);
			this.Unit = (Unit)propertySet.GetPropertyValue(s_unitPropertyName);
			// This line must follow the Quantity and Unit assignments, because the title's unit
			// abbreviation is built from them.
			this.YAxis.Title = String.Format(CultureInfo.CurrentCulture, Resources.MetricTitle, this.QuantifiedName.Name, s_unitsDatabase.UnitAbbr(this.Quantity, this.Unit));
			this.DecimalPlaces = (Int32)propertySet.GetPropertyValue(s_decimalPlacesPropertyName);
			this.Brush = ((System.Drawing.Color)propertySet.GetPropertyValue(s_colorPropertyName)).ToBrush();

            // Autoscale clears both axis limits; otherwise the fixed display range is applied.
            if ((Boolean)propertySet.GetPropertyValue(s_autoscalePropertyName) == true)
            {
                this.YAxis.Maximum = null;
                this.YAxis.Minimum = null;
            }
            else
            {
                this.YAxis.Maximum = (Double)propertySet.GetPropertyValue(s_displayMaximumPropertyName);
                this.YAxis.Minimum = (Double)propertySet.GetPropertyValue(s_displayMinimumPropertyName);
            }

			// These fields bypass any setter, so the UpdateDisplayValues call at the end is what
			// applies the new valid range to the shown values.
			this.m_useValidRanges = (Boolean)propertySet.GetPropertyValue(s_useValidRangesPropertyName);
			this.m_validMaximum = (Double)propertySet.GetPropertyValue(s_validValueMaximumPropertyName);
			this.m_validMinimum = (Double)propertySet.GetPropertyValue(s_validValueMinimumPropertyName);

			this.UpdateDisplayValues();
		}

		#endregion Private Methods
	
		#region Private Fields

		/// <summary>
		/// Cached arguments let every change notification reuse one instance per property.
		/// </summary>
		private static readonly PropertyChangedEventArgs s_unitPropertyChangedEventArgs = new PropertyChangedEventArgs("Unit");

		private static readonly PropertyChangedEventArgs s_quantityPropertyChangedEventArgs = new PropertyChangedEventArgs("Quantity");

		private static readonly PropertyChangedEventArgs s_decimalPlacesPropertyChangedEventArgs = new PropertyChangedEventArgs("DecimalPlaces");

		private static readonly PropertyChangedEventArgs s_selectedValuePropertyChangedEventArgs = new PropertyChangedEventArgs("SelectedValue");

		private static readonly PropertyChangedEventArgs s_formattedSelectedValuePropertyChangedEventArgs = new PropertyChangedEventArgs("FormattedSelectedValue");

		private static readonly PropertyChangedEventArgs s_brushPropertyChangedEventArgs = new PropertyChangedEventArgs("Brush");

		private static readonly PropertyChangedEventArgs s_isSelectedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsSelected");

		private static readonly PropertyChangedEventArgs s_zOrderPropertyChangedEventArgs = new PropertyChangedEventArgs("ZOrder");

		/// <summary>
		/// These display names are the keys for reading values from the metric's PropertySet in
		/// UpdateProperties.
		/// </summary>
		private static readonly String s_unitPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.MeasurementUnit);

		private static readonly String s_quantityPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.MeasurementQuantity);

		private static readonly String s_decimalPlacesPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DecimalPlaces);

		private static readonly String s_colorPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.Color);

		private static readonly String s_displayMaximumPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMaximum);

		private static readonly String s_displayMinimumPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.DisplayMinimum);

		private static readonly String s_autoscalePropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.AutoScale);

		private static readonly String s_useValidRangesPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.UseValidRanges);

		private static readonly String s_validValueMaximumPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValidValueMaximum);

		private static readonly String s_validValueMinimumPropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(StandardMetricProperty.ValidValueMinimum);

		/// <summary>
		/// One units database is shared by all instances for conversions and unit abbreviations.
		/// </summary>
		private static readonly UnitsDatabase s_unitsDatabase = new UnitsDatabase();
		#endregion Private Fields

		#region Private Fields

		private Unit m_unit;

		private Quantity m_quantity;

		/// <summary>
		/// Because the field starts at -1, the first assignment of any count of 0 or more counts as
		/// a change, which initializes the tick format, m_smallestPrecision and m_formatString.
		/// </summary>
		private int m_decimalPlaces = -1;

		private Double m_smallestPrecision;

		private String m_formatString;

		/// <summary>
		/// The valid-range fields are written only by UpdateProperties and read by GetDisplayValue.
		/// </summary>
		private Boolean m_useValidRanges;
		private Double m_validMinimum;
		private Double m_validMaximum;
		private Double m_selectedValue;
		private SolidColorBrush m_brush;
		private bool m_isSelected;

		#endregion Private Fields

	    private int m_zOrder;
	}
}
