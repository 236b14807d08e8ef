using System.Drawing;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Represents the Properties of a metric.
    /// </summary>
    [System.Serializable]
    [TypeConverter(typeof(PassThroughTypeConverter))]
    public class MetricProperties : ICustomTypeDescriptor, System.IEquatable<MetricProperties>, System.ICloneable
    {
        /// <summary>
        /// This is a inner class that allows the UI to distinguish properties that should be set readonly
        /// given the values of other peoperites. e.g. the ValidationMinimum should only be set if UseValidRanges
        /// is set to true.
        /// all other descriptor handling is passed straight onto the base classes property descriptor.
        /// </summary>
        private class CustomPropertyDescriptor : PropertyDescriptor
        {
            /// <summary>
            /// The base property
            /// </summary>
            [System.NonSerialized]
            private PropertyDescriptor m_basePropertyDescriptor;

            /// <summary>
            /// A copy of the metric properties that can be used to disable read only properties.
            /// </summary>
            [System.NonSerialized]
            private MetricProperties m_metricProperties;

            /// <summary>
            /// Create a new custom property descriptor from the given base property descriptor.
            /// </summary>
            /// <param name="basePropDescriptor">The base property descriptor.</param>
            public CustomPropertyDescriptor(MetricProperties metricProperties, PropertyDescriptor basePropDescriptor)
                : base(basePropDescriptor)
            {
                // Kept so IsReadOnly can read the live Autoscale and UseValidRanges values each
                // time the grid asks.
                m_metricProperties = metricProperties;
                m_basePropertyDescriptor = basePropDescriptor;
            }

            /// <summary>
            /// When overridden in a derived class, gets a value indicating whether this 
            /// <see cref="T:System.ComponentModel.PropertyDescriptor"/> is read-only.
            /// </summary>
            /// <returns>true if the property is read-only; otherwise, false.
            /// </returns>
            /// <exception cref="T:System.InvalidOperationException">
            /// The type of the property is not public and therefore is not descriptible.
            /// </exception>
            public override bool IsReadOnly
            {
                get
                {
                    bool result = false;

                    // The names must match the property names exactly; renaming DisplayMinimum,
                    // DisplayMaximum, ValidValueMinimum or ValidValueMaximum silently removes
                    // their read-only rule.
                    switch (m_basePropertyDescriptor.Name)
                    {
                        case "DisplayMinimum":
                        case "DisplayMaximum":
                            // With autoscale on, the display range is not user-editable.
                            result = m_metricProperties.Autoscale;
                            break;

                        case "ValidValueMaximum":
                        case "ValidValueMinimum":
                            // The valid range is editable only while valid ranges are in use.
                            result = !m_metricProperties.UseValidRanges;
                            break;

                        default:
                            // Every other property keeps the read-only state of its underlying
                            // descriptor.
                            result = m_basePropertyDescriptor.IsReadOnly;
                            break;
                    }

                    return result;
                }
            }

            /// <summary>
            /// When overridden in a derived class, gets the type of the property. 
            /// </summary>
            /// <returns>The converted type of the property.</returns>
            /// <exception cref="T:System.InvalidOperationException">
            /// The type of the property is not public and therefore isn't descriptible.
            /// </exception>
            public override System.Type PropertyType
            {
                get { return m_basePropertyDescriptor.PropertyType; }
            }

            /// <summary>
            /// When overridden in a derived class, gets a value indicating whether resetting the 
            /// component changes its value.
            /// </summary>
            /// <param name="component">The component to test for reset capability.</param>
            /// <returns>
            /// true if resetting the component changes its value; otherwise, false.
            /// </returns>
            /// <exception cref="T:System.InvalidOperationException">
            /// The type of the property is not public and therefore is not descriptible.
            /// </exception>
            public override bool CanResetValue(object component)
            {
                return m_basePropertyDescriptor.CanResetValue(component);
            }

            /// <summary>
            /// When overridden in a derived class, gets the type of the component this property is bound to.
            /// </summary>
            /// <returns>A <see cref="T:System.Type"/> that represents the type of component this property is bound to. 
            /// When the <see cref="M:System.ComponentModel.PropertyDescriptor.GetValue(System.Object)"/> or 
            /// <see cref="M:System.ComponentModel.PropertyDescriptor.SetValue(System.Object,System.Object)"/> 
            /// methods are invoked, the object specified might be an instance of this type.</returns>
            public override System.Type ComponentType
            {
                get { return m_basePropertyDescriptor.ComponentType; }
            }

            /// <summary>
            /// When overridden in a derived class, gets the current value of the property on a component.
            /// </summary>
            /// <param name="component">The component with the property for which to retrieve the value.</param>
            /// <returns>
            /// The value of a property for a given component.
            /// </returns>
            /// <exception cref="T:System.InvalidOperationException">
            /// The type of the property is not public and therefore is not descriptible.
            /// </exception>
            /// <exception cref="T:System.IO.IOException">An I/O error occurred during the operation.
            /// </exception>
            public override object GetValue(object component)
            {
                return m_basePropertyDescriptor.GetValue(component);
            }

            /// <summary>
            /// When overridden in a derived class, resets the value for this property of the component to the default value.
            /// </summary>
            /// <param name="component">The component with the property value that is to be reset to the default value.</param>
            /// <exception cref="T:System.InvalidOperationException">
            /// The type of the property is not public and therefore is not descriptible.
            /// </exception>
            /// <exception cref="T:System.IO.IOException">
            /// An I/O error occurred during the operation.
            /// </exception>
            public override void ResetValue(object component)
            {
                m_basePropertyDescriptor.ResetValue(component);
            }
            /// <summary>
            /// When overridden in a derived class, determines a value indicating whether the value of 
            /// this property needs to be persisted.
            /// </summary>
            /// <param name="component">The component with the property to be examined for persistence.</param>
            /// <returns>
            /// true if the property should be persisted; otherwise, false.
            /// </returns>
            /// <exception cref="T:System.InvalidOperationException">
            /// The type of the property is not public and therefore is not descriptible.
            /// </exception>
            public override bool ShouldSerializeValue(object component)
            {
                return m_basePropertyDescriptor.ShouldSerializeValue(component);
            }

            /// <summary>
            /// When overridden in a derived class, sets the value of the component to a different value.
            /// </summary>
            /// <param name="component">The component with the property value that is to be set.</param>
            /// <param name="value">The new value.</param>
            /// <exception cref="T:System.InvalidOperationException">
            /// The type of the property is not public and therefore is not descriptible.
            /// </exception>
            /// <exception cref="T:System.IO.IOException">
            /// An I/O error occurred during the operation.
            /// </exception>
            public override void SetValue(object component, object value)
            {
                m_basePropertyDescriptor.SetValue(component, value);
            }
        }

        /// <summary>
        /// The collection of properties given the readonly conditions.
        /// </summary>
        [System.NonSerialized]
        private PropertyDescriptorCollection m_customProperties;

        /// <summary>
        /// The used to determine a hasing code. This is the prime numebr used for 
        /// the first hash code digit.
        /// </summary>
        private const int s_initialHashPrime = 1430287;

        /// <summary>
        /// The used to determine a hasing code. This is the prime number used for 
        /// all hash code digits the are not the first.
        /// </summary>
        private const int s_hashPrimeMultiplier = 7302013;

        /// <summary>
        /// Gets or sets the Channel colour.
        /// </summary>
        /// <returns>The colour to represent this metric.</returns>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Color")]
        [Description("Metric color")]
        [TypeConverter(typeof(System.Drawing.ColorConverter))]
        public Color Color { get; set; } = Color.Blue;

        /// <summary>
        /// Gets or sets the display maximum.
        /// </summary>
        /// <returns>Maximum value that will be displayed for this metric.</returns>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Display maximum")]
        [Description("The maximum value that will be displayed for this metric")]
        public double DisplayMaximum { get; set; } = 1000;

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="MetricProperties"/> is autoscale.
        /// </summary>
        /// <returns><c>true</c> if autoscale; otherwise, <c>false</c>.</returns>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Autoscale")]
        [Description("If the metric is autoscaled")]
        public bool Autoscale { get; set; } = true;

        /// <summary>
        /// Gets or sets the minimum value color.
        /// </summary>
        /// <returns>The Color used to represent the minimum value.</returns>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Minimum value color")]
        [Description("The color used for the minimum value")]
        [TypeConverter(typeof(System.Drawing.ColorConverter))]
        public Color MinimumValueColor { get; set; } = Color.Blue;

        /// <summary>
        /// Gets or sets the maximum value color.
        /// </summary>
        /// <returns>The Color used to represent the maximum value.</returns>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Maximum value color")]
        [Description("The color used for the maximum value")]
        [TypeConverter(typeof(System.Drawing.ColorConverter))]
        public Color MaximumValueColor { get; set; } = Color.Red;

        /// <summary>
        /// Gets or sets the decimal places.
        /// </summary>
        /// <returns>The number of decimal places that will be displayed for this metric.</returns>
        [Browsable(true)]
        [Category("Data")]
        [DisplayName("Decimal places")]
        [Description("The number of decimal places that will be displayed for this metric")]
        public int DecimalPlaces { get; set; } = 2;

        /// <summary>
        /// Gets or sets the maximum valid value.
        /// </summary>
        /// <returns>The maximum valid value for this metric.</returns>
        [Browsable(true)]
        [Category("Data")]
        [DisplayName("Valid value maximum")]
        [Description("The maximum valid value")]
        public double ValidValueMaximum { get; set; } = 1000;

        /// <summary>
        /// Initializes a new instance of the <see cref="MetricProperties"/> class.
        /// </summary>
        public MetricProperties()
        {
        }

        /// <summary>
        /// Should the default color be used
        /// </summary>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Use default color")]
        [Description("Should the default color be used")]
        public bool UseDefaultColor { get; set; }

        /// <summary>
        /// Gets or sets the display minimum.
        /// </summary>
        /// <returns>The minimum value that will be displayed for this metric.</returns>
        [Browsable(true)]
        [Category("Appearance")]
        [DisplayName("Display minimum")]
        [Description("The minimum value that will be displayed for this metric")]
        public double DisplayMinimum { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use valid ranges].
        /// </summary>
        /// <returns>Whether to check for valid ranges.</returns>
        [Browsable(true)]
        [Category("Data")]
        [DisplayName("Use valid ranges")]
        [Description("Whether to use valid ranges")]
        public bool UseValidRanges { get; set; }

        /// <summary>
        /// Gets or sets the minimum valid value.
        /// </summary>
        /// <returns>The minimum valid value for this metric.</returns>
        [Browsable(true)]
        [Category("Data")]
        [DisplayName("Valid value minimum")]
        [Description("The minimum valid value")]
        public double ValidValueMinimum { get; set; }

        /// <summary>
        /// Gets the class name, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <returns>
        /// A string representing the name of the Class of this object.
        /// </returns>
        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        /// <summary>
        /// Gets the attributes, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <returns>
        /// The attributes of this object, as an <see cref="AttributeCollection"/>.
        /// </returns>
        public AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        /// <summary>
        /// Gets the name of the component, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <returns>
        /// A string representing the name of this object.
        /// </returns>
        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        /// <summary>
        /// Gets the type converter of this object, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <returns>
        /// A <see cref="TypeConverter"/> that is the converter for this object.
        /// </returns>
        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        /// <summary>
        /// Gets the default event of this object, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <returns>
        /// The default <see cref="EventDescriptor"/> for this object.
        /// </returns>
        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        /// <summary>
        /// Gets the default property of this object, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <returns>
        /// The default <see cref="PropertyDescriptor"/> for this object.
        /// </returns>
        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        /// <summary>
        /// Gets the editor object, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <param name="editorBaseType">Base type of the editor of this object.</param>
        /// <returns>
        /// An object of the given type that is the editor for this object.
        /// </returns>
        public object GetEditor(System.Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        /// <summary>
        /// Gets the events of this object, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        /// <returns>
        /// An <see cref="EventDescriptorCollection"/> containing the events for this object.
        /// </returns>
        public EventDescriptorCollection GetEvents(System.Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        /// <summary>
        /// Gets the events of this object, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <returns>
        /// An <see cref="EventDescriptorCollection"/> containing the events for this object.
        /// </returns>
        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        /// <summary>
        /// Gets a collection of <see cref="CustomPropertyDescriptor"/>s for the given attributes, 
        /// effectively overriding the base property descriptors to alter what options are available
        /// however the UI want's to allow.
        /// </summary>
        /// <returns>
        /// A <see cref="PropertyDescriptorCollection"/> containing the properties for this object.
        /// </returns>
        public PropertyDescriptorCollection GetProperties(System.Attribute[] attributes)
        {
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, attributes, true);
            // Rebuilt on every call because the attribute filter may differ between calls. The
            // result is also cached, so a later parameterless GetProperties call returns this
            // filtered set.
            m_customProperties = new PropertyDescriptorCollection(null);
            foreach (PropertyDescriptor property in properties)
            {
                m_customProperties.Add(new CustomPropertyDescriptor(this, property));
            }
            return m_customProperties;
        }

        /// <summary>
        /// Gets a collection of <see cref="CustomPropertyDescriptor"/>s, 
        /// effectively overriding the base property descriptors to alter what options are available
        /// however the UI want's to allow.
        /// </summary>
        /// <returns>
        /// A <see cref="PropertyDescriptorCollection"/> containing the <see cref="PropertyDescriptor"/>s for this property set.
        /// </returns>
        public PropertyDescriptorCollection GetProperties()
        {
            // Built once and then reused. Since the descriptors hold this instance, they read its
            // current values when the grid refreshes.
            if (m_customProperties == null)
            {
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(this, true);
                m_customProperties = new PropertyDescriptorCollection(null);
                foreach (PropertyDescriptor property in properties)
                {
                    m_customProperties.Add(new CustomPropertyDescriptor(this, property));
                }
            }
            return m_customProperties;
        }

        /// <summary>
        /// Gets the property owner, required to implement <see cref="ICustomTypeDescriptor"/>.
        /// </summary>
        /// <param name="pd">The <see cref="PropertyDescriptor"/> of which to get the owner.</param>
        /// <returns>
        /// An <see cref="object"/> that is the owner of the given property.
        /// </returns>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            // Every descriptor belongs to this object, so the grid edits it directly.
            return this;
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is 
        /// suitable for use in hashing algorithms and data structures like a hash table.
        /// Because MetricProperties overrides <see cref="M:System.Object.Equals(System.Object)"/>, it must also override 
        /// GetHashCode in order to generate the correct hashing code for an MetricProperties 
        /// <see cref="T:System.Object"/>.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // Each field is XORed into the multiplier and then multiplied into the running result.
            // Overflow wraps inside unchecked, so the result changes whenever any field compared
            // in Equals changes.
            int result = s_initialHashPrime;
            unchecked
            {
                result = result * (s_hashPrimeMultiplier ^ this.Color.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.UseDefaultColor.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.DisplayMinimum.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.DisplayMaximum.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.Autoscale.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.MinimumValueColor.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.MaximumValueColor.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.DecimalPlaces.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.UseValidRanges.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.ValidValueMinimum.GetHashCode());
                result = result * (s_hashPrimeMultiplier ^ this.ValidValueMaximum.GetHashCode());
            }
            return result;
        }

        /// <summary>
        /// Determines whether the specified <see cref="MetricProperties"/> object is equal 
        /// to this <see cref="MetricProperties"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare against.</param>
        /// <returns>
        /// <c>true</c> if the specified <see cref="MetricProperties"/> object is equal to this <see cref="MetricProperties"/>; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return Equals(obj as MetricProperties);
        }

        /// <summary>
        /// Determines whether the specified <see cref="MetricProperties"/> object is equal to this <see cref="MetricProperties"/>.
        /// </summary>
        /// <param name="other">The other <see cref="MetricProperties"/>.</param>
        /// <returns><c>true</c> if the specified <see cref="MetricProperties"/> object is equal to this <see cref="MetricProperties"/>;
        /// otherwise, <c>false</c>.</returns>
        public bool Equals(MetricProperties other)
        {
            bool result = false;

            // All eleven settings are compared, which are the same fields used in GetHashCode. Any
            // field added later must be included in both methods and in Clone.
            if (
				other != null &&
                this.Color == other.Color &&
                this.UseDefaultColor == other.UseDefaultColor &&
                this.Autoscale == other.Autoscale &&
                this.DisplayMinimum == other.DisplayMinimum &&
                this.DisplayMaximum == other.DisplayMaximum &&
                this.MinimumValueColor == other.MinimumValueColor &&
                this.MaximumValueColor == other.MaximumValueColor &&
                this.UseValidRanges == other.UseValidRanges &&
                this.DecimalPlaces == other.DecimalPlaces &&
                this.ValidValueMinimum == other.ValidValueMinimum &&
                this.ValidValueMaximum == other.ValidValueMaximum)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Implements the operator ==.
        /// </summary>
        /// <param name="a">Metric properties a.</param>
        /// <param name="b">Metric properties b.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(MetricProperties a, MetricProperties b)
        {
            bool result = false;

            // Covers reference equality and the case where both sides are null. A null left side
            // with a non-null right side gives false.
            if ((object)a == (object)b)
            {
                result = true;
            }
            else if ((object)a != null)
            {
                result = a.Equals(b);
            }

            return result;
        }

        /// <summary>
        /// Implements the operator !=.
        /// </summary>
        /// <param name="a">Metric properties a.</param>
        /// <param name="b">Metric properties b.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(MetricProperties a, MetricProperties b)
        {
            return !(a == b);
        }

        /// <inheritdoc />
        public MetricProperties Clone()
        {
            // Every setting is a value type or a Color, so a member-wise copy fully separates the
            // copy from the original. The cached descriptors are not copied and are rebuilt for
            // the copy on first use.
            var result = new MetricProperties
            {
                Color = Color,
                UseDefaultColor = UseDefaultColor,
                DisplayMinimum = DisplayMinimum,
                DisplayMaximum = DisplayMaximum,
                Autoscale = Autoscale,
                MinimumValueColor = MinimumValueColor,
                MaximumValueColor = MaximumValueColor,
                DecimalPlaces = DecimalPlaces,
                UseValidRanges = UseValidRanges,
                ValidValueMinimum = ValidValueMinimum,
                ValidValueMaximum = ValidValueMaximum,
            };
            return result;
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }
    }
}
