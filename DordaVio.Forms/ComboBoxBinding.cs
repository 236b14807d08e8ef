/*
 * Fills a ComboBox's items with the standard values of whatever type its Text property is bound
 * to. When binding completes, OnBindingComplete unwraps nested BindingSource objects to reach the
 * underlying list, then follows the dotted binding member path through property types. Only when
 * the resolved type differs from the cached one does it clear and refill the items, and it then
 * rereads the bound value.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Reflection;
using System.ComponentModel;

namespace DordaVio.Forms
{
    public class ComboBoxBinding : Binding
    {
        /// <summary>
        /// Type resolved on the last completion, or null when the path could not be resolved;
        /// comparing against it keeps the items from being rebuilt on every completion.
        /// </summary>
        private Type m_propertyType = null;

        public ComboBoxBinding(
          string propertyName,
          object dataSource, string dataMember)
          : base(propertyName, dataSource, dataMember, true)
        { }

        public ComboBoxBinding(
          string propertyName,
          object dataSource, string dataMember,
          bool formattingEnabled)
          : base(propertyName, dataSource, dataMember, formattingEnabled)
        { }

        public ComboBoxBinding(
          string propertyName,
          object dataSource, string dataMember,
          bool formattingEnabled,
          DataSourceUpdateMode dataSourceUpdateMode)
          : base(propertyName, dataSource, dataMember, 
                 formattingEnabled, dataSourceUpdateMode)
        { }

        protected override void OnBindingComplete(
          BindingCompleteEventArgs e)
        {
            if (this.PropertyName == "Text")
            {
                if (!String.IsNullOrEmpty(
                  this.BindingMemberInfo.BindingMember) &&
                  this.DataSource != null)
                {
                    ComboBox comboBox = this.Control as ComboBox;

                    if (comboBox != null)
                    {
                        object ds = this.DataSource;
                        // Chained BindingSources are unwrapped so that GetListItemType sees the
                        // real list and not a BindingSource wrapper.
                        while (ds is BindingSource)
                            ds = ((BindingSource)ds).DataSource;

                        Type type = ListBindingHelper.GetListItemType(ds);

                        // For a member such as "Address.Kind", type goes from the item type to its
                        // Address property type and then to that type's Kind property type; any
                        // missing segment leaves type null.
                        foreach (string member in
                          this.BindingMemberInfo.BindingMember.Split('.'))
                        {
                            PropertyInfo member_info =
                                type != null ? type.GetProperty(member) : null;

                            if (member_info != null)
                                type = member_info.PropertyType;
                            else
                            {
                                type = null;
                                break;
                            }
                        }

                        // If the first resolution fails, type and the initial cache are both null,
                        // so the items are left untouched.
                        if (m_propertyType != type)
                        {
                            m_propertyType = type;
                            comboBox.Items.Clear();

                            if (m_propertyType != null)
                            {
                                TypeConverter converter =
                                    TypeDescriptor.GetConverter(type);

                                if (converter != null)
                                {
                                    System.Collections.ICollection values =
                                        converter.GetStandardValues();
                                    // A converter without standard values returns null here, which
                                    // leaves the list empty after the Clear above.
                                    if (values != null)
                                        foreach (object value in values)
                                            comboBox.Items.Add(
                                                converter.ConvertToString(
                                                    value));
                                }
                                else
                                    comboBox.Items.AddRange(
                                        Enum.GetNames(type));
                            }

                            // Reads the data source value back into the control after the items
                            // were cleared and refilled, so Text shows the current value again.
                            this.ReadValue();
                        }
                    }
                }
            }

            // The base call runs on every path, so BindingComplete handlers still fire.
            base.OnBindingComplete(e);
        }
    }
}
