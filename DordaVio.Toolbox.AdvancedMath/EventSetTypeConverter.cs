/*
 * Offers the event set names from AdvancedMathManager.EventSetNames as a drop-down for a string
 * property. Because the list is not exclusive, a name that is not in it can still be typed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Type converter for a list of EventSets
    /// </summary>
    internal class EventSetTypeConverter : StringConverter
    {
        public EventSetTypeConverter()
            : base()
        {
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            AdvancedMathManager mgr = AdvancedMathManager.GetSingleInstance();
            // The manager is queried on every call and its order is kept, without sorting. A null
            // list means no standard values are offered.
            List<string> eventSetNames = mgr.EventSetNames();

            if (eventSetNames == null)
                return null;

            return new StandardValuesCollection(eventSetNames);
        }
    }
}
