using DordaVio.DataAnalysis;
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
	/// View model for manipulating the properties of a specific channel
	/// </summary>
	[Category("Properties")]
	[Editor(typeof(bool), typeof(ComboBoxEditor))]
	[Editor(typeof(System.Windows.Media.Color), typeof(ColorPickerPaletteEditor))]
	public class ChannelPropertiesViewModel : ICloneable, INotifyAttributeChanged
	{
		#region Fields
		/// <summary>
		/// Backing fields mirror the wrapped ChannelProperties. Setters compare against them so
		/// events only fire on a real change.
		/// </summary>
		private double m_max;
		private double m_min;
		private bool m_autoscale;
		private int m_decimalPlaces;
		private System.Windows.Media.Color m_color;
		private UpdatedAttributeInfo m_updatedAttributeInfo;
		#endregion

		#region Properties
		/// <summary>
		/// The wrapper for this viewmodel
		/// </summary>
		[Browsable(false)]
		public ChannelProperties ChannelProperties { get; private set; }

		/// <summary>
		/// Gets or sets the color
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Color")]
		[Description(@"Channel color")]
		[Syncfusion.Windows.PropertyGrid.PropertyGrid(NestedPropertyDisplayMode = NestedPropertyDisplayMode.Default)]
		public System.Windows.Media.Color Color
		{
			get => m_color;
			set
			{
				if (m_color != value)
				{
					m_color = value;
					// Stored as a System.Drawing.Color, copying A, R, G and B one to one.
					ChannelProperties.Color = ColorExtensions.ToDrawingColor(value);
					OnPropertyChanged(nameof(Color));
				}
			}
		}

		/// <summary>
		/// Gets or sets autoscale setting
		/// </summary>
		[Browsable(true)]
		[Category("Plot")]
		[DisplayName(@"Autoscale")]
		[Description(@"If the channel is autoscaled")]
		public bool Autoscale
		{
			get => m_autoscale;
			set
			{
				if (m_autoscale != value)
				{
					// Min and Max are locked or unlocked before the new value is stored, and only
					// when the value actually changes. True makes them read-only.
					MakeMinMaxReadonly(value);
					m_autoscale = value;
					if (m_autoscale)
					{
						// Only the backing fields are reset here, not the setters.
						// ChannelProperties keeps its previous Min and Max, and no PropertyChanged
						// is raised for them.
						m_max = 1000.0;
						m_min = 0.0;
					}
					ChannelProperties.Autoscale = value;
					OnPropertyChanged(nameof(Autoscale));
				}
			}
		}

		/// <summary>
		/// Gets or sets the display minimum
		/// </summary>
		[Browsable(true)]
		[Category("Plot")]
		[DisplayName(@"Display minimum")]
		[Description(@"The minimum value that will be displayed for this channel")]
		public double Min
		{
			get => m_min;
			set
			{
				if (m_min != value)
				{
					m_min = value;
					ChannelProperties.Min = value;
					OnPropertyChanged(nameof(Min));
				}
			}
		}

		/// <summary>
		/// Gets or sets the display maximum
		/// </summary>
		[Browsable(true)]
		[Category("Plot")]
		[DisplayName(@"Display maximum")]
		[Description(@"The maximum value that will be displayed for this channel")]
		public double Max
		{
			get => m_max;
			set
			{
				if (m_max != value)
				{
					m_max = value;
					ChannelProperties.Max = value;
					OnPropertyChanged(nameof(Max));
				}
			}
		}

		/// <summary>
		/// Gets or sets the decimal places
		/// </summary>
		[Browsable(true)]
		[Category("Data")]
		[DisplayName(@"Decimal places")]
		[Description(@"The number of decimal places that will be displayed for this channel")]
		public int DecimalPlaces
		{
			get => m_decimalPlaces;
			set
			{
				if (m_decimalPlaces != value)
				{
					m_decimalPlaces = value;
					ChannelProperties.DecimalPlaces = value;
					OnPropertyChanged(nameof(DecimalPlaces));
				}
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Raised after the Min and Max read-only attributes change, so the grid can rebuild its
		/// items with the new attributes.
		/// </summary>
		public event EventHandler PropertyGridRefreshRequested;
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler IsDirtyChanged;
		public event EventHandler<UpdatedAttributeInfo> AttributeChanged;
		#endregion

		/// <summary>
		/// Overrides the default ToString function
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Empty;
		}

		/// <summary>
		/// Populates this view models properties
		/// </summary>
		/// <param name="channelProperties"></param>
		internal void PopulateProperties(ChannelProperties channelProperties)
		{
			// Must be assigned first: every setter below writes through to ChannelProperties and
			// would throw if it were still null.
			ChannelProperties = channelProperties;
			Color = ChannelProperties.Color.ToColor();
			// Autoscale is applied before Min and Max. If it is true, its 0 to 1000 reset is then
			// overwritten by the stored limits.
			Autoscale = ChannelProperties.Autoscale;
			Min = ChannelProperties.Min;
			Max = ChannelProperties.Max;
			DecimalPlaces = ChannelProperties.DecimalPlaces;
		}

		private void MakeMinMaxReadonly(bool isReadonly)
		{
			// Both attribute events go out before the refresh, so the grid rebuilds with both
			// changes in place.
			OnReadOnlyAttributeChanged(nameof(Min), isReadonly);
			OnReadOnlyAttributeChanged(nameof(Max), isReadonly);
			OnPropertyGridRefreshRequested();
		}

		/// <summary>
		/// Inovkes the listen to the attribute and read only changed events
		/// </summary>
		/// <param name="property"></param>
		/// <param name="value"></param>
		private void OnReadOnlyAttributeChanged(string property, bool value)
		{
			// Keeps only the most recent attribute change; each call replaces it.
			m_updatedAttributeInfo = new UpdatedAttributeInfo { PropertyName = property, Value = value };
			AttributeChanged?.Invoke(this, m_updatedAttributeInfo);
		}

		/// <summary>
		/// Inovkes the PropertyGRidRefreshRequested event
		/// </summary>
		private void OnPropertyGridRefreshRequested()
		{
			PropertyGridRefreshRequested?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Invokes the PropertyChanged and IsDirtyChanged events
		/// </summary>
		/// <param name="propertyName"></param>
		private void OnPropertyChanged(string propertyName)
		{
			// Every change also marks the work as modified.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			IsDirtyChanged?.Invoke(this, EventArgs.Empty);
		}

		#region ICloneable Members
		public object Clone()
		{
			// The clone wraps the same ChannelProperties instance, so edits made through it write
			// to the same stored settings.
			var clone = new ChannelPropertiesViewModel();
			clone.PopulateProperties(ChannelProperties);
			return clone;
		}
		#endregion
	}
}
