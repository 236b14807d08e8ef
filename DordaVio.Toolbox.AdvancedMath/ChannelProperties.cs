/*
 * Holds the display settings of one channel (color, autoscale flag, display range and decimal
 * places) and describes itself to property-browsing UI through ICustomTypeDescriptor. Each
 * descriptor query is forwarded to TypeDescriptor with noCustomTypeDesc set to true, so the
 * standard reflection-based answer comes back instead of a call into this class again. Property
 * descriptors are wrapped in CustomPropertyDescriptor, whose only change is to report Min and Max
 * as read-only while Autoscale is on. Value equality, the hash code and cloning all cover the same
 * five properties, so adding a property means updating all three.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Represents properties of a Pi Channel.
    /// </summary>
    [Serializable()]
    [TypeConverter(typeof(PassThroughTypeConverter))]
    [Category("Channel Properties")]
    public class ChannelProperties : ICustomTypeDescriptor, IEquatable<ChannelProperties>, ICloneable
    {
        #region ctor
        /// <summary>
        /// Defaults: autoscaled, range 0 to 1000, two decimal places, blue. Since Autoscale starts
        /// true, Min and Max start read-only in a property grid.
        /// </summary>
        public ChannelProperties()
        {
            Autoscale = true;
            Min = 0;
            Max = 1000;
            DecimalPlaces = 2;
            Color = System.Drawing.Color.Blue;
        }
        #endregion //ctor

        #region Properties

        /// <summary>
        /// Channel color.
        /// </summary>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Color")]
        [Description("Channel color")]
        [TypeConverter(typeof(System.Drawing.ColorConverter))]
        public System.Drawing.Color Color
        {
            get;
            set;
        }

        /// <summary>
        /// If the channel is autoscaled.
        /// </summary>
        [Browsable(true)]
        [Category("Plot")]
        [DisplayName("Autoscale")]
        [Description("If the channel is autoscaled")]
        public bool Autoscale
        {
            get;
            set;
        }

        /// <summary>
        /// The minimum value that will be displayed for this channel.
        /// </summary>
        [Browsable(true)]
        [Category("Plot")]
        [DisplayName("Display minimum")]
        [Description("The minimum value that will be displayed for this channel")]
        public Double Min
        {
            get;
            set;
        }

        /// <summary>
        /// The maximum value that will be displayed for this channel.
        /// </summary>
        [Browsable(true)]
        [Category("Plot")]
        [DisplayName("Display maximum")]
        [Description("The maximum value that will be displayed for this channel")]
        public Double Max
        {
            get;
            set;
        }

        /// <summary>
        /// The number of decimal places that will be displayed for this channel.
        /// </summary>
        [Browsable(true)]
        [Category("Data")]
        [DisplayName("Decimal places")]
        [Description("The number of decimal places that will be displayed for this channel")]
        public int DecimalPlaces
        {
            get;
            set;
        }

        #endregion //Properties

        #region ICustomTypeDescriptor Members

        /// <summary>
        /// The true argument tells TypeDescriptor to skip this object's custom descriptor; passing
        /// false would call back into these methods and recurse. The forwarding methods below
        /// follow the same pattern.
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
        /// Cache of wrapped descriptors. NonSerialized keeps it out of the serialized state, so
        /// after deserialization it is null and the parameterless GetProperties rebuilds it.
        /// </summary>
        [NonSerialized]
        private PropertyDescriptorCollection m_customProperties;

        /// <summary>
        /// Rebuilds the wrapped collection on every call, filtered by the given attributes, and
        /// overwrites the cache that the parameterless overload reuses.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection baseProps = TypeDescriptor.GetProperties(this, attributes, true);
            m_customProperties = new PropertyDescriptorCollection(null);

            foreach (PropertyDescriptor baseProp in baseProps)
            {
                m_customProperties.Add(new CustomPropertyDescriptor(this, baseProp));
            }
            return m_customProperties;
        }// GetProperties

        /// <summary>
        /// Builds the wrapped collection only on the first call; later calls return the cache,
        /// which may be the filtered set left by the other overload.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            if (m_customProperties == null)
            {
                PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(this, true);
                m_customProperties = new PropertyDescriptorCollection(null);

                foreach (PropertyDescriptor pd in pdc)
                {
                    m_customProperties.Add(new CustomPropertyDescriptor(this, pd));
                }
            }
            return m_customProperties;
        }

        /// <summary>
        /// PropertyDescriptor that delegates everything to the wrapped base descriptor except
        /// IsReadOnly.
        /// </summary>
        private class CustomPropertyDescriptor : PropertyDescriptor
        {
            /// <summary>
            /// The base constructor copies the name and attributes, so the grid shows the same
            /// display name, category and description as the original property.
            /// </summary>
            public CustomPropertyDescriptor(ChannelProperties channelProperties, PropertyDescriptor basePropDescriptor)
                :base(basePropDescriptor)
            {
                m_channelProperties = channelProperties;
                m_basePropertyDescriptor = basePropDescriptor;
            }
            [NonSerialized]
            private PropertyDescriptor m_basePropertyDescriptor;
            [NonSerialized]
            private ChannelProperties m_channelProperties;

            /// <summary>
            /// Min and Max follow the owning instance's Autoscale value, read fresh on each query:
            /// with Autoscale true, Min reports read-only, and after Autoscale is set to false the
            /// next query reports it editable. Every other property keeps the base descriptor's
            /// answer.
            /// </summary>
            public override bool IsReadOnly
            {
                get
                {
                    bool readOnly = false;

                    string name = m_basePropertyDescriptor.Name;
                    if ( name == nameof(ChannelProperties.Min) ||
                       name == nameof(ChannelProperties.Max))
                    {
                        if (m_channelProperties.Autoscale)
                        {
                            readOnly = true;
                        }
                        else
                        {
                            readOnly = false;
                        }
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

            public override bool CanResetValue(Object component)
            {
                return m_basePropertyDescriptor.CanResetValue(component);
            }
            public override Type ComponentType
            {
                get { return m_basePropertyDescriptor.ComponentType; }
            }
            /// <summary>
            /// Gets and sets act on the component passed in, not on the captured ChannelProperties
            /// instance.
            /// </summary>
            public override object GetValue(Object component)
            {
                return m_basePropertyDescriptor.GetValue(component);
            }
            public override void ResetValue(Object component)
            {
                m_basePropertyDescriptor.ResetValue(component);
            }
            public override bool ShouldSerializeValue(Object component)
            {
                return m_basePropertyDescriptor.ShouldSerializeValue(component);
            }
            public override void SetValue(Object component, object value)
            {
                m_basePropertyDescriptor.SetValue(component, value);
            }
        }// CustomPropertyDescriptor

        /// <summary>
        /// Every descriptor's value lives on this object, so the owner is always this.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }


        #endregion //ICustomTypeDescriptor

        #region Equality comparison

        /// <summary>
        /// Combines the same five fields that Equals compares, so equal instances give equal
        /// hashes. Each step multiplies the running value by the multiplier XORed with one field's
        /// hash; the products overflow and wrap silently because C# arithmetic is unchecked by
        /// default.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = s_initialHashPrime;

            hash *= s_hashPrimeMultiplier ^ this.Autoscale.GetHashCode();
            hash *= s_hashPrimeMultiplier ^ this.Color.GetHashCode();
            hash *= s_hashPrimeMultiplier ^ this.DecimalPlaces.GetHashCode();
            hash *= s_hashPrimeMultiplier ^ this.Max.GetHashCode();
            hash *= s_hashPrimeMultiplier ^ this.Min.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Any argument that is not a ChannelProperties becomes null through as and so compares
        /// unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ChannelProperties);
        }

        /// <summary>
        /// Equal only when other is non-null and all five properties match; Color is compared with
        /// Color's own == operator.
        /// </summary>
        public bool Equals(ChannelProperties other)
        {
            bool value = false;

            if (other != null && this.Autoscale == other.Autoscale && this.Color == other.Color &&
                    this.DecimalPlaces == other.DecimalPlaces && this.Max == other.Max &&
                    this.Min == other.Min)
            {
                value = true;
            }

            return value;
        }

        /// <summary>
        /// Both null or the same reference gives true; a null left side with a non-null right side
        /// gives false; otherwise Equals decides, and it returns false for a null right side.
        /// </summary>
        public static bool operator ==(ChannelProperties a, ChannelProperties b)
        {
            bool compareResult = false;
            if (ReferenceEquals(a, b))
            {
                compareResult = true;
            }
            else if (!ReferenceEquals(a, null))
            {
                compareResult = a.Equals(b);
            }
            return compareResult;
        }

        public static bool operator !=(ChannelProperties a, ChannelProperties b)
        {
            return !(a == b);
        }

        #endregion //Equality comparison

        #region Cloning

        /// <summary>
        /// Copies the five properties into a new instance; the descriptor cache is not copied and
        /// is rebuilt on demand.
        /// </summary>
        public ChannelProperties Clone()
        {
            ChannelProperties clone = new ChannelProperties()
            {
                Autoscale = this.Autoscale,
                Color = this.Color,
                DecimalPlaces = this.DecimalPlaces,
                Max = this.Max,
                Min = this.Min
            };

            return clone;
        }

        /// <summary>
        /// Explicit ICloneable implementation that returns the typed clone as object.
        /// </summary>
        object ICloneable.Clone()
        {
            return Clone();
        }
        #endregion //Cloning

        #region Constants
        /// <summary>
        /// Seed and multiplier used by GetHashCode.
        /// </summary>
        private const int s_initialHashPrime = 1430287;
        private const int s_hashPrimeMultiplier = 7302013;
        #endregion //Constants
    }
}
