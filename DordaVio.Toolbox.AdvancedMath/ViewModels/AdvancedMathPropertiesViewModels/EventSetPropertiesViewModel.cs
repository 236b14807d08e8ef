/*
 * Presents an EventSetProperties object's color and priority in the property grid.
 * PopulateProperties stores the wrapper and loads both values through the setters. Those setters
 * write each real change back, converting the WPF color with ColorExtensions.ToDrawingColor, and
 * raise IsDirtyChanged, then PropertyChanged.
 */
using DordaVio.Toolbox.AdvancedMath.SyncfusionCustomEditors;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media;
using Syncfusion.Windows.PropertyGrid;

namespace DordaVio.Toolbox.AdvancedMath.ViewModels.AdvancedMathPropertiesViewModels
{
	/// <summary>
	/// Color values in the grid use the custom palette editor.
	/// </summary>
	[Category("Properties")]
	[Editor(typeof(System.Windows.Media.Color), typeof(ColorPickerPaletteEditor))]
	public class EventSetPropertiesViewModel : ICloneable
	{
		#region Fields
		private int m_priority;
		private System.Windows.Media.Color m_color;
		#endregion

		#region Properties
		/// <summary>
		/// The eventset wrapper
		/// </summary>
		[Browsable(false)]
		public EventSetProperties EventSetProperty { get; private set; }

		/// <summary>
		/// Gets or sets the color
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Color")]
		[Description(@"Event color")]
		[Syncfusion.Windows.PropertyGrid.PropertyGrid(NestedPropertyDisplayMode = NestedPropertyDisplayMode.Default)]
		public System.Windows.Media.Color Color
		{
			get => m_color;
			set
			{
				if (m_color != value)
				{
					m_color = value;
					// Stored in the wrapper as a System.Drawing color, channel for channel.
					EventSetProperty.Color = ColorExtensions.ToDrawingColor(value);
					OnPropertyChanged(nameof(Color));
				}
			}
		}

		/// <summary>
		/// Gets or sets the priority
		/// </summary>
		[Browsable(true)]
		[Category("Appearance")]
		[DisplayName(@"Priority")]
		[Description(@"The priority of the event")]
		public int Priority
		{
			get => m_priority;
			set
			{
				if (m_priority != value)
				{
					m_priority = value;
					EventSetProperty.Priority = value;
					OnPropertyChanged(nameof(Priority));
				}
			}
		}
		#endregion

		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler IsDirtyChanged;
		#endregion

		/// <summary>
		/// Populates the viewmodels properties
		/// </summary>
		/// <param name="eventSetProperty"></param>
		internal void PopulateProperties(EventSetProperties eventSetProperty)
		{
			// Assigned before the setters below, because they write to EventSetProperty.
			EventSetProperty = eventSetProperty;
			Color = EventSetProperty.Color.ToColor();
			// Like Color above, this is applied only if it differs from the current field, so a
			// zero priority on a new instance raises no events.
			Priority = EventSetProperty.Priority;
		}

		public override string ToString()
		{
			// Returns an empty string, so the object's own text is blank wherever it is shown as
			// text.
			return string.Empty;
		}

		private void OnPropertyChanged(string propertyName)
		{
			IsDirtyChanged?.Invoke(this, EventArgs.Empty);
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		#region ICloneable Members

		public object Clone()
		{
			var clone = new EventSetPropertiesViewModel();
			clone.PopulateProperties(EventSetProperty);
			return clone;
		}

		#endregion
	}
}
