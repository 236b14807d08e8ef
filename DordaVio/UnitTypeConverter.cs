using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Xml.XPath;
using DordaVio.Xml;

namespace DordaVio
{
    /// <summary>
    /// Implements a type converter using a <see cref="Quantity"/>.
    /// </summary>
    public class UnitTypeConverter : TypeConverter
    {
        /// <summary>
        /// Defines an instance of the Units Database to reference.
        /// </summary>
        private static readonly UnitsDatabase s_unitsDb = new UnitsDatabase();

        /// <summary>
        /// Defines the quantity of an instance.
        /// </summary>
        private readonly Quantity m_quantity;

        /// <summary>
        /// Defines a hierarchical path elements to a member.
        /// </summary>
        private readonly string[] m_quantityPathElements = null;

        #region Constructor

        /// <summary>
        /// Creates a new instance of <see cref="UnitTypeConverter"/>
        /// </summary>
        /// <param name="quantityMemberName">Related quantity member name, using XPath dotted notation, e.g. "..\InputQuantity".</param>
        public UnitTypeConverter(string quantityMemberName)
        {
            // The path is split on backslashes, not dots, so "..\Group\InputQuantity" gives three
            // elements: the last is the property that holds the quantity description and the ones
            // before it are navigation steps. A null name throws here.
            m_quantityPathElements = quantityMemberName.Split(new string[] { @"\" }, StringSplitOptions.None);
        }

        /// <summary>
        /// Creates a new instance of <see cref="UnitTypeConverter"/>
        /// </summary>
        /// <param name="quantity">Fixed <see cref="Quantity"/> for a converter</param>
        public UnitTypeConverter(Quantity quantity)
        {
            // With this constructor the path elements stay null, so GetQuantity always returns
            // this fixed quantity and never reads the context.
            m_quantity = quantity;
        }

        #endregion

        #region Methods Implementation

        /// <summary>
        /// Method called by framework to check if this type converter supports the <see cref="StandardValuesCollection"/>.
        /// </summary>
        /// <param name="context">A <see cref="ITypeDescriptorContext"/> object than provides object context.</param>
        /// <returns>This implementation will always return <c>true</c>, indicating support for this feature.</returns>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // The list is offered but not exclusive; ConvertFrom still accepts free text when the
            // quantity is UserType.
            return true;
        }

        /// <summary>
        /// Method called by the framework to get the standard values collection.
        /// </summary>
        /// <param name="context">A <see cref="ITypeDescriptorContext"/> object than provides object context.</param>
        /// <returns>Returns a <see cref="StandardValuesCollection"/> of the allowed standard values for the supplied context.</returns>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> standardUnitValues = new List<string>();
            // The quantity is looked up on every call, so the list follows changes to the linked
            // quantity property while the editor is open.
            Quantity quantity = GetQuantity(context);

            foreach (Unit unit in s_unitsDb.Units(quantity))
            {
                standardUnitValues.Add(s_unitsDb.UnitDesc(quantity, unit));
            }

            // Sorting is by description text, so the order shown is alphabetical and not the order
            // the units database returns.
            standardUnitValues.Sort();
            return new StandardValuesCollection(standardUnitValues);
        }

        /// <summary>
        /// Method called by the framework to determine if the type converter can convert from the specified source type.
        /// </summary>
        /// <param name="context">A <see cref="ITypeDescriptorContext"/> object than provides object context.</param>
        /// <param name="sourceType">A <see cref="Type"/> that represents the type you wish to convert from.</param>
        /// <returns><c>true</c> if conversion is valid in this context, <c>false</c> if not.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            // Since the unit standard values support text, this converter supports conversions from string types.
            return (sourceType == typeof(string) || base.CanConvertFrom(context, sourceType));
        }

        /// <summary>
        /// Method called by the framework to determine if the type converter can convert to the specified source type.
        /// </summary>
        /// <param name="context">A <see cref="ITypeDescriptorContext"/> object than provides object context.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you wish to convert to.</param>
        /// <returns><c>true</c> if conversion is valid in this context, <c>false</c> if not.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Since the unit standard values support text, this converter supports conversions to string types.
            return (destinationType == typeof(string) || base.CanConvertTo(context, destinationType));
        }

        /// <summary>
        /// Method called by the framework to convert a value to the type of this converter.
        /// </summary>
        /// <param name="context">A <see cref="ITypeDescriptorContext"/> object than provides object context.</param>
        /// <param name="culture">A <see cref="System.Globalization.CultureInfo"/> object than provides culture context.</param>
        /// <param name="value">The <see cref="object"/> to convert.</param>
        /// <returns>The converted value.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            object returnValue = null;

            // A null value throws here because GetType is called before any null check.
            if ((value.GetType() == typeof(string)))
            {
                // Convert from a string to a unit description
                string textValue = value.ToString();
                Quantity quantity = GetQuantity(context);

                // For UserType any text is accepted as a unit; for every other quantity, text the
                // database does not know gives a null result and not an exception.
                if (quantity != Quantity.UserType)
                {
                    if (s_unitsDb.IsValidUnitDesc(quantity, textValue))
                        returnValue = textValue;
                }
                else
                    returnValue = textValue;
            }
            else
                returnValue = base.ConvertFrom(context, culture, value);

            return returnValue;
        }

        /// <summary>
        /// Method called by the framework to convert the value to the specified destination type.
        /// </summary>
        /// <param name="context">A <see cref="ITypeDescriptorContext"/> object than provides object context.</param>
        /// <param name="culture">A <see cref="System.Globalization.CultureInfo"/> object than provides culture context.</param>
        /// <param name="value">The <see cref="object"/> to convert.</param>
        /// <param name="destinationType">A <see cref="Type"/> that represents the type you wish to convert this object to.</param>
        /// <returns>The converted value.</returns>
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            object returnValue = null;

            if (value != null)
            {  
                if (destinationType == typeof(string))
                {
                    // Convert from a unit description to a string
                    string textValue = value.ToString();
                    Quantity quantity = GetQuantity(context);
                    Quantity unitQuantity = Quantity.UserType;
                    Unit unit = Unit.SI;

                    // The parsed quantity and unit are not used afterwards; the returned text is
                    // always the input string unchanged.
                    if (s_unitsDb.QuantityFromUnitDesc(textValue, out unitQuantity))
                        s_unitsDb.UnitFromUnitDesc(textValue, out unit);

                    returnValue = textValue;
                }
                else
                    returnValue = base.ConvertTo(context, culture, value, destinationType);
            }

            // A null value converts to null for every destination type, including string.
            return returnValue;
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Returns the quantity to be used
        /// </summary>
        /// <param name="context">Type descriptor information about the object.</param>
        /// <returns>The quantity type to be used.</returns>
        private Quantity GetQuantity(ITypeDescriptorContext context)
        {
            // Starts from the fixed quantity, so a path that fails to resolve, or a property not
            // found, falls back to it.
            Quantity quantity = m_quantity;

            // A null context, as when the converter is used outside a property grid, skips the
            // path lookup.
            if (context != null && (m_quantityPathElements != null && m_quantityPathElements.Length > 0))
            {
                // get the instance of the object that we are working with
                object parentObject = context.Instance;
                object quantityInstance = GetQuantityInstance(parentObject);

                // check if we found the instance, if we did then lets see if the property exists
                if (quantityInstance != null)
                {
                    // Only the last path element names the property; the elements before it were
                    // already used to find its owner.
                    PropertyInfo quantityMember = quantityInstance.GetType().GetProperty(m_quantityPathElements[m_quantityPathElements.Length - 1]);

                    if (quantityMember != null)
                    {
                        // obtains the current quantity and primary units
                        string quantityDesc = (string)quantityMember.GetValue(quantityInstance, null);
                        // The property is cast to string, so a quantity property of any other type
                        // throws here. The result of QuantityFromDesc is ignored and the out value
                        // is used as it stands.
                        s_unitsDb.QuantityFromDesc(quantityDesc, out quantity);

                    }
                }
            }

            return quantity;
        }

        /// <summary>
        /// Walks every path element except the last, starting at the edited component, and returns
        /// the object that should own the quantity property, or null if any step fails.
        /// </summary>
        private object GetQuantityInstance(object component)
        {
            object quantityInstance = null;

            // check for component arrays and just grab the first one
            if (component is Array)
            {
                // When several objects are edited at once, only the first one decides the
                // quantity. An array whose element type is a value type fails this cast.
                object[] componentArray = (object[])component;
                component = componentArray[0];
            }

            // With a single element the property is read straight from the component, with no
            // XPath navigation.
            if (m_quantityPathElements.Length > 1)
            {
                XPathReaderWriterFactory factory = XPathReaderWriterFactory.GetFactory(component);
                XPathNavigator navigator = factory.GetNavigator(component);
                bool isInstanceValid = true;

                // check if we need to drill down in the multiple element expression
                for (int i = 0; i < m_quantityPathElements.Length - 1; i++)
                {
                    // XPath notation supports navigating up the parent hierarchy with ..
                    // So we'll move the navigator up one level if we hit .. in the path
                    if (m_quantityPathElements[i] == "..")
                    {
                        // A ".." step at the root, where there is no parent, ends the walk with no
                        // instance rather than staying at the root.
                        if (navigator.MoveToParent())
                            continue;

                        isInstanceValid = false;
                        break;
                    }

                    // create a reader writer around whatever object we are referencing
                    object reader = factory.CreateReaderWriter(navigator);

                    // Names are matched by exact, case-sensitive comparison, and the first match
                    // is used.
                    PropertyInfo[] readerProperties = reader.GetType().GetProperties();
                    PropertyInfo readerProperty = null;

                    foreach (PropertyInfo property in readerProperties)
                    {
                        if (property.Name == m_quantityPathElements[i])
                        {
                            readerProperty = property;
                            break;
                        }
                    }
                    
                    // if the property exists, use that as our new navigator root object
                    if (readerProperty != null)
                    {
                        object propertyValue = readerProperty.GetValue(reader, null);
                        // The navigator is rebuilt on the property value, so the next step starts
                        // from that object.
                        navigator = factory.GetNavigator(propertyValue);
                    }
                    else
                    {
                        // property we are looking for doesn't exist, bail out
                        isInstanceValid = false;
                        break;
                    }
                }

                // if we were able to traverse the full path, then we can create an instance of the reader
                if (isInstanceValid)
                    quantityInstance = factory.CreateReaderWriter(navigator);
            }
            else
                quantityInstance = component;

            return quantityInstance;
        }

        #endregion
    }
}
