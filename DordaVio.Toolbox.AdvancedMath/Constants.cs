/*
 * ConstantWraper describes where a constant comes from: a named constant looked up automatically,
 * globally or locally ("Outing"), or a literal Value. It also holds a quantity and a unit text.
 * GetConstant turns that choice into a DordaVio.DataAnalysis.Scalar. ConstantTypeConverter fills
 * the Name drop-down from the AdvancedMathManager singleton, choosing the list by the edited
 * wrapper's Constant setting, and ConstantWraperTypeConverter renders the wrapper as a one-line
 * summary. The ICustomTypeDescriptor members forward to TypeDescriptor; the attribute-filtered
 * GetProperties hides Value unless Constant is Value. Setting Quantity replaces the unit text with
 * the quantity's default unit whenever the current text is not a valid unit for it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
 /// <summary>
    /// Return a list of constants to be included in a TypeConverter
    /// </summary>
    class ConstantTypeConverter : TypeConverter
    {
        public ConstantTypeConverter()
        {
        }

        /// <summary>
        /// Returning true makes a property grid offer a drop-down built from GetStandardValues.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // False keeps the list advisory, so a name that is not in the list can still be typed
            // in.
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<string> cNames = new List<string>();
            // Names are read from the shared manager instance on every call, so the drop-down
            // reflects the constants defined at that moment.
            AdvancedMathManager mgr = AdvancedMathManager.GetSingleInstance();

            // context.Instance is the object whose property is being edited; if it is not a
            // ConstantWraper, the list stays empty.
            ConstantWraper cw = context.Instance as ConstantWraper;
            if (cw != null)
            {
                // Automatic lists all ConstantNames, Outing lists LocalConstantNames and Global
                // lists GlobalConstantNames. Value falls to default and yields an empty list,
                // because a literal value has no name.
                switch (cw.Constant)
                {
                    case ConstantWraper.ConstantType.Automatic:
                        foreach (string n in mgr.ConstantNames())
                            cNames.Add(n);
                        break;
                    case ConstantWraper.ConstantType.Outing:
                        foreach (string n in mgr.LocalConstantNames())
                            cNames.Add(n);
                        break;
                    case ConstantWraper.ConstantType.Global:
                        foreach (string n in mgr.GlobalConstantNames())
                            cNames.Add(n);
                        break;
                    default:
                        break;
                }
            }

            // The default string comparer sorts the names, so the drop-down appears in
            // alphabetical order whatever order the manager returns.
            cNames.Sort();
            if (cNames == null)
                return null;

            return new StandardValuesCollection(cNames);
        }
    }

 /// <summary>
    /// Converter for list of constant units
    /// </summary>
    class ConstantWraperTypeConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// The result is always a string, whatever destinationType is. For example, Global with
        /// name "g" gives "Global - g", and Value with 9.81 gives "Value - 9.81". A value that is
        /// not a ConstantWraper gives an empty string.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context,
        System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            string retVal = "";

            ConstantWraper cw = value as ConstantWraper;
            if (cw != null)
            {
                switch (cw.Constant)
                {
                    case ConstantWraper.ConstantType.Automatic:
                    case ConstantWraper.ConstantType.Outing:
                    case ConstantWraper.ConstantType.Global:
                        retVal = string.Format("{0} - {1}", cw.Constant.ToString(), cw.ConstantName);
                        break;
                    case ConstantWraper.ConstantType.Value:
                        retVal = string.Format("{0} - {1}", cw.Constant.ToString(), cw.Value);
                        break;
                    default:
                        break;
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// This converter provides the collapsed summary text and lets a property grid expand the
    /// wrapper into its child properties.
    /// </summary>
    [TypeConverter(typeof(ConstantWraperTypeConverter))]
    [Serializable()]
    public class ConstantWraper : ICustomTypeDescriptor, ICloneable
    {
        /// <summary>
        /// The numbering starts at 1; m_constantType is initialised to Automatic, so a new wrapper
        /// starts with a named, automatically resolved constant.
        /// </summary>
        public enum ConstantType
        {
            Automatic = 1, 
            Global = 2,
            Outing = 3, 
            Value = 4
        }

        [Browsable(true)]
        [DisplayName("Constant Type")]
        [Description("Enter the type of constant to use")]
        public ConstantType Constant
        {
            get { return m_constantType; }
            set { m_constantType = value; }
        }

        /// <summary>
        /// The Name drop-down comes from ConstantTypeConverter, which offers the names that match
        /// the current Constant type.
        /// </summary>
        [TypeConverter(typeof(ConstantTypeConverter))]
        [Browsable(true)]
        [DisplayName("Name")]
        public string ConstantName
        {
            get { return m_constantName; }
            set { m_constantName = value; }
        }

        /// <summary>
        /// Hidden from the grid; code that owns the wrapper sets the quantity, and the setter keeps
        /// Unit consistent with it.
        /// </summary>
        [Browsable(false)]
        public DordaVio.Quantity Quantity
        {
            get { return m_qty; }
            set
            {
                // Nothing happens when the same quantity is assigned again, so a unit the user has
                // chosen is kept.
                if (m_qty != value)
                {
                    m_qty = value;

                    DordaVio.UnitsDatabase u = new DordaVio.UnitsDatabase();
                    DordaVio.Unit unit;
                    // m_qty is assigned first so that validation uses the new quantity. If the
                    // unit text cannot be parsed, or names a unit that does not belong to the new
                    // quantity, it is replaced by the description of that quantity's default unit.
                    if ((!u.UnitFromUnitDesc(m_unit, out unit)) || (!u.IsValidUnit(m_qty, unit)))
                    {
                        DordaVio.Unit defUnit = u.DefaultUnit(m_qty);
                        m_unit = u.UnitDesc(m_qty, defUnit);
                    }
                }
            }
        }

        [TypeConverter(typeof(ConstantUnitTypeConverter))]
        [Browsable(true)]
        public string Unit
        {
            get { return m_unit; }
            set { m_unit = value; }
        }

        [Browsable(true)]
        public double Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        /// <summary>
        /// Returns null when the unit text cannot be parsed into a unit, or when the constant type
        /// matches no case.
        /// </summary>
        public DordaVio.DataAnalysis.Scalar GetConstant()
        {
            DordaVio.Unit unit;
            DordaVio.DataAnalysis.Scalar sc = null;

            DordaVio.UnitsDatabase u = new DordaVio.UnitsDatabase();
            if (u.UnitFromUnitDesc(m_unit, out unit))
            {
                switch (m_constantType)
                {
                    // Named constants are looked up by m_constantName in the source that matches
                    // the type. Each one is passed to Convert with the stored quantity, the parsed
                    // unit and DordaVio.Unit.SI, so the name must exist in that source.
                    case ConstantType.Automatic:
                        sc = DordaVio.DataAnalysis.Constant.GetConstant(m_constantName).Convert(m_qty, unit, DordaVio.Unit.SI);
                        break;
                    case ConstantType.Global:
                        sc = DordaVio.DataAnalysis.Constant.GetGlobalConstant(m_constantName).Convert(m_qty, unit, DordaVio.Unit.SI);
                        break;
                    case ConstantType.Outing:
                        sc = DordaVio.DataAnalysis.Constant.GetLocalConstant(m_constantName).Convert(m_qty, unit, DordaVio.Unit.SI);
                        break;
                    case ConstantType.Value:
                        // A literal value is built directly from m_value, the quantity and the
                        // parsed unit, without a lookup.
                        sc = DordaVio.DataAnalysis.Scalar.Constant(m_value, m_qty, unit);
                        break;
                    default:
                        break;
                }
            }

            return sc;
        }

    #region ICustomTypeDescriptor Members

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
        /// Not serialized, because it is rebuilt on every filtered GetProperties call and only
        /// holds the last result.
        /// </summary>
        [NonSerialized()]
        protected PropertyDescriptorCollection m_properties;

        /// <summary>
        /// The grid calls this overload, so it decides which rows are visible. The Value descriptor
        /// is kept only when Constant is Value. For example, with Constant set to Global, readOnly
        /// becomes false and Value is skipped, while Constant, Name and Unit stay.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            PropertyDescriptorCollection baseProps = TypeDescriptor.GetProperties(this, attributes, true);
            m_properties = new PropertyDescriptorCollection(null);

            bool readOnly = true;
            if (Constant != ConstantType.Value)
                readOnly = false;

            foreach (PropertyDescriptor propDescriptor in baseProps)
            {
                if ((propDescriptor.Name != "Value") || (readOnly))
                    m_properties.Add(propDescriptor);
            }

            return m_properties;
        }

        /// <summary>
        /// This overload applies no filtering and returns every browsable-independent reflected
        /// property, including Value.
        /// </summary>
        public PropertyDescriptorCollection GetProperties()
        {
            return TypeDescriptor.GetProperties(this, true);
        }

        private DordaVio.Quantity m_qty;
        private double m_value;
        private string m_constantName = "";
        private string m_unit = "";
        private ConstantType m_constantType = ConstantType.Automatic;

        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

    #endregion

        /// <summary>
        /// All five data fields are copied directly; m_qty is assigned without the Quantity setter,
        /// so the unit text is not re-validated. m_properties is left unset because it is rebuilt
        /// on demand.
        /// </summary>
        public ConstantWraper Clone()
        {
            ConstantWraper newWraper = new ConstantWraper();
            newWraper.m_constantName = m_constantName;
            newWraper.m_constantType = m_constantType;
            newWraper.m_qty = m_qty;
            newWraper.m_unit = m_unit;
            newWraper.m_value = m_value;

            return newWraper;
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            return Clone();
        }

    #endregion
}
}
