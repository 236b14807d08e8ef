using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace DordaVio
{
    /// <summary>
    /// Defines a central database for unit conversions and lookups.
    /// </summary>
    public class UnitsDatabase
    {
        /// <summary>
        /// Gets the shared instance of the units database.
        /// </summary>
        public static UnitsDatabase Instance => s_instance;

        #region [ Conversion Methods ]

        /// <summary>
        /// Converts <paramref name="startValue"/> from <paramref name="startUnit"/> to <paramref name="endUnit"/>.
        /// </summary>
        /// <param name="startValue">Initial value to convert.</param>
        /// <param name="quantity">Unit quantity of <paramref name="startValue"/>.</param>
        /// <param name="startUnit">Unit of <paramref name="startValue"/>.</param>
        /// <param name="endUnit">Unit to convert <paramref name="startValue"/> into.</param>
        public double Convert(double startValue, Quantity quantity, Unit startUnit, Unit endUnit)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));
            if (!IsValidUnit(quantity, startUnit))
                throw new ArgumentOutOfRangeException(nameof(startUnit));
            if (!IsValidUnit(quantity, endUnit))
                throw new ArgumentOutOfRangeException(nameof(endUnit));

            // Unit.Default (-1) passes IsValidUnit but cannot be used as an index, so it is
            // replaced with the region default unit before the lookup.
            ConvertFromDefault(quantity, ref startUnit);
            ConvertFromDefault(quantity, ref endUnit);

            var units = s_quantitiesToUnitAbbreviations[(int)quantity];
            var from = units[(int)startUnit];
            var to = units[(int)endUnit];

            // The value is first turned into the SI-preferred unit and then into the target unit.
            // For example, with gain 0.5 and offset 10, an input of 4 gives a base of 12; a target
            // with gain 2 and offset 0 then gives 6.
            var baseValue = (startValue * from.Gain) + from.Offset;

            return (baseValue - to.Offset) / to.Gain;
        }

        /// <summary>
        /// Gets the gain between the given <paramref name="quantity"/>'s <paramref name="startUnit"/> and <paramref name="endUnit"/>.
        /// </summary>
        /// <param name="quantity">Unit quantity.</param>
        /// <param name="startUnit">Unit to convert from.</param>
        /// <param name="endUnit">Unit to convert to.</param>
        /// <remarks>
        /// The <see cref="Gain"/> required to convert <paramref name="quantity"/> from <paramref name="startUnit"/>
        /// to <paramref name="endUnit"/> (excludes offset considerations) is: <c>gain = start_gain / end_gain</c>.
        /// </remarks>
        public double Gain(Quantity quantity, Unit startUnit, Unit endUnit)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));
            if (!IsValidUnit(quantity, startUnit))
                throw new ArgumentOutOfRangeException(nameof(startUnit));
            if (!IsValidUnit(quantity, endUnit))
                throw new ArgumentOutOfRangeException(nameof(endUnit));

            ConvertFromDefault(quantity, ref startUnit);
            ConvertFromDefault(quantity, ref endUnit);

            var units = s_quantitiesToUnitAbbreviations[(int)quantity];
            var from = units[(int)startUnit];
            var to = units[(int)endUnit];

            // This ratio is the multiplier only. For units that have an offset, a full conversion
            // also needs Offset.
            return (from.Gain / to.Gain);
        }

        /// <summary>
        /// Gets the offset between the given <paramref name="quantity"/>'s <paramref name="startUnit"/> and <paramref name="endUnit"/>.
        /// </summary>
        /// <param name="quantity">Unit quantity.</param>
        /// <param name="startUnit">Unit to convert from.</param>
        /// <param name="endUnit">Unit to convert to.</param>
        /// <remarks>
        /// The <see cref="Offset"/> required to convert <paramref name="quantity"/> from <paramref name="startUnit"/>
        /// to <paramref name="endUnit"/> is: <c>offset = (from_offset - to_offset) / end_gain</c>.  See also
        /// <see cref="Gain"/> method to get initial gain, prior to offset, for a given conversion from one <paramref name="quantity"/> unit
        /// to the next.
        /// </remarks>
        public double Offset(Quantity quantity, Unit startUnit, Unit endUnit)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));
            if (!IsValidUnit(quantity, startUnit))
                throw new ArgumentOutOfRangeException(nameof(startUnit));
            if (!IsValidUnit(quantity, endUnit))
                throw new ArgumentOutOfRangeException(nameof(endUnit));

            ConvertFromDefault(quantity, ref startUnit);
            ConvertFromDefault(quantity, ref endUnit);

            var units = s_quantitiesToUnitAbbreviations[(int)quantity];
            var from = units[(int)startUnit];
            var to = units[(int)endUnit];

            // Convert(x) equals x*Gain + Offset for the same pair of units.
            return (from.Offset - to.Offset) / to.Gain;
        }

        #endregion

        #region [ Lookup Methods ]

        /// <summary>
        /// Gets array of all unit quantities.
        /// </summary>
        /// <returns>Array of supported unit quantities.</returns>
        public Quantity[] Quantities()
        {
            // Enum.GetValues also returns values that have no QuantityAttribute; for those,
            // QuantityDesc fails with a null reference.
            return (Quantity[])Enum.GetValues(typeof(Quantity));
        }

        /// <summary>
        /// Gets array of all units supported by specified <paramref name="quantity"/>.
        /// </summary>
        /// <param name="quantity"><see cref="Quantity"/> to query.</param>
        /// <returns>Array of units supported by specified <paramref name="quantity"/>.</returns>
        public Unit[] Units(Quantity quantity)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));

            // Values with no unit defined are left as 0 in the returned array, which is the shared
            // table itself, so callers that change it affect every later lookup.
            return s_quantitiesToUnits[(int)quantity];
        }

        /// <summary>
        /// Gets a string description of input <paramref name="quantity"/>.
        /// </summary>
        /// <param name="quantity">Quantity to investigate.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="quantity"/> is out of valid range.</exception>
        public string QuantityDesc(Quantity quantity)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));

            return s_quantities[(int)quantity].Description;
        }

        /// <summary>
        /// Gets a string description of the <paramref name="unit"/> for the input <paramref name="quantity"/>.
        /// </summary>
        /// <param name="quantity">Quantity to investigate.</param>
        /// <param name="unit">Unit to investigate.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="quantity"/> or <paramref name="unit"/> are out of valid
        /// range for the input <paramref name="quantity"/>.</exception>
        public string UnitDesc(Quantity quantity, Unit unit)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));
            if (!IsValidUnit(quantity, unit))
                throw new ArgumentOutOfRangeException(nameof(unit));

            ConvertFromDefault(quantity, ref unit);
            return s_quantitiesToUnitAbbreviations[(int)quantity][(int)unit].Description;
        }

        /// <summary>
        /// Gets a string abbreviation of the <paramref name="unit"/> for the input <paramref name="quantity"/>.
        /// </summary>
        /// <param name="quantity">Quantity to investigate.</param>
        /// <param name="unit">Unit to investigate.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="quantity"/> or <paramref name="unit"/> are out of valid
        /// range for the input <paramref name="quantity"/>.</exception>
        public string UnitAbbr(Quantity quantity, Unit unit)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));
            if (!IsValidUnit(quantity, unit))
                throw new ArgumentOutOfRangeException(nameof(unit));

            ConvertFromDefault(quantity, ref unit);
            return s_quantitiesToUnitAbbreviations[(int)quantity][(int)unit].Abbreviation;
        }

        /// <summary>
        /// Gets the default unit for the specified quantity.
        /// </summary>
        /// <param name="quantity">Quantity to investigate.</param>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="quantity"/> is out of valid
        /// range for the input <paramref name="quantity"/>.</exception>
        public Unit DefaultUnit(Quantity quantity)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));

            // The scheme is chosen once, from the region active when the type is first used, and
            // does not follow later culture changes.
            return s_defaultUnitSchemes[(int)quantity, s_defaultScheme];
        }

        /// <summary>
        /// Looks up <see cref="Quantity"/> given unit <paramref name="description"/>.
        /// </summary>
        /// <param name="description">Unit description to lookup.</param>
        /// <param name="quantity">Related <see cref="Quantity"/> value.</param>
        /// <returns><c>true</c> if quantity is found, otherwise <c>false</c>; <see cref="Quantity.UserType"/> is used
        /// for <paramref name="quantity"/> when not found.</returns>
        public bool QuantityFromUnitDesc(string description, out Quantity quantity)
        {
            bool retVal = false;

            // Lookups are exact and case-sensitive. When two units share a description, the one
            // indexed last wins.
            if (!string.IsNullOrEmpty(description) && s_descToUnit.TryGetValue(description, out UnitAttribute unit))
            {
                // Return related Quantity
                quantity = unit.Quantity;
                retVal = true;
            }
            else
            {
                quantity = Quantity.UserType;
            }

            return retVal;
        }

        /// <summary>
        /// Looks up <see cref="Unit"/> given unit <paramref name="description"/>.
        /// </summary>
        /// <param name="description">Unit description to lookup.</param>
        /// <param name="unit">Related <see cref="Unit"/> value.</param>
        /// <returns><c>true</c> if unit is found, otherwise <c>false</c>; <see cref="Unit.SI"/> is used
        /// for <paramref name="unit"/> when not found.</returns>
        public bool UnitFromUnitDesc(string description, out Unit unit)
        {
            bool retVal = false;

            if (!string.IsNullOrEmpty(description) && s_descToUnit.TryGetValue(description, out UnitAttribute unitAttr))
            {
                // Return related Unit
                unit = unitAttr.Unit;
                retVal = true;
            }
            else
            {
                unit = Unit.SI;
            }

            return retVal;
        }

        /// <summary>
        /// Looks up <see cref="Quantity"/> given unit <paramref name="abbreviation"/>.
        /// </summary>
        /// <param name="abbreviation">Unit abbreviation to lookup.</param>
        /// <param name="quantity">Related <see cref="Quantity"/> value.</param>
        /// <returns><c>true</c> if quantity is found, otherwise <c>false</c>; <see cref="Quantity.UserType"/> is used
        /// for <paramref name="quantity"/> when not found.</returns>
        public bool QuantityFromUnitAbbr(string abbreviation, out Quantity quantity)
        {
            bool retVal = false;

            if (!string.IsNullOrEmpty(abbreviation) && s_abbrToUnit.TryGetValue(abbreviation, out UnitAttribute unit))
            {
                // Return related Quantity
                quantity = unit.Quantity;
                retVal = true;
            }
            else
            {
                quantity = Quantity.UserType;
            }

            return retVal;
        }

        /// <summary>
        /// Looks up <see cref="Unit"/> given unit <paramref name="abbreviation"/>.
        /// </summary>
        /// <param name="abbreviation">Unit abbreviation to lookup.</param>
        /// <param name="unit">Related <see cref="Unit"/> value.</param>
        /// <returns><c>true</c> if unit is found, otherwise <c>false</c>; <see cref="Unit.SI"/> is used
        /// for <paramref name="unit"/> when not found.</returns>
        public bool UnitFromUnitAbbr(string abbreviation, out Unit unit)
        {
            bool retVal = false;

            if (!string.IsNullOrEmpty(abbreviation) && s_abbrToUnit.TryGetValue(abbreviation, out UnitAttribute unitAttr))
            {
                // Return related Unit
                unit = unitAttr.Unit;
                retVal = true;
            }
            else
            {
                unit = Unit.SI;
            }

            return retVal;
        }

        /// <summary>
        /// Looks up <see cref="Quantity"/> given <paramref name="description"/>.
        /// </summary>
        /// <param name="description">Quantity description.</param>
        /// <param name="quantity">Related <see cref="Quantity"/> value.</param>
        /// <returns><c>true</c> if quantity is found, otherwise <c>false</c>; <see cref="Quantity.UserType"/> is used
        /// for <paramref name="quantity"/> when not found.</returns>
        public bool QuantityFromDesc(string description, out Quantity quantity)
        {
            quantity = Quantity.UserType;
            // TryGetValue sets quantity to default(Quantity) on a miss, which replaces the
            // UserType set just before; UserType is kept only for null or empty input.
            return !string.IsNullOrEmpty(description) && s_descToQuantity.TryGetValue(description, out quantity);
        }

        #endregion

        #region [ Validation Methods ]

        /// <summary>
        /// Validates <paramref name="quantity"/>.
        /// </summary>
        /// <param name="quantity"><see cref="Quantity"/> to validate.</param>
        /// <returns>True if quantity is valid, false otherwise.</returns>
        public bool IsValidQuantity(Quantity quantity)
        {
            // Holes in a non-consecutive enum pass this test even though their s_quantities slot
            // is null.
            return (int)quantity >= 0 && (int)quantity < s_quantities.Length;
        }

        /// <summary>
        /// Validates <paramref name="unit"/> is valid for input <paramref name="quantity"/>.
        /// </summary>
        /// <param name="quantity">Quantity to be tested for unit validity.</param>
        /// <param name="unit">Unit to validate.</param>
        /// <returns><c>true</c> if <paramref name="unit"/> is valid, false otherwise.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="quantity"/> is out of valid range.</exception>
        /// <remarks>
        /// A <paramref name="unit"/> value of -1 is also accepted; it stands for the default unit of the
        /// <paramref name="quantity"/>.
        /// </remarks>
        public bool IsValidUnit(Quantity quantity, Unit unit)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));

            // -1 (Unit.Default) is accepted here and must go through ConvertFromDefault before it
            // is used as an array index.
            return (int)unit >= -1 && (int)unit < s_quantitiesToUnits[(int)quantity].Length;
        }

        /// <summary>
        /// Validates unit description for given <paramref name="quantity"/>.
        /// </summary>
        /// <param name="quantity">Unit quantity.</param>
        /// <param name="unitDesc">String unit description to validate.</param>
        /// <returns><c>true</c> if unit description is valid for quantity, false otherwise.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="quantity"/> is out of valid range.</exception>
        public bool IsValidUnitDesc(Quantity quantity, string unitDesc)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));

            bool retVal = false;

            for (int i = 0; i < s_quantitiesToUnitAbbreviations[(int)quantity].Length; i++)
            {
                // Slots for unit values that belong to other quantities are null, so the loop can
                // fail with a null reference where this quantity's units are not consecutive.
                if (s_quantitiesToUnitAbbreviations[(int)quantity][i].Description == unitDesc)
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Validates unit abbreviation for given <paramref name="quantity"/>.
        /// </summary>
        /// <param name="quantity">Unit quantity.</param>
        /// <param name="unitAbbr">String unit abbreviation to validate.</param>
        /// <returns><c>true</c> if unit abbreviation is valid for quantity, false otherwise.</returns>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="quantity"/> is out of valid range.</exception>
        public bool IsValidUnitAbbr(Quantity quantity, string unitAbbr)
        {
            if (!IsValidQuantity(quantity))
                throw new ArgumentOutOfRangeException(nameof(quantity));

            bool retVal = false;

            for (int i = 0; i < s_quantitiesToUnitAbbreviations[(int)quantity].Length; i++)
            {
                if (s_quantitiesToUnitAbbreviations[(int)quantity][i].Abbreviation == unitAbbr)
                {
                    retVal = true;
                    break;
                }
            }

            return retVal;
        }

        #endregion

        #region [ Static ]

        // Static Fields

        // Array of all supported quantities, indexed per quantity enum value
        private static QuantityAttribute[] s_quantities;

        // Quantity lookup by description, using description as key and quantity enum value as value
        private static Dictionary<string, Quantity> s_descToQuantity;

        // Unit lookups by unit description and by unit abbreviation
        private static Dictionary<string, UnitAttribute> s_descToUnit;
        private static Dictionary<string, UnitAttribute> s_abbrToUnit;

        // Quantities to units lookup table, where units are same as returned in <see cref="Units"/>
        private static UnitAttribute[][] s_quantitiesToUnitAbbreviations;
        private static Unit[][] s_quantitiesToUnits;

        // Defines default unit scheme (0 = SI, 1 = US Conventional)
        private static readonly int s_defaultScheme = RegionInfo.CurrentRegion.IsMetric ? 0 : 1;

        // Defines default units per quantity for [quantity, scheme] (i.e., default unit 0 = SI, 1 = US Conventional)
        private static Unit[,] s_defaultUnitSchemes;

        // Defines a local instance of the shared units database
        private static readonly UnitsDatabase s_instance;

        // Static Constructor
        static UnitsDatabase()
        {
            // The instance is created before the tables are filled. Its constructor must not use
            // the static tables, because they are still null at that point.
            s_instance = new UnitsDatabase();

            // Attach all quantities and associated units
            AddQuantities();
            AddUnits();
        }

        // Static Methods

        private static void AddQuantities()
        {
            // Get defined quantities
            Type type = typeof(Quantity);
            Array quantities = Enum.GetValues(type);
            int maxValue = 0;

            // Find highest enumeration value
            foreach (object value in quantities)
            {
                int intValue = (int)value;

                if (intValue > maxValue)
                    maxValue = intValue;
            }

            // Allocate array to contain based on highest value defined, so we support instances where enumerations are not strictly consequetive, e.g., 0, 66, 92, etc.
            s_quantities = new QuantityAttribute[maxValue + 1];

            // Allocate dictionary for storing quantity lookup by description
            s_descToQuantity = new Dictionary<string, Quantity>();

            // Allocate 2-dimentional array for storing user defined default units ([quantity, scheme])
            s_defaultUnitSchemes = new Unit[maxValue + 1, 2];

            // Add all defined quantities to lookup table
            foreach (object value in quantities)
            {
                int intValue = (int)value;
                string name = Enum.GetName(type, intValue);
                FieldInfo field = type.GetField(name);
                QuantityAttribute[] attributes = (QuantityAttribute[])field.GetCustomAttributes(typeof(QuantityAttribute), false);

                if (attributes.Length > 0)
                {
                    s_quantities[intValue] = attributes[0];
                    s_descToQuantity[attributes[0].Description] = (Quantity)Enum.ToObject(type, intValue);
                    s_defaultUnitSchemes[intValue, 0] = attributes[0].DefaultSI;
                    s_defaultUnitSchemes[intValue, 1] = attributes[0].DefaultUS;
                }
            }
        }

        private static void AddUnits()
        {
            // Allocate dictionary for storing quantities to unit abbreviations lookup table
            s_descToUnit = new Dictionary<string, UnitAttribute>();
            s_abbrToUnit = new Dictionary<string, UnitAttribute>();

            // Create temporary lists to be used to track all units associated with each quantity
            List<UnitAttribute>[] quantitiesToUnits = new List<UnitAttribute>[s_quantities.Length];

            for (int i = 0; i < quantitiesToUnits.Length; i++)
            {
                quantitiesToUnits[i] = new List<UnitAttribute>();
            }

            // Get defined units
            Type type = typeof(Unit);
            string[] names = Enum.GetNames(type);

            foreach (string name in names)
            {
                object value = Enum.Parse(type, name);
                FieldInfo field = type.GetField(name);
                UnitAttribute[] attributes = (UnitAttribute[])field.GetCustomAttributes(typeof(UnitAttribute), false);

                if (attributes.Length > 0)
                {
                    // Add unit to lookup tables
                    AddUnit(value, attributes[0]);

                    // Get quantity unit belongs to and add it to related unit tracker
                    quantitiesToUnits[(int)attributes[0].Quantity].Add(attributes[0]);
                }
            }

            // Allocate quantities to units lookup tables, sorting units per quantity ordered by unit value
            s_quantitiesToUnitAbbreviations = new UnitAttribute[s_quantities.Length][];
            s_quantitiesToUnits = new Unit[s_quantities.Length][];

            for (int i = 0; i < s_quantities.Length; i++)
            {
                List<UnitAttribute> unitList = quantitiesToUnits[i];
                
                // Sort units by enumeration value
                unitList.Sort(AttributeCompare);

                // Find max unit value to help establish sequential array of units
                int maxValue = 0;

                // Find maximum value in list
                foreach (UnitAttribute attribute in unitList)
                {
                    int intValue = (int)attribute.Unit;

                    if (intValue > maxValue)
                        maxValue = intValue;
                }

                // Allocate unit arrays with max value in list
                UnitAttribute[] unitAttribs = new UnitAttribute[maxValue + 1];
                Unit[] units = new Unit[maxValue + 1];

                // Add units to lists
                foreach (UnitAttribute attribute in unitList)
                {
                    int intValue = (int)attribute.Unit;

                    unitAttribs[intValue] = attribute;
                    units[intValue] = attribute.Unit;
                }

                // Add arrays to lookup tables
                s_quantitiesToUnitAbbreviations[i] = unitAttribs;
                s_quantitiesToUnits[i] = units;
            }
        }

        private static int AttributeCompare(UnitAttribute a, UnitAttribute b)
        {
            int retVal;

            if ((int)a.Unit < (int)b.Unit)
            {
                retVal = -1;
            }
            else if ((int)a.Unit > (int)b.Unit)
            {
                retVal = 1;
            }
            else
            {
                retVal = 0;
            }

            return retVal;
        }

        private static void AddUnit(object unitValue, UnitAttribute attribute)
        {
            // The enum value is written back onto the shared attribute instance, so later lookups
            // by description or abbreviation can return the Unit.
            attribute.Unit = (Unit)Enum.ToObject(typeof(Unit), unitValue);

            // Add unit to unit lookup table
            s_descToUnit[attribute.Description] = attribute;
            // Duplicate abbreviations overwrite each other silently; the last enum name in
            // GetNames order wins.
            s_abbrToUnit[attribute.Abbreviation] = attribute;
        }

        private static void ConvertFromDefault(Quantity quantity, ref Unit unit)
        {
            // Only Unit.Default is replaced; any other value is left as given.
            if (unit == Unit.Default)
                unit = s_defaultUnitSchemes[(int)quantity, s_defaultScheme];
        }

        #endregion
    }
}
