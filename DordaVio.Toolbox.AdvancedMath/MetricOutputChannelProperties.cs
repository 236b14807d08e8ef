/*
 * MetricOutputChannelProperties holds whether a generated metric output channel is Enabled and
 * which value-generation Mode it uses, for editing in a property grid. It follows the same pattern
 * as EventSetProperties: PassThroughTypeConverter gives a blank expandable row, and every
 * reflected descriptor is wrapped in CustomPropertyDescriptor. The wrapper forwards all calls
 * except IsReadOnly, which is computed from the current Enabled value for one property name.
 * Equality, hashing and Clone use exactly Enabled and Mode.
 */
using System;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Settings of a generated metric output channel
    /// </summary>
    [TypeConverter(typeof(PassThroughTypeConverter))]
    [Serializable()]
    class MetricOutputChannelProperties : ICustomTypeDescriptor, IEquatable<MetricOutputChannelProperties>, ICloneable
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public MetricOutputChannelProperties()
        {
        }

        /// <summary>
        /// Get or set whether the generated output channel should be active
        /// </summary>
        [Browsable(true)]
        [CategoryAttribute("")]
        [DisplayName("Enabled")]
        [Description("Whether the output channel should be enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Get or set the mode used when generating channel values
        /// </summary>
        [Browsable(true)]
        [CategoryAttribute("")]
        [DisplayName("Value generation")]
        [Description("The mode to use when generating channel values")]
        [TypeConverter(typeof(ScalarAsChannelRegionModeConverter))]
        public DordaVio.DataAnalysis.ScalarAsChannelRegionMode Mode { get; set; }

        /// <summary>
        /// Passing true makes TypeDescriptor reflect the class directly instead of re-entering this
        /// ICustomTypeDescriptor implementation.
        /// </summary>
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Not serialized; it is null after deserialization and rebuilt by the parameterless
        /// GetProperties.
        /// </summary>
        [NonSerialized()]
        private PropertyDescriptorCollection m_customProperties;

        /// <summary>
        /// Rebuilt on every call because the filter may differ, and the result overwrites the cache
        /// that the parameterless overload uses.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection baseProps = TypeDescriptor.GetProperties(this, attributes, true);
            m_customProperties = new PropertyDescriptorCollection(null);

            foreach (PropertyDescriptor basePropDescriptor in baseProps)
            {
                m_customProperties.Add(new CustomPropertyDescriptor(this, basePropDescriptor));
            }

            return m_customProperties;
        }

        /// <summary>
        /// Built lazily once, and then reused until a filtered call replaces it.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            if (m_customProperties == null)
            {
                PropertyDescriptorCollection baseProps = TypeDescriptor.GetProperties(this, true);

                m_customProperties = new PropertyDescriptorCollection(null);

                foreach (PropertyDescriptor basePropDescriptor in baseProps)
                {
                    m_customProperties.Add(new CustomPropertyDescriptor(this, basePropDescriptor));
                }
            }

            return m_customProperties;
        }

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        /// <summary>
        /// Wraps one reflected descriptor and keeps the owning instance so that IsReadOnly can read
        /// its current state.
        /// </summary>
        class CustomPropertyDescriptor : PropertyDescriptor
        {
            [NonSerialized()]
            private MetricOutputChannelProperties m_metricOutputChannelProperties; // the class instance
            [NonSerialized()]
            private PropertyDescriptor m_basePropertyDescriptor; // the base property descriptor

            public CustomPropertyDescriptor(MetricOutputChannelProperties metricOutputChannelProperties,
                PropertyDescriptor basePropDescriptor)
                : base(basePropDescriptor)
            {
                m_metricOutputChannelProperties = metricOutputChannelProperties;
                m_basePropertyDescriptor = basePropDescriptor;
            }

            /// <summary>
            /// Evaluated whenever the grid asks, so the answer follows later changes to Enabled
            /// without rebuilding descriptors.
            /// </summary>
            public override bool IsReadOnly
            {
                get
                {
                    bool readOnly = false;

                    string propertyName = m_basePropertyDescriptor.Name;
                    // A descriptor named CalculationRegionMode is read-only exactly when Enabled
                    // is true; every other descriptor keeps the wrapped descriptor's own read-only
                    // state.
                    if (propertyName == "CalculationRegionMode")
                    {
                        readOnly = m_metricOutputChannelProperties.Enabled;
                    }
                    else
                    {
                        readOnly = m_basePropertyDescriptor.IsReadOnly;
                    }

                    return readOnly;
                }
            }

            public override Type PropertyType
            {
                get { return m_basePropertyDescriptor.PropertyType; }
            }

            public override bool CanResetValue(object component)
            {
                return m_basePropertyDescriptor.CanResetValue(component);
            }

            public override Type ComponentType
            {
                get { return m_basePropertyDescriptor.ComponentType; }
            }

            public override object GetValue(object component)
            {
                return m_basePropertyDescriptor.GetValue(component);
            }

            public override void ResetValue(object component)
            {
                m_basePropertyDescriptor.ResetValue(component);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return m_basePropertyDescriptor.ShouldSerializeValue(component);
            }

            public override void SetValue(object component, object value)
            {
                m_basePropertyDescriptor.SetValue(component, value);
            }
        }

        //#### IEquatable Section Start
        private const int s_initialHashPrime = 3010349;
        private const int s_hashPrimeMultiplier = 9349;

        /// <summary>
        /// Starts from one prime and multiplies by a second prime XORed with each field hash,
        /// wrapping on overflow. Enabled hashes to 1 or 0, so its factor is 9348 when enabled and
        /// 9349 when disabled.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = s_initialHashPrime;
            hash = hash * (s_hashPrimeMultiplier ^ Enabled.GetHashCode());
            hash = hash * (s_hashPrimeMultiplier ^ Mode.GetHashCode());

            return hash;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MetricOutputChannelProperties);
        }

        /// <summary>
        /// A null argument gives false; otherwise both Enabled and Mode must match.
        /// </summary>
        public bool Equals(MetricOutputChannelProperties other)
        {
            bool isEqual = false;
            if (other != null)
            {
                if ((Enabled == other.Enabled) &&
                    (Mode == other.Mode))
                {
                    isEqual = true;
                }
            }

            return isEqual;
        }

        /// <summary>
        /// ReferenceEquals makes two nulls equal. The object cast avoids re-entering this operator,
        /// and a non-null a defers to Equals, which rejects a null b.
        /// </summary>
        public static bool operator ==(MetricOutputChannelProperties a, MetricOutputChannelProperties b)
        {
            // Return true if the fields match:
            bool isEqual = false;
            if (System.Object.ReferenceEquals(a, b))
            {
                isEqual = true;
            }
            else if ((object)a != null)
            {
                isEqual = a.Equals(b);
            }

            return isEqual;
        }

        public static bool operator !=(MetricOutputChannelProperties a, MetricOutputChannelProperties b)
        {
            return !(a == b);
        }
        //#### IEquatable Section End

        #region ICloneable Members

        public MetricOutputChannelProperties Clone()
        {
            // Copies both values into a new instance; neither value is a reference type, so the
            // copy shares nothing with the source.
            MetricOutputChannelProperties copy = new MetricOutputChannelProperties();

            copy.Enabled = Enabled;
            copy.Mode = Mode;

            return copy;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
