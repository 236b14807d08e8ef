using System;
using System.ComponentModel;
using System.Diagnostics;

namespace DordaVio
{
    /// <summary>
    /// Defines attribute that specifies unit type, description and abbreviation for an enumerated unit.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    [DebuggerDisplay("{Quantity} {Description} ({Abbreviation})")]
    public class UnitAttribute : Attribute
    {
        private Quantity m_quantity;
        private string m_description;
        private string m_abbreviation;
        private double m_gain;
        private double m_offset;
        /// <summary>
        /// Unit is set by UnitsDatabase when it indexes the unit enum, so it holds the default
        /// value until the database type is first used.
        /// </summary>
        private Unit m_unit;

        /// <summary>
        /// Creates a new instance of <see cref="UnitAttribute"/>.
        /// </summary>
        /// <param name="quantity">Unit quantity.</param>
        /// <param name="description">Unit description.</param>
        /// <param name="gain">Unit gain relative to SI-preferred unit.</param>
        /// <param name="abbreviation">Unit abbreviation.</param>
        public UnitAttribute(Quantity quantity, string description, double gain, string abbreviation) : this(quantity, description, gain, 0.0, abbreviation)
        {
        }

        /// <summary>
        /// Creates a new instance of <see cref="UnitAttribute"/>.
        /// </summary>
        /// <param name="quantity">Unit quantity.</param>
        /// <param name="description">Unit description.</param>
        /// <param name="gain">Unit gain relative to SI-preferred unit.</param>
        /// <param name="offset">Unit offset relative to SI-preferred unit.</param>
        /// <param name="abbreviation">Unit abbreviation.</param>
        public UnitAttribute(Quantity quantity, string description, double gain, double offset, string abbreviation)
        {
            m_quantity = quantity;
            m_description = description;
            m_abbreviation = abbreviation;
            m_gain = gain;
            m_offset = offset;
        }

        /// <summary>
        /// Creates a new instance of <see cref="UnitAttribute"/> assuming gain is 1.0 and offset is 0.0.
        /// </summary>
        /// <param name="quantity">Unit quantity.</param>
        /// <param name="description">Unit description.</param>
        /// <param name="abbreviation">Unit abbreviation.</param>
        public UnitAttribute(Quantity quantity, string description, string abbreviation) : this(quantity, description, 1.0, 0.0, abbreviation)
        {
        }

        /// <summary>
        /// Gets or sets unit quantity.
        /// </summary>
        public Quantity Quantity
        {
            get => m_quantity;
            set => m_quantity = value;
        }

        /// <summary>
        /// Gets or sets unit description.
        /// </summary>
        public string Description
        {
            get => m_description;
            set => m_description = value;
        }

        /// <summary>
        /// Gets or sets unit abbreviation.
        /// </summary>
        public string Abbreviation
        {
            get => m_abbreviation;
            set => m_abbreviation = value;
        }

        /// <summary>
        /// Gets or sets unit gain relative to SI-preferred unit.
        /// </summary>
        public double Gain
        {
            get => m_gain;
            set => m_gain = value;
        }

        /// <summary>
        /// Gets or sets unit offset relative to SI-preferred unit.
        /// </summary>
        public double Offset
        {
            get => m_offset;
            set => m_offset = value;
        }

        internal Unit Unit
        {
            get => m_unit;
            set => m_unit = value;
        }
    }

    /// <summary>
    /// Represents a  <see cref="PropertyDescriptor"/> that is bound to a  <see cref="Unit"/> attribute
    /// defining specific unit values used by a property.
    /// </summary>
    public class UnitPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of <see cref="UnitPropertyDescriptor"/> given the associated
        /// <paramref name="property"/>, and custom attributes defined for the property.
        /// </summary>
        /// <param name="property">Property underlieing this descriptor.</param>
        /// <param name="quantityMemberName">Member name of <see cref="Quantity"/> property used for unit selection.</param>
        public UnitPropertyDescriptor(System.Reflection.PropertyInfo property, string quantityMemberName)
            : base(property.Name, Attribute.GetCustomAttributes(property, true))
        {
            m_converter = new UnitTypeConverter(quantityMemberName);
            m_property = property;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="UnitPropertyDescriptor"/> given the associated
        /// <paramref name="property"/>, <paramref name="quantity"/> and custom attributes defined for the property.
        /// </summary>
        /// <param name="property">Property underlieing this descriptor.</param>
        /// <param name="quantity">Quantity value to use for unit selection.</param>
        public UnitPropertyDescriptor(System.Reflection.PropertyInfo property, Quantity quantity)
            : base(property.Name, Attribute.GetCustomAttributes(property, true))
        {
            m_converter = new UnitTypeConverter(quantity);
            m_property = property;
        }

        /// <summary>
        /// Returns whether resetting an object changes its value.
        /// </summary>
        /// <param name="component">The component to test for reset capability.</param>
        /// <returns>true if resetting the component changes its value; otherwise, false.</returns>
        public override bool CanResetValue(object component)
        {
            // Any value that does not resolve to the default unit for its quantity counts as
            // resettable, including values whose description is not known.
            var retVal = true;
            var unitsValue = GetValue(component);

            if (unitsValue is object)
            {
                Quantity quantity = Quantity.UserType;
                Unit unit = Unit.SI;

                // The value's string form is treated as a unit description, such as the
                // Description of a UnitAttribute. Both the quantity and the unit must resolve
                // before it can be compared with the default.
                if (s_unitsDb.QuantityFromUnitDesc(unitsValue.ToString(), out quantity))
                {
                    if (s_unitsDb.UnitFromUnitDesc(unitsValue.ToString(), out unit))
                    {
                        // The default unit depends on the current region: SI when the region uses
                        // the metric system, US Conventional otherwise.
                        if (unit == s_unitsDb.DefaultUnit(quantity))
                        {
                            retVal = false;
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the name of the category to which the member belongs, as specified in the <see cref="CategoryAttribute"/>.
        /// </summary>
        public override string Category
        {
            // Overridden to return default "Data" category
            get { return "Data"; }
        }

        /// <summary>
        /// Gets the type of the component this property is bound to.
        /// </summary>
        public override Type ComponentType
        {
            get { return m_property.DeclaringType; }
        }

        /// <summary>
        /// Gets a <see cref="TypeConverter"/> to convert the type of the property.
        /// </summary>
        public override TypeConverter Converter
        {
            get { return m_converter; }
        }

        /// <summary>
        /// Gets the current value of the property on a component.
        /// </summary>
        /// <param name="component">The component to test for reset capability.</param>
        /// <returns>The value of a property for a given component.</returns>
        public override object GetValue(object component)
        {
            return m_property.GetValue(component, null);
        }

        /// <summary>
        /// Gets whether this property is read-only.
        /// </summary>
        public override bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the type of the property.
        /// </summary>
        public override Type PropertyType
        {
            get { return m_property.PropertyType; }
        }

        /// <summary>
        /// Resets the value for this property of the component to the default value.
        /// </summary>
        /// <param name="component">The component to reset the default value.</param>
        public override void ResetValue(object component)
        {
        }

        /// <summary>
        /// Sets the value of the component to a different value.
        /// </summary>
        /// <param name="component">The component with the property value that is to be set.</param>
        /// <param name="value">The new value.</param>
        public override void SetValue(object component, object value)
        {
            m_property.SetValue(component, value, null);
        }

        /// <summary>
        /// Determines a value indicating whether the value of this property needs to be persisted.
        /// </summary>
        /// <param name="component">The component with the property to be examined for persistence.</param>
        /// <returns>true if the property should be persisted; otherwise, false.</returns>
        public override bool ShouldSerializeValue(object component)
        {
            // A value is persisted whenever it differs from the region default unit, so default
            // units are left out of serialized output.
            return CanResetValue(component);
        }

        // Defines local instance of unitsDb
        private static readonly UnitsDatabase s_unitsDb = new UnitsDatabase();

        // Defines the current property instance for the this descriptor
        private readonly System.Reflection.PropertyInfo m_property;

        // Defines the associated type converter for the unit type
        private readonly UnitTypeConverter m_converter;
    }
}
