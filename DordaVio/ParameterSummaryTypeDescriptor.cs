using System;
using System.ComponentModel;

namespace DordaVio
{
    // Instances of this class wraps a parameter summary table into a custom type attributes used in properties dialog
    public class ParameterSummaryTypeDescriptor : CustomTypeDescriptor, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Indexes follow the order of the summaries array, and the delegates receive those
        /// indexes.
        /// </summary>
        public ParameterSummaryTypeDescriptor(ParameterSummary[] summaries, GetParameterDelegate getDelegate, SetParameterDelegate setDelegate)
        {
            m_getDelegate = getDelegate;
            m_setDelegate = setDelegate;
            m_descriptors = new PropertyDescriptorCollection(null);

            if (summaries != null)
            {
                int index = 0;

                foreach (ParameterSummary pc in summaries)
                {
                    // The descriptor reads its value here, so the get delegate is called during
                    // construction.
                    ParameterSummaryPropertyDescriptor psp = new ParameterSummaryPropertyDescriptor(this, pc, index++);

                    if (pc.TypeConverter != null)
                        psp.OverrideConverter(pc.TypeConverter);

                    m_descriptors.Add(psp);
                }
            }
        }

        #endregion

        #region Public delegate decalarations
        public delegate object GetParameterDelegate(int index);
        public delegate void SetParameterDelegate(int index, object value);
        #endregion

        // The parent instance doesn't hold property values itself, so the parent instance must call us to get and
        // set values. We provide call back delegates for get / set of all properties, sub-classes can provide
        // custom types for each parameter in case they need customized editors.
        private GetParameterDelegate m_getDelegate = null;
        private SetParameterDelegate m_setDelegate = null;
        private PropertyDescriptorCollection m_descriptors;

        #region IDisposable implementation
        /// <summary>
        /// After Dispose, GetProperties returns null and GetValue/SetValue throw.
        /// </summary>
        public void Dispose()
        {
            m_getDelegate = null;
            m_setDelegate = null;
            m_descriptors = null;
        }
        #endregion

        #region PropertyDescriptor overrides

        // Return custom descriptors...
        public override PropertyDescriptorCollection GetProperties()
        {
            return m_descriptors;
        }

        public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            return m_descriptors;
        }

        /// <summary>
        /// Every descriptor is owned by this instance, so the component argument in the descriptors
        /// is ignored.
        /// </summary>
        public override object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion

        #region Public members

        public object GetValue(int index)
        {
            return m_getDelegate(index);
        }

        public void SetValue(int index, object value)
        {
            m_setDelegate(index, value);
        }
        #endregion
    }
}
