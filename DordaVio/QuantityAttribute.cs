using System;

namespace DordaVio
{
    // This attribute is applied to quantities to provide proper unit type defaults
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    public class QuantityAttribute : Attribute
    {
        #region Constructors

        // Constructs a new QuantityAttribute
        public QuantityAttribute(string description, Unit defaultSI, Unit defaultUS)
        {
            // Gives the quantity's description and its default units for SI and US display.
            Description = description;
            DefaultSI = defaultSI;
            DefaultUS = defaultUS;
        }
        #endregion

        #region Properties

        // Gets description of quantity attribute.
        public string Description
        {
            get;
            private set;
        }

        // Gets default SI units of quantity.
        public Unit DefaultSI
        {
            get;
            private set;
        }

        // Gets default US units of quantity.
        public Unit DefaultUS
        {
            get;
            private set;
        }
        #endregion
    }
}
