/*
 * Presents one child property of a parent property as if it sat directly on the outer component.
 * Metadata such as display name, category, type, attributes and converter comes from the child
 * descriptor. Values are reached by looking up the parent by name on the component's runtime type
 * through reflection, reading its current value, and applying the child descriptor to that value.
 * A missing or null parent makes reads return null or false and makes writes do nothing.
 */
using System;
using System.Reflection;
using System.ComponentModel;

namespace DordaVio {
    public class DelegatingPropertyDescriptor : PropertyDescriptor {
        /// <summary>
        /// The child property
        /// </summary>
        private readonly PropertyDescriptor m_child;

        /// <summary>
        /// The parent property
        /// </summary>
        private readonly PropertyDescriptor m_parent;

        /// <summary>
        /// child must appear among parent.GetChildProperties(), or ArgumentException is thrown. The
        /// descriptor takes the child's name and no attributes of its own, since Attributes is
        /// forwarded to the child.
        /// </summary>
        public DelegatingPropertyDescriptor(
            PropertyDescriptor parent,
            PropertyDescriptor child)
            : base(child.Name, null) {
            PropertyDescriptorCollection properties = parent.GetChildProperties();
            if (!properties.Contains(child)) {
                string message = string.Format(
                    "{0} is not a property of {1}", child.Name, parent.Name);
                throw new ArgumentException(message, "child");
            }
            m_child = child;
            m_parent = parent;
        }

        public PropertyDescriptor Parent {
            get { return m_parent; }
        }

        public override bool IsReadOnly {
            get { return m_child.IsReadOnly; }
        }

        public override Type ComponentType {
            get { return m_child.ComponentType; }
        }

        public override string DisplayName {
            get { return m_child.DisplayName; }
        }

        public override string Description {
            get { return m_child.Description; }
        }

        public override string Category {
            get { return m_child.Category; }
        }

        public override Type PropertyType {
            get { return m_child.PropertyType; }
        }

        public override AttributeCollection Attributes {
            get { return m_child.Attributes; }
        }

        public override TypeConverter Converter {
            get { return m_child.Converter; }
        }

        public override object GetValue(object component) {
            object value = null;
            if (m_child != null) {
                // The parent is found by name on each call rather than through m_parent, so any
                // component type with a public property of that name works.
                PropertyInfo pi =
                    component.GetType().GetProperty(m_parent.Name);
                if (pi != null) {
                    object parentPropValue = pi.GetValue(component, null);
                    if (parentPropValue != null) {
                        value = m_child.GetValue(parentPropValue);
                    } else value = null;
                }
            }
            return value;
        }

        public override void SetValue(object component, object value) {
            PropertyInfo pi = component.GetType().GetProperty(m_parent.Name);
            if (pi != null) {
                object parentPropValue = pi.GetValue(component, null);
                if (parentPropValue != null) {
                    m_child.SetValue(parentPropValue, value);
                    // For a value-type parent, pi.GetValue returned a boxed copy and the child's
                    // SetValue changed only that copy, so the copy is written back when the parent
                    // property has a setter.
                    if (parentPropValue.GetType().IsValueType && pi.CanWrite)
                        pi.SetValue(component, parentPropValue, null);
                }
            }
        }

        /// <summary>
        /// Reset is offered exactly when the child's ShouldSerializeValue reports true for the
        /// parent's current value.
        /// </summary>
        public override bool CanResetValue(object component) {
            bool canReset = false;
            PropertyInfo pi = component.GetType().GetProperty(m_parent.Name);
            if (pi != null) {
                object parentPropValue = pi.GetValue(component, null);
                if (parentPropValue != null)
                    canReset = m_child.ShouldSerializeValue(parentPropValue);
            }
            return canReset;
        }

        public override bool ShouldSerializeValue(object component) {
            bool shouldSerialize = false;
            PropertyInfo pi = component.GetType().GetProperty(m_parent.Name);
            if (pi != null) {
                object parentPropValue = pi.GetValue(component, null);
                if (parentPropValue != null)
                    shouldSerialize = m_child.ShouldSerializeValue(parentPropValue);
            }
            return shouldSerialize;
        }

        public override void ResetValue(object component) {
            PropertyInfo pi = component.GetType().GetProperty(m_parent.Name);
            if (pi != null) {
                object parentPropValue = pi.GetValue(component, null);
                if (parentPropValue != null) {
                    m_child.ResetValue(parentPropValue);
                    // The same write-back of a changed value-type copy as in SetValue.
                    if (parentPropValue.GetType().IsValueType && pi.CanWrite)
                        pi.SetValue(component, parentPropValue, null);
                }
            }
        }
    }
}
