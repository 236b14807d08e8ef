/*
 * Presents a MetricOutputChannelProperties object's Enabled flag and value-generation mode in the
 * property grid. PopulateProperties stores the wrapper and loads both values through the setters.
 * Those setters write each real change back to the wrapper and raise IsDirtyChanged, then
 * PropertyChanged. Clone repeats that loading for a new instance.
 */
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.AdvancedMath.SyncfusionCustomEditors;
using System;
using System.ComponentModel;
using Syncfusion.Windows.PropertyGrid;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathPropertiesViewModels
{
	/// <summary>
	/// bool and ScalarAsChannelRegionMode values are picked from a combo box in the grid.
	/// </summary>
	[Editor(typeof(bool), typeof(ComboBoxEditor))]
	[Editor(typeof(ScalarAsChannelRegionMode), typeof(ComboBoxEditor))]
	public class MetricOutputChannelPropertiesViewModel : ICloneable, INotifyPropertyChanged
	{
		#region Fields
		private bool m_enabled;
		private ScalarAsChannelRegionMode m_mode;
		#endregion

		#region Properties
		/// <summary>
		/// The wrapper for this viewmodel
		/// </summary>
		[Browsable(false)]
		internal MetricOutputChannelProperties MetricOutputChannelProperties { get; private set; }

		/// <summary>
		/// Is the channel enabled
		/// </summary>
		[Browsable(true)]
		[DisplayName("Enabled")]
		[Description("Whether the output channel should be enabled")]
		public bool Enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled != value)
				{
					m_enabled = value;
					// Written straight to the wrapper, so PopulateProperties must have run before
					// this setter.
					MetricOutputChannelProperties.Enabled = value;
					OnPropertyChanged(nameof(Enabled));
				}
			}
		}

		/// <summary>
		/// Gets or sets the scalar as channel mode
		/// </summary>
		[Browsable(true)]
		[DisplayName("Value generation")]
		[Description("The mode to use when generating channel values")]
		public ScalarAsChannelRegionMode Mode
		{
			get => m_mode;
			set
			{
				if (m_mode != value)
				{
					m_mode = value;
					MetricOutputChannelProperties.Mode = value;
					OnPropertyChanged(nameof(Mode));
				}
			}
		}
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler IsDirtyChanged;
		#endregion

		#region Methods
		/// <summary>
		/// Popualtes the view models properties
		/// </summary>
		/// <param name="metricOutputChannelProperties"></param>
		internal void PopulateProperties(MetricOutputChannelProperties metricOutputChannelProperties)
		{
			MetricOutputChannelProperties = metricOutputChannelProperties;
			// On a fresh instance Enabled starts false, so loading false changes nothing and
			// raises no events, while loading true updates both and notifies.
			Enabled = metricOutputChannelProperties.Enabled;
			Mode = metricOutputChannelProperties.Mode;
		}

		/// <summary>
		/// Invokes the PropertyChanged and IsDirtyChanged event
		/// </summary>
		/// <param name="propertyName"></param>
		private void OnPropertyChanged(string propertyName)
		{
			// IsDirtyChanged is raised before PropertyChanged.
			IsDirtyChanged?.Invoke(this, EventArgs.Empty);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Overrides the default ToString
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Empty;
		}
		#endregion

		#region ICloneable Members
		public object Clone()
		{
			// Fills the new instance from this one's MetricOutputChannelProperties through the
			// normal setters.
			var clone = new MetricOutputChannelPropertiesViewModel();
			clone.PopulateProperties(MetricOutputChannelProperties);
			return clone;
		}
		#endregion
	}
}
