/*
 * EventSetProperties holds an event set's display Color, which defaults to RoyalBlue, and its
 * Priority, for editing in a property grid. PassThroughTypeConverter shows it as an expandable row
 * with blank summary text. Both GetProperties overloads wrap each reflected descriptor in
 * CustomPropertyDescriptor, which forwards every call to the wrapped descriptor. Equality, hashing
 * and Clone all use exactly Color and Priority, so a clone compares equal to its source.
 */
using System;
using System.Drawing;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Display settings of an event set
    /// </summary>
    [TypeConverter(typeof(PassThroughTypeConverter))]
    [Serializable()]
    public class EventSetProperties : ICustomTypeDescriptor, IEquatable<EventSetProperties>, ICloneable
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        public EventSetProperties() 
        {
        }
        
        /// <summary>
        /// Get or sets the color to use for the node
        /// </summary>
        [Browsable(true)]
        [CategoryAttribute("Appearance")]
        [DisplayName("Color")]
        [Description("Event color")]
        [TypeConverterAttribute(typeof(System.Drawing.ColorConverter))]
        public Color Color { get; set; } = Color.RoyalBlue;

        /// <summary>
        /// Get or sets the priority of this event
        /// </summary>
        [Browsable(true)]
        [CategoryAttribute("Appearance")]
        [DisplayName("Priority")]
        [Description("The priority of the event")]
        public int Priority { get; set; }

        /// <summary>
        /// Every TypeDescriptor call here passes true for noCustomTypeDesc. TypeDescriptor
        /// therefore reflects the class itself instead of calling back into this
        /// ICustomTypeDescriptor implementation, which would recurse.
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
        /// Cached wrapped descriptors. The field is not serialized, so after deserialization it is
        /// null and the parameterless GetProperties rebuilds it.
        /// </summary>
        [NonSerialized()]
        private PropertyDescriptorCollection m_customProperties;

        /// <summary>
        /// Always rebuilds, because the attribute filter can differ between calls. The result also
        /// replaces the cache that the parameterless overload returns later.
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
        /// Builds the unfiltered set once and then returns the same collection until a filtered
        /// call overwrites it.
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
        /// Each override delegates to the wrapped descriptor. base(basePropDescriptor) copies its
        /// name and attributes, so rows look and behave like plain reflected properties.
        /// </summary>
        class CustomPropertyDescriptor : PropertyDescriptor
        {
            [NonSerialized()]
            private EventSetProperties m_eventSetProperties; // the class instance
            [NonSerialized()]
            private PropertyDescriptor m_basePropertyDescriptor; // the base property descriptor

            public CustomPropertyDescriptor(EventSetProperties eventSetProperties,
                PropertyDescriptor basePropDescriptor)
                : base(basePropDescriptor)
            {
                m_eventSetProperties = eventSetProperties;
                m_basePropertyDescriptor = basePropDescriptor;
            }

            public override Type ComponentType
            {
                get { return m_basePropertyDescriptor.ComponentType; }
            }

            public override bool IsReadOnly
            {
                get { return m_basePropertyDescriptor.IsReadOnly; }
            }

            public override Type PropertyType
            {
                get { return m_basePropertyDescriptor.PropertyType; }
            }

            public override bool CanResetValue(object component)
            {
                return m_basePropertyDescriptor.CanResetValue(component);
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
        private const int s_initialHashPrime = 1430287;
        private const int s_hashPrimeMultiplier = 7302013;

        /// <summary>
        /// The hash starts from one prime and multiplies by a second prime XORed with each field's
        /// hash, in Color-then-Priority order. Arithmetic wraps on overflow in the default
        /// unchecked context. Equal Color and Priority always give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = s_initialHashPrime;
            hash = hash * (s_hashPrimeMultiplier ^ Color.GetHashCode());
            hash = hash * (s_hashPrimeMultiplier ^ Priority.GetHashCode());

            return hash;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EventSetProperties);
        }

        /// <summary>
        /// A null argument gives false. Color is compared with System.Drawing.Color equality, which
        /// also compares the colour's name and known-colour state, so RoyalBlue and an ARGB colour
        /// with the same components are not equal.
        /// </summary>
        public bool Equals(EventSetProperties other)
        {
            bool isEqual = false;
            if (other != null)
            {
                if ((Color == other.Color) &&
                    (Priority == other.Priority))
                {
                    isEqual = true;
                }
            }

            return isEqual;
        }

        /// <summary>
        /// ReferenceEquals handles the case where both are null (true) and the same instance.
        /// Casting to object avoids calling this operator recursively. A null a with a non-null b
        /// gives false, and a null b reaches Equals, which returns false.
        /// </summary>
        public static bool operator ==(EventSetProperties a, EventSetProperties b)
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

        public static bool operator !=(EventSetProperties a, EventSetProperties b)
        {
            return !(a == b);
        }
        //#### IEquatable Section End

        #region ICloneable Members

        public EventSetProperties Clone()
        {
            // A new instance is built and both values are copied; Color is a struct and Priority
            // an int, so the copy shares no state with the source.
            EventSetProperties copy = new EventSetProperties();

            copy.Color = Color;
            copy.Priority = Priority;

            return copy;
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

        #endregion
    }
}
