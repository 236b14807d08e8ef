/*
 * Wraps another type descriptor and reports chosen properties as read-only, leaving all other
 * properties as the parent describes them. The constructor records the property names. Each
 * GetProperties call rebuilds a fresh collection from the parent's properties, swapping each named
 * one for a ModifyAttributesPropertyDescriptor that adds ReadOnlyAttribute(true).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DordaVio
{
    /// <summary>
    /// Type descriptor for making one or more properties read-only.
    /// </summary>
    public class MakeReadOnlyTypeDescriptor : CustomTypeDescriptor
    {
        #region Constructors

        public MakeReadOnlyTypeDescriptor(ICustomTypeDescriptor parent, string[] readOnlyProps)
            : base(parent)
        {
            // Names match by exact, case-sensitive string equality, and names the parent does not
            // have are ignored. Duplicates do no harm, but a null array throws here.
            foreach (string prop in readOnlyProps)
                m_readOnlyProps.Add(prop);
        }

        #endregion

        #region Overridden methods

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection parentProperties = base.GetProperties(attributes);
            PropertyDescriptorCollection customProperties = new PropertyDescriptorCollection(null);

            // Wrap properties that should be read-only with property descriptor that makes them read-only
            foreach (PropertyDescriptor prop in parentProperties)
            {
                if (m_readOnlyProps.Contains(prop.Name))
                    customProperties.Add(new ModifyAttributesPropertyDescriptor(prop, new Attribute[] { new ReadOnlyAttribute(true) }, null));
                else
                    customProperties.Add(prop);
            }

            return customProperties;
        }

        #endregion

        #region Private fields

        private readonly List<string> m_readOnlyProps = new List<string>();

        #endregion
    }
}
