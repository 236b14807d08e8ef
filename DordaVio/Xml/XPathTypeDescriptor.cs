/*
 * Exposes values picked by XPath from an XML navigator as component-model properties, one per
 * XPathBinding, so data-binding code can read and write them by binding id. XPathTypeDescriptor
 * builds the descriptors once and pushes a shared navigator and namespace manager into each when
 * its DataSource or Namespaces is set. Each descriptor compiles its XPath, takes its type from the
 * bound control's property, and converts values between the XML node and that type on get and set.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;

namespace DordaVio.Xml
{
    /// <summary>
    /// The property list is fixed at construction; later changes to the bindings list are not seen.
    /// </summary>
    internal class XPathTypeDescriptor : CustomTypeDescriptor
    {
        /// <summary>
        /// The clone made by the DataSource setter, shared by every property descriptor.
        /// </summary>
        private XPathNavigator m_navigator;

        private readonly PropertyDescriptorCollection m_properties;

        private XmlNamespaceManager m_namespaces;

        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification="Binding remains for life of class")]
        public XPathTypeDescriptor(IList<XPathBinding> xpathBindings)
        {
            // Holds the descriptors this type descriptor exposes.
            m_properties = new PropertyDescriptorCollection(null);

            foreach (XPathBinding binding in xpathBindings)
            {
                // Compiles the binding's XPath, so an invalid expression throws here and the
                // descriptor is not built.
                XPathPropertyDescriptor descriptor = new XPathPropertyDescriptor(binding);

                m_properties.Add(descriptor);
            }
        }

        /// <summary>
        /// Set this after construction; until then every property's GetValue returns only a
        /// default.
        /// </summary>
        public XPathNavigator DataSource
        {
            get
            {
                return m_navigator;
            }
            set
            {
                // Cloned so moving the caller's navigator later does not change which node the
                // expressions start from.
                m_navigator = value != null ? value.Clone() : value;

                foreach (XPathPropertyDescriptor property in m_properties)
                {
                    property.DataSource = m_navigator;
                }
            }
        }

        /// <summary>
        /// Needed when the XPath expressions use prefixes; it is pushed into each compiled
        /// expression.
        /// </summary>
        public XmlNamespaceManager Namespaces
        {
            get
            {
                return m_namespaces;
            }
            set
            {
                m_namespaces = value;

                foreach (XPathPropertyDescriptor property in m_properties)
                {
                    property.Namespaces = m_namespaces;
                }
            }
        }

        /// <summary>
        /// The attribute filter is ignored; every bound property is always returned.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return m_properties;
        }

        /// <summary>
        /// One bound value: evaluates its XPath against the shared navigator and converts results
        /// to and from the bound control's property type.
        /// </summary>
        private class XPathPropertyDescriptor : PropertyDescriptor
        {
            private readonly XPathBinding m_binding;
            private XPathNavigator m_navigator;
            private readonly XPathExpression m_expression;
            private readonly Type m_propertyType;
            private XmlNamespaceManager m_namespaces;

            /// <summary>
            /// The descriptor's name is the binding id, which is how binding code looks the
            /// property up.
            /// </summary>
            public XPathPropertyDescriptor(XPathBinding binding) :
                base(binding.BindingId, new Attribute[0])
            {
                m_binding = binding;
                // Compiled once and reused for every get and set.
                m_expression = XPathExpression.Compile(binding.XPath);

                // Reflection finds the control's property by name; a missing name makes property
                // null and the next line throws NullReferenceException.
                Type componentType = m_binding.Control.GetType();
                PropertyInfo property = componentType.GetProperty(m_binding.BoundProperty);
                m_propertyType = property.PropertyType;
            }

            public XPathNavigator DataSource
            {
                get
                {
                    return m_navigator;
                }
                set
                {
                    m_navigator = value;
                }
            }

            /// <summary>
            /// Setting this also gives the compiled expression its prefix context.
            /// </summary>
            public XmlNamespaceManager Namespaces
            {
                get
                {
                    return m_namespaces;
                }
                set
                {
                    m_namespaces = value;
                    // Without a context a prefixed expression cannot be evaluated.
                    m_expression.SetContext(m_namespaces);
                }
            }

            public override bool CanResetValue(object component)
            {
                return false;
            }

            public override Type ComponentType
            {
                get
                {
                    throw new Exception("The method or operation is not implemented.");
                }
            }

            /// <summary>
            /// Reads the current value from the data source and converts it to the property type.
            /// </summary>
            public override object GetValue(object component)
            {
                object result = null;

                if (m_navigator != null)
                {
                    XPathResultType returnType = m_expression.ReturnType;

		            // Node-set expressions yield the first matching node's typed value; an
		            // unmatched path leaves the result null.
		            if (returnType == XPathResultType.NodeSet)
		            {
                        // Only the first match is used, so "/a/b" with several b nodes reads the
                        // first.
                        XPathNavigator navigator = m_navigator.SelectSingleNode(m_expression);
                        if (navigator != null)
                        {
                            result = navigator.TypedValue;
                        }
                    }
                    else if (m_expression.ReturnType != XPathResultType.NodeSet)
                    {
                        // Non-node-set expressions such as count() or string() give a number,
                        // string or boolean directly.
                        result = m_navigator.Evaluate(m_expression);
                    }

                    if (result != null)
                    {
                        // Need a formatter
                        if (m_propertyType == typeof(string) && result is IFormattable)
                        {
                            // For a string property the binding's format string applies, e.g. a
                            // double 3.14159 with "F2" becomes "3.14".
                            result = (result as IFormattable).ToString(m_binding.FormatString, null);
                        }
                        else
                        {
                            // Other types go through the property type's converter; if it cannot
                            // convert, the raw XML value is returned unchanged.
                            TypeConverter converter2 = TypeDescriptor.GetConverter(m_propertyType);
                            if (converter2 != null && converter2.CanConvertFrom(result.GetType()))
                            {
                                result = converter2.ConvertFrom(result);
                            }
                        }
                    }
                }
                else
                {
                    // With no data source, value types get their default, e.g. 0 for int or false
                    // for bool; reference types stay null.
                    if (m_propertyType.IsValueType)
                    {
                        result = Activator.CreateInstance(m_propertyType);
                    }
                }

                if (result == null)
                {
                    Console.WriteLine("Binding failure");
                }

                return result;
            }

            /// <summary>
            /// Writable only when a data source is set, the expression selects nodes, and the
            /// navigator can edit.
            /// </summary>
            public override bool IsReadOnly
            {
                get
                {
                    bool result;
                    // Computed expressions such as count() are always read-only since they name no
                    // node to write.
                    if (m_navigator != null && m_expression.ReturnType == XPathResultType.NodeSet)
                    {
                        XPathNavigator navigator = m_navigator.SelectSingleNode(m_expression);
                        result = !m_navigator.CanEdit;
                    }
                    else
                    {
                        result = true;
                    }
                    return result;
                }
            }

            public override Type PropertyType
            {
                get
                {
                    return m_propertyType;
                }
            }

            public override void ResetValue(object component)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Writes only through node-set expressions; with no data source, a computed expression
            /// or no matching node, the call does nothing.
            /// </summary>
            public override void SetValue(object component, object value)
            {
                if (m_navigator != null && m_expression.ReturnType == XPathResultType.NodeSet)
                {
                    // Writes go to the first matching node, the same one GetValue reads.
                    XPathNavigator navigator = m_navigator.SelectSingleNode(m_expression);      
                    if (navigator != null)
                    {
                        object result = null;
                        // Converts from the property type toward the node's typed value type, e.g.
                        // an int property bound to a node typed as string.
                        TypeConverter converter = TypeDescriptor.GetConverter(m_propertyType);
                        if (converter != null && converter.CanConvertTo(navigator.ValueType))
                        {
                            result = converter.ConvertTo(value, navigator.ValueType);
                        }

                        // When no conversion applies or it yields null, the value is passed to the
                        // node as given.
                        if (result == null)
                        {
                            result = value;
                        }

                        // A schema validation error from SetTypedValue is caught, so SetValue
                        // returns normally without reporting it.
                        try
                        {
                            navigator.SetTypedValue(result);
                        }
                        catch (XmlSchemaException)
                        {
                        }
                    }
                }
            }

            public override bool ShouldSerializeValue(object component)
            {
                return false;
            }
        }
    }
}
