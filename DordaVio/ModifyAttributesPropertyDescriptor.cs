/*
 * Gives a property a changed attribute set while reads, writes and resets still go to the original
 * descriptor; the base constructor merges the added attributes and FillAttributes then strips the
 * removed types.
 */
using System;
using System.Collections;
using System.ComponentModel;

namespace DordaVio
{
    /// <summary>
    /// Wraps a property descriptor with attributes added (replacing those of the same type) and,
    /// optionally, attributes of given types removed; values are read and written through the
    /// wrapped descriptor. A <see cref="ReadOnlyAttribute"/> added this way makes the property read-only.
    /// </summary>
    public class ModifyAttributesPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyDescriptor m_property;
        private readonly Attribute[] m_removeAttributes;

        public ModifyAttributesPropertyDescriptor(PropertyDescriptor property, Attribute[] addAttributes, Attribute[] removeAttributes)
            : base(property, addAttributes)
        {
            m_property = property;
            m_removeAttributes = removeAttributes;
        }

        /// <summary>
        /// Runs after the base fill, so a removed type also strips an added attribute of that type;
        /// matching is by TypeId, so an attribute's values don't matter. The list is walked
        /// backwards so RemoveAt skips no entry.
        /// </summary>
        protected override void FillAttributes(IList attributeList)
        {
            base.FillAttributes(attributeList);
            if (m_removeAttributes != null)
            {
                foreach (Attribute remove in m_removeAttributes)
                {
                    for (int i = attributeList.Count - 1; i >= 0; i--)
                    {
                        if (((Attribute)attributeList[i]).TypeId.Equals(remove.TypeId))
                            attributeList.RemoveAt(i);
                    }
                }
            }
        }

        public override Type ComponentType => m_property.ComponentType;

        /// <summary>
        /// With no ReadOnlyAttribute present the collection indexer yields ReadOnlyAttribute's
        /// default (not read-only), so the cast finds an attribute; an added attribute can make the
        /// property read-only but never makes a read-only one writable.
        /// </summary>
        public override bool IsReadOnly => m_property.IsReadOnly || ((ReadOnlyAttribute)Attributes[typeof(ReadOnlyAttribute)]).IsReadOnly;

        public override Type PropertyType => m_property.PropertyType;

        public override bool CanResetValue(object component) => !IsReadOnly && m_property.CanResetValue(component);

        public override object GetValue(object component) => m_property.GetValue(component);

        public override void ResetValue(object component) => m_property.ResetValue(component);

        public override void SetValue(object component, object value) => m_property.SetValue(component, value);

        public override bool ShouldSerializeValue(object component) => m_property.ShouldSerializeValue(component);
    }
}
