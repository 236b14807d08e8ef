/*
 * Supplies the drop-down list of unit descriptions for a string property whose owning object is a
 * ConstantWraper. The list is rebuilt on every request from a new UnitsDatabase, filtered by that
 * wrapper's Quantity.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal class ConstantUnitTypeConverter : StringConverter
    {
        public ConstantUnitTypeConverter()
            : base()
        {

        }

        public override bool GetStandardValuesSupported(System.ComponentModel.ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(System.ComponentModel.ITypeDescriptorContext context)
        {
            // Returning false makes the list suggestions only, so typed text that matches no unit
            // is still accepted.
            return false;
        }

        public override System.ComponentModel.TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
        {
            List<string> availableUnits = new List<string>();

            // When the property belongs to any other type of object, the cast gives null and the
            // returned list is empty.
            ConstantWraper wrapper = (context.Instance as ConstantWraper);

            if (wrapper != null)
            {
                DordaVio.UnitsDatabase db = new UnitsDatabase();
                foreach (var item in db.Units(wrapper.Quantity))
                {
                    // Each entry is the description text from UnitDesc, so the property receives
                    // that text rather than the unit item itself.
                    availableUnits.Add(db.UnitDesc(wrapper.Quantity, item));
                }
            }

            return availableUnits == null ? null : new System.ComponentModel.TypeConverter.StandardValuesCollection(availableUnits);
        }
    }
}
