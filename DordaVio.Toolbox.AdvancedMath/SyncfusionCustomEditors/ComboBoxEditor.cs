/*
 * Builds a drop-down editor for a property grid in two steps: Create fills a combo box from the
 * property's converter, enum or bool type and keeps it in a field, then Attach binds that box to
 * the property's value, and Detach removes the binding. Attach and Detach act on whatever box the
 * latest Create made, so Create must run first.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Syncfusion.Windows.PropertyGrid;

namespace DordaVio.Toolbox.AdvancedMath.SyncfusionCustomEditors
{
    /// <summary>
    /// Edits a property with a drop-down of its values: the standard values of its type converter,
    /// else the members of its enum, else true and false; other texts may be typed unless the
    /// converter's values are exclusive.
    /// </summary>
    internal class ComboBoxEditor : BaseTypeEditor
    {
        /// <summary>
        /// Shared by Create, Attach and Detach; it holds the box of the most recent Create.
        /// </summary>
        private ComboBox m_comboBox;

        public override void Attach(PropertyViewItem property, PropertyItem info)
        {
            var binding = new Binding("Value") { Source = info, Mode = info.IsReadOnly ? BindingMode.OneWay : BindingMode.TwoWay };
            // An editable box is bound through its Text so that typed values reach the property;
            // otherwise the selected item is bound.
            BindingOperations.SetBinding(m_comboBox, m_comboBox.IsEditable ? ComboBox.TextProperty : Selector.SelectedItemProperty, binding);
            m_comboBox.IsEnabled = !info.IsReadOnly;
        }

        public override object Create(PropertyInfo PropertyInfo)
        {
            // Wraps the reflected property in a descriptor so both overloads share one path and
            // the converter comes from that descriptor.
            return Create(TypeDescriptor.CreateProperty(PropertyInfo.DeclaringType, PropertyInfo.Name, PropertyInfo.PropertyType));
        }

        public override object Create(PropertyDescriptor PropertyDescriptor)
        {
            var converter = PropertyDescriptor.Converter;
            m_comboBox = new ComboBox();
            if (converter != null && converter.GetStandardValuesSupported())
            {
                m_comboBox.ItemsSource = converter.GetStandardValues();
                // Typing is allowed only for string properties whose converter also accepts values
                // outside its list.
                m_comboBox.IsEditable = !converter.GetStandardValuesExclusive() && PropertyDescriptor.PropertyType == typeof(string);
            }
            else if (PropertyDescriptor.PropertyType.IsEnum)
                m_comboBox.ItemsSource = Enum.GetValues(PropertyDescriptor.PropertyType);
            else if (PropertyDescriptor.PropertyType == typeof(bool))
                m_comboBox.ItemsSource = new[] { true, false };
            else
                m_comboBox.IsEditable = true;
            return m_comboBox;
        }

        public override void Detach(PropertyViewItem property)
        {
            BindingOperations.ClearAllBindings(m_comboBox);
        }
    }
}
