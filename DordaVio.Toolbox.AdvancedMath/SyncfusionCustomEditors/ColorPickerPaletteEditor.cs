/*
 * Supplies a ColorPickerComboBox as a Syncfusion property-grid editor. Create builds the combo box
 * and keeps it in m_comboBox. Attach binds its SelectedColor two-way to the PropertyItem's Value,
 * with exception and data-error validation. Detach disposes it if it implements IDisposable.
 * Create must therefore come before Attach.
 */
using DordaVio.Toolbox.Controls.Controls;
using Syncfusion.Windows.PropertyGrid;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Media;

namespace DordaVio.Toolbox.AdvancedMath.SyncfusionCustomEditors
{
	/// <summary>
	/// Color palette editor for the Syncfusion property grid
	/// </summary>
	internal class ColorPickerPaletteEditor : BaseTypeEditor
	{
		/// <summary>
		/// Holds only the latest combo box from Create, and Attach and Detach act on that one.
		/// </summary>
		private ColorPickerComboBox m_comboBox;

		public override void Attach(PropertyViewItem property, PropertyItem info)
		{
			var objbinding = new Binding("Value")
			{
				Mode = BindingMode.TwoWay,
				Source = info,
				ValidatesOnExceptions = true,
				ValidatesOnDataErrors = true
			};
			BindingOperations.SetBinding(m_comboBox, ColorPickerComboBox.SelectedColorProperty, objbinding);
		}

		public override object Create(PropertyInfo PropertyInfo)
		{
			m_comboBox = new ColorPickerComboBox();
			return m_comboBox;
		}

		public override object Create(PropertyDescriptor PropertyDescriptor)
		{
			m_comboBox = new ColorPickerComboBox();
			return m_comboBox;
		}

		public override void Detach(PropertyViewItem property)
		{
			(m_comboBox as IDisposable)?.Dispose();
		}
	}
}
