/*
 * Presents a MetricProperties object's display, data-range and color settings in the property
 * grid. Each changed value is written back, with WPF colors converted to System.Drawing colors
 * through ColorExtensions. PopulateProperties stores the wrapper and loads its values in a fixed
 * order that interacts with the Autoscale and UseValidRanges setters. Those two setters send
 * AttributeChanged notices flagging the related minimum and maximum properties, ask for a grid
 * refresh and, in some cases, reset ranges to 0 and 1000. Every real change raises IsDirtyChanged,
 * then PropertyChanged.
 */
using DordaVio.Toolbox.AdvancedMath.Interfaces;
using DordaVio.Toolbox.AdvancedMath.SyncfusionCustomEditors;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using Syncfusion.Windows.PropertyGrid;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathPropertiesViewModels
{
	/// <summary>
	/// View model for manipulating the properties of a specific metric
	/// </summary>
	[Editor(typeof(bool), typeof(ComboBoxEditor))]
	[Editor(typeof(System.Windows.Media.Color), typeof(ColorPickerPaletteEditor))]
	public class MetricPropertiesViewModel : ICloneable, INotifyAttributeChanged
	{
		#region Fields
		private bool m_useDefaultColor;
		private bool m_useValidRanges;
		private bool m_autoscale;
		private int m_decimalPlaces;
		private double m_displayMinimum;
		private double m_displayMaximum;
		private double m_validValueMinimum;
		private double m_validValueMaximum;
		private System.Windows.Media.Color m_color;
		private System.Windows.Media.Color m_minimumValueColor;
		private System.Windows.Media.Color m_maximumValueColor;
		/// <summary>
		/// Holds the last attribute notice sent; it is replaced on every OnAttributeChanged call.
		/// </summary>
		private UpdatedAttributeInfo m_updatedAttributeInfo;
		#endregion

		#region Properties
		/// <summary>
		/// The wrapper for this viewmodel
		/// </summary>
		[Browsable(false)]
		public MetricProperties MetricProperties { get; private set; }

		/// <summary>
		/// Gets or sets if the default color should be used
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Use default color")]
		[Description(@"Should the default color be used")]
		public bool UseDefaultColor
		{
			get => m_useDefaultColor;
			set
			{
				if (m_useDefaultColor != value)
				{
					m_useDefaultColor = value;
					MetricProperties.UseDefaultColor = value;
					OnPropertyChanged(nameof(UseDefaultColor));
				}
			}
		}

		/// <summary>
		/// Gets or sets the autoscale setting
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Autoscale")]
		[Description(@"If the metric is autoscaled")]
		public bool Autoscale
		{
			get => m_autoscale;
			set
			{
				// Both attribute notices go out on every assignment, even when Autoscale does not
				// change, and they flag DisplayMinimum and DisplayMaximum with the new value.
				OnAttributeChanged(nameof(DisplayMinimum), value);
				OnAttributeChanged(nameof(DisplayMaximum), value);
				if (m_autoscale != value)
				{
					m_autoscale = value;
					// Turning autoscale on resets only the backing fields to 0 and 1000.
					// MetricProperties keeps its own display range, and no change notice is raised
					// for those two properties.
					if (m_autoscale)
					{
						m_displayMaximum = 1000.0;
						m_displayMinimum = 0.0;
					}
					MetricProperties.Autoscale = value;
					OnPropertyChanged(nameof(Autoscale));
					// The refresh request comes last, after both attribute notices and the
					// Autoscale change.
					OnPropertyGridRefreshRequested();
				}
			}
		}

		/// <summary>
		/// Should valid data ranges be used
		/// </summary>
		[Browsable(true)]
		[Category("Data")]
		[DisplayName(@"Use valid ranges")]
		[Description(@"Whether to use valid ranges")]
		public bool UseValidRanges
		{
			get => m_useValidRanges;
			set
			{
				if (m_useValidRanges != value)
				{
					m_useValidRanges = value;
					// Turning ranges off goes through the ValidValue setters, so the wrapper also
					// receives 0 and 1000.
					if (!m_useValidRanges)
					{
						ValidValueMaximum = 1000.0;
						ValidValueMinimum = 0.0;
					}
					// The flag is the inverse of the setting: UseValidRanges false sends true for
					// both valid-value properties, and true sends false.
					OnAttributeChanged(nameof(ValidValueMinimum), !m_useValidRanges);
					OnAttributeChanged(nameof(ValidValueMaximum), !m_useValidRanges);

					MetricProperties.UseValidRanges = value;
					OnPropertyGridRefreshRequested();
					OnPropertyChanged(nameof(UseValidRanges));
				}
			}
		}

		/// <summary>
		/// Gets or sets the display minimum
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Display minimum")]
		[Description(@"The minimum value that will be displayed for this metric")]
		public double DisplayMinimum
		{
			get => m_displayMinimum;
			set
			{
				// Uses exact double comparison, so any different value is written through and
				// announced.
				if (m_displayMinimum != value)
				{
					m_displayMinimum = value;
					MetricProperties.DisplayMinimum = value;
					OnPropertyChanged(nameof(DisplayMinimum));
				}
			}
		}

		/// <summary>
		/// Gets or sets the display maximum
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Display maximum")]
		[Description(@"The maximum value that will be displayed for this metric")]
		public double DisplayMaximum
		{
			get => m_displayMaximum;
			set
			{
				if (m_displayMaximum != value)
				{
					m_displayMaximum = value;
					MetricProperties.DisplayMaximum = value;
					OnPropertyChanged(nameof(DisplayMaximum));
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum value that could be overflowed
		/// </summary>
		[Browsable(true)]
		[Category("Data")]
		[DisplayName(@"Valid value minimum")]
		[Description(@"The minimum valid value")]
		public double ValidValueMinimum
		{
			get => m_validValueMinimum;
			set
			{
				if (m_validValueMinimum != value)
				{
					m_validValueMinimum = value;
					MetricProperties.ValidValueMinimum = value;
					OnPropertyChanged(nameof(ValidValueMinimum));
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum value that could be overflowed
		/// </summary>
		[Browsable(true)]
		[Category("Data")]
		[DisplayName(@"Valid value maximum")]
		[Description(@"The maximum valid value")]
		public double ValidValueMaximum
		{
			get => m_validValueMaximum;
			set
			{
				if (m_validValueMaximum != value)
				{
					m_validValueMaximum = value;
					MetricProperties.ValidValueMaximum = value;
					OnPropertyChanged(nameof(ValidValueMaximum));
				}
			}
		}

		/// <summary>
		/// Gets or sets the decimal places
		/// </summary>
		[Browsable(true)]
		[Category("Data")]
		[DisplayName(@"Decimal places")]
		[Description(@"The number of decimal places that will be displayed for this metric")]
		public int DecimalPlaces
		{
			get => m_decimalPlaces;
			set
			{
				if (m_decimalPlaces != value)
				{
					m_decimalPlaces = value;
					MetricProperties.DecimalPlaces = value;
					OnPropertyChanged(nameof(DecimalPlaces));
				}
			}
		}

		/// <summary>
		/// Gets or sets the color
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Color")]
		[Description(@"Metric color")]
		[Syncfusion.Windows.PropertyGrid.PropertyGrid(NestedPropertyDisplayMode = NestedPropertyDisplayMode.Default)]
		public System.Windows.Media.Color Color
		{
			get => m_color;
			set
			{
				if (m_color != value)
				{
					m_color = value;
					// Stored in the wrapper as a System.Drawing color with the same A, R, G and B
					// bytes.
					MetricProperties.Color = ColorExtensions.ToDrawingColor(value);
					OnPropertyChanged(nameof(Color));
				}
			}
		}

		/// <summary>
		/// Gets or sets the minimum value color
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Minimum value color")]
		[Description(@"The color used for the minimum value")]
		[Syncfusion.Windows.PropertyGrid.PropertyGrid(NestedPropertyDisplayMode = NestedPropertyDisplayMode.Default)]
		public System.Windows.Media.Color MinimumValueColor
		{
			get => m_minimumValueColor;
			set
			{
				if (m_minimumValueColor != value)
				{
					m_minimumValueColor = value;
					MetricProperties.MinimumValueColor = ColorExtensions.ToDrawingColor(value);
					OnPropertyChanged(nameof(MinimumValueColor));
				}
			}
		}

		/// <summary>
		/// Gets or sets the maximum value color
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Maximum value color")]
		[Description(@"The color used for the maximum value")]
		[Syncfusion.Windows.PropertyGrid.PropertyGrid(NestedPropertyDisplayMode = NestedPropertyDisplayMode.Default)]
		public System.Windows.Media.Color MaximumValueColor
		{
			get => m_maximumValueColor;
			set
			{
				if (m_maximumValueColor != value)
				{
					m_maximumValueColor = value;
					MetricProperties.MaximumValueColor = ColorExtensions.ToDrawingColor(value);
					OnPropertyChanged(nameof(MaximumValueColor));
				}
			}
		}
		#endregion

		#region Events
		public event EventHandler PropertyGridRefreshRequested;
		public event EventHandler<UpdatedAttributeInfo> AttributeChanged;
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler IsDirtyChanged;
		#endregion

		/// <summary>
		/// Overrides the default ToString
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Empty;
		}

		/// <summary>
		/// Invokes the PropertyChanged and IsDirtyChanged events
		/// </summary>
		/// <param name="propertyName"></param>
		private void OnPropertyChanged(string propertyName)
		{
			// IsDirtyChanged goes out before PropertyChanged.
			IsDirtyChanged?.Invoke(this, EventArgs.Empty);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region ICloneable Members
		public object Clone()
		{
			// Fills a fresh view model from this one's MetricProperties through
			// PopulateProperties, so it repeats the loading order and its autoscale handling.
			var clone = new MetricPropertiesViewModel();
			clone.PopulateProperties(MetricProperties);
			return clone;
		}
		#endregion

		/// <summary>
		/// Populates the viewmodel properties
		/// </summary>
		/// <param name="metricProperties"></param> 
		internal void PopulateProperties(MetricProperties metricProperties)
		{
			// Must be set first, since each setter writes through to MetricProperties.
			MetricProperties = metricProperties;
			Color = MetricProperties.Color.ToColor();
			UseDefaultColor = MetricProperties.UseDefaultColor;
			// The display range loads before Autoscale. If the stored Autoscale is true, with a
			// stored range of 5 to 50 for example, the Autoscale setter then resets the fields to
			// 0 and 1000 while MetricProperties still holds 5 and 50.
			DisplayMinimum = MetricProperties.DisplayMinimum;
			DisplayMaximum = MetricProperties.DisplayMaximum;
			// Because the Autoscale setter always raises its attribute notices, loading sends
			// DisplayMinimum and DisplayMaximum flags even when Autoscale stays false.
			Autoscale = MetricProperties.Autoscale;
			MinimumValueColor = MetricProperties.MinimumValueColor.ToColor();
			MaximumValueColor = MetricProperties.MaximumValueColor.ToColor();
			DecimalPlaces = MetricProperties.DecimalPlaces;
			// UseValidRanges loads before the valid values. The field starts false, so a stored
			// false skips the setter body, and a stored true flags the valid-value properties with
			// false.
			UseValidRanges = MetricProperties.UseValidRanges;
			// Loaded last, so the stored valid range replaces anything the UseValidRanges setter
			// set.
			ValidValueMinimum = MetricProperties.ValidValueMinimum;
			ValidValueMaximum = MetricProperties.ValidValueMaximum;
		}

		private void OnPropertyGridRefreshRequested()
		{
			PropertyGridRefreshRequested?.Invoke(this, EventArgs.Empty);
		}

		private void OnAttributeChanged(string property, bool value)
		{
			m_updatedAttributeInfo = new UpdatedAttributeInfo { PropertyName = property, Value = value };
			AttributeChanged?.Invoke(this, m_updatedAttributeInfo);
		}
	}

	/// <summary>
	/// Converts between the WPF and System.Drawing color types by copying the four channel bytes.
	/// </summary>
	public static class ColorExtensions
	{
		/// <summary>
		/// Extension method on System.Drawing.Color. The ARGB bytes pass through a SolidColorBrush,
		/// whose Color is returned, so A=255, R=10, G=20, B=30 comes back as the same four values.
		/// </summary>
		public static System.Windows.Media.Color ToColor(this System.Drawing.Color color)
		{
			var a = color.A;
			var r = color.R;
			var g = color.G;
			var b = color.B;
			return new SolidColorBrush(System.Windows.Media.Color.FromArgb(a, r, g, b)).Color;
		}

		/// <summary>
		/// Not an extension method, so callers write ColorExtensions.ToDrawingColor(value);
		/// FromArgb takes the same four bytes in A, R, G, B order.
		/// </summary>
		public static System.Drawing.Color ToDrawingColor(System.Windows.Media.Color color)
		{
			return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
		}
	}
}
