/*
 * Provides a property grid editor that edits a value with a ColorPicker control. Create builds the
 * picker and keeps it in one field, Attach binds its SelectedColor two-way to the item's Value
 * with validation, and Detach disposes it, so Attach and Detach act on whichever picker the latest
 * Create made.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Reflection;
using Syncfusion.Windows.PropertyGrid;
using DordaVio.Toolbox.Controls.Controls;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.SyncfusionCustomEditors
{
	internal class ColorPickerEditor : BaseTypeEditor
	{
		#region Private Fields

		private ColorPicker m_colorPicker;

		#endregion Private Fields

		#region Public Methods

		public override void Attach(PropertyViewItem property, PropertyItem info)
		{
			Binding binding = new Binding("Value") { Mode = BindingMode.TwoWay, Source = info, ValidatesOnExceptions = true, ValidatesOnDataErrors = true };

			BindingOperations.SetBinding(this.m_colorPicker, ColorPicker.SelectedColorProperty, binding);
		}

		public override object Create(PropertyInfo PropertyInfo)
		{
			this.m_colorPicker = new ColorPicker();
			return this.m_colorPicker;
		}

		public override object Create(PropertyDescriptor PropertyDescriptor)
		{
			this.m_colorPicker = new ColorPicker();
			return this.m_colorPicker;
		}

		public override void Detach(PropertyViewItem property)
		{
			// The null-conditional call skips disposal when Detach runs before any Create.
			this.m_colorPicker?.Dispose();
		}

		#endregion Public Methods
	}
}
