/*
 * Property objects for editing advanced math constants. One offers the constant names of a given
 * constant type, and the other offers the unit descriptions of a given quantity. Each keeps its
 * type or quantity from construction and passes it on when it makes a new instance with a chosen
 * name or unit.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    public class ConstantNameProperty
    {
        ConstantWraper.ConstantType m_constantType;
        public ConstantNameProperty(ConstantWraper.ConstantType type)
        {
            m_constantType = type;
        }

        public string Name { get; set; }
        /// <summary>
        /// Get the constant names.
        /// </summary>
        /// <returns>The sorted constant names for the constant type.</returns>
        internal List<string> GetNames()
        {
            List<string> names = new List<string>();

            AdvancedMathManager manager = AdvancedMathManager.GetSingleInstance();

            // Automatic reads ConstantNames, Outing reads LocalConstantNames and Global reads
            // GlobalConstantNames from the manager; any other value leaves the list empty.
            switch(m_constantType)
            {
                case ConstantWraper.ConstantType.Automatic:
                    foreach (string name in manager.ConstantNames())
                    {
                        names.Add(name);
                    }
                    break;
                case ConstantWraper.ConstantType.Outing:
                    foreach (string name in manager.LocalConstantNames())
                    {
                        names.Add(name);
                    }
                    break;
                case ConstantWraper.ConstantType.Global:
                    foreach (string name in manager.GlobalConstantNames())
                    {
                        names.Add(name);
                    }
                    break;
            }
            // Sorted with the default string comparer, whatever order the manager returned.
            names.Sort();

            return names;
        }

        /// <summary>
        /// Returns a new object with the same constant type; this instance's Name is left
        /// unchanged.
        /// </summary>
        internal ConstantNameProperty GenerateNewNameProperty(string name)
        {
            ConstantNameProperty property = new ConstantNameProperty(m_constantType);
            property.Name = name;

            return property;
        }

    }

    public class ConstantUnitProperty
    {
        DordaVio.Quantity m_quantity;
        public ConstantUnitProperty(DordaVio.Quantity quantity)
        {
            m_quantity = quantity;
        }

        [Browsable(true)]
        public string Unit { get; set; }

        //returns an empty string to indicate default
        public override string ToString()
        {
            return string.Empty;
        }

        /// <summary>
        /// Created once for the type and shared by all instances.
        /// </summary>
        static DordaVio.UnitsDatabase s_db = new DordaVio.UnitsDatabase();
        internal List<string> GetUnitTypes()
        {

            List<string> unitTypes = new List<string>();

            // Descriptions follow the database's unit order and, unlike GetNames, are not sorted.
            foreach (DordaVio.Unit unit in s_db.Units(m_quantity))
            {
                unitTypes.Add(s_db.UnitDesc(m_quantity, unit));
            }

            return unitTypes;
        }

        internal ConstantUnitProperty GenerateNewUnitProperty(string unit)
        {
            ConstantUnitProperty property = new ConstantUnitProperty(m_quantity);
            property.Unit = unit;

            return property;

        }

    }


}
