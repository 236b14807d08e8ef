/*
 * Exposes one parameter of a ParameterSummaryTypeDescriptor as an editable property. Name, display
 * name, description, category and type come from the ParameterSummary. Values are read and written
 * through the parent by the parameter's index, so the descriptor stores no value of its own. The
 * value found at construction is kept as the reset default, and a converter given to
 * OverrideConverter replaces the base one.
 */
using System;
using System.ComponentModel;

namespace DordaVio
{
    // Use by ParameterSummaryTypeDescriptor to generate a property object used to manipulate estimator parameters
    public class ParameterSummaryPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Value is read here through the parent, so the parent's get delegate must already be set
        /// and must accept this index before the descriptor is built.
        /// </summary>
        public ParameterSummaryPropertyDescriptor(ParameterSummaryTypeDescriptor parent, ParameterSummary parameterSummary, int index)
            : base(parameterSummary.Name, null)
        {
            m_parent = parent;
            m_parameterSummary = parameterSummary;
            m_index = index;
            m_defaultValue = Value;
            m_converter = null;
        }

        /// <summary>
        /// An empty collection is returned on every call, so the grid sees no attributes such as
        /// ReadOnly or Browsable on these properties.
        /// </summary>
        public override AttributeCollection Attributes
        {
            get
            {
                return new AttributeCollection(null);
            }
        }

        public override Type ComponentType
        {
            get
            {
                return m_parameterSummary.Type;
            }
        }

        public override string DisplayName
        {
            get
            {
                return m_parameterSummary.DisplayName;
            }
        }

        public override string Description
        {
            get
            {
                return m_parameterSummary.Description;
            }
        }

        public override string Category
        {
            get
            {
                return m_parameterSummary.Category;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public override string Name
        {
            get
            {
                return m_parameterSummary.Name;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return m_parameterSummary.Type;
            }
        }

        public override bool ShouldSerializeValue(object component)
        {
            return CanResetValue(component);
        }

        public override object GetValue(object component)
        {
            return Value;
        }

        public override void SetValue(object component, object value)
        {
            Value = value;
        }

        /// <summary>
        /// Object != compares references, so a boxed value counts as changed unless the parent
        /// returns the very same object as the captured default. Even an equal 1.0 in a new box
        /// makes this true, and makes ShouldSerializeValue true as well.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return Value != m_defaultValue;
        }

        public override void ResetValue(object component)
        {
            Value = m_defaultValue;
        }

        // Overrides base property type converter
        public override TypeConverter Converter
        {
            get
            {
                if (m_converter == null)
                    return base.Converter;

                return m_converter;
            }
        }

        #region Public members

        public void OverrideConverter(TypeConverter converter)
        {
            m_converter = converter;
        }
        #endregion

        #region Private members

        private object Value
        {
            get
            {
                return m_parent.GetValue(m_index);
            }
            set
            {
                m_parent.SetValue(m_index, value);
            }
        }

        private readonly ParameterSummaryTypeDescriptor m_parent;
        private readonly ParameterSummary m_parameterSummary;
        private readonly int m_index;
        private readonly object m_defaultValue;
        private TypeConverter m_converter;
        #endregion
    }
}
