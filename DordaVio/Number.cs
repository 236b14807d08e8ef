/*
 * Classifies runtime types as numeric, integer, floating or signed, and compares boxed numbers of
 * mixed types. Every comparison goes through SafeCompare, which first rejects nulls and
 * non-numeric values by returning false. It then picks a strategy: CompareTo when both types
 * match, Int64, UInt64 or BigInteger when both are integers, and otherwise conversion to double
 * with a 1e-5 tolerance. Minimum and maximum values are read by reflection from a type's MinValue
 * and MaxValue fields.
 */
using System;
using System.Numerics;
using System.Reflection;

namespace DordaVio
{
    public static class Number
    {
        #region Number type description methods

        /// <summary>
        /// A null value gives a null type, which matches none of the listed types, so the result is
        /// false.
        /// </summary>
        public static bool IsNumeric(object value)
        {
            return IsNumeric(value?.GetType());
        }

        public static bool IsNumeric(object value, bool allowBoolean)
        {
            return IsNumeric(value?.GetType(), allowBoolean);
        }

        /// <summary>
        /// bool counts as numeric here, while the TypeCode overload leaves out TypeCode.Boolean.
        /// char is in neither list.
        /// </summary>
        public static bool IsNumeric(Type type)
        {
            return (type == typeof(bool) || type == typeof(byte) || type == typeof(sbyte) ||
                    type == typeof(short) || type == typeof(ushort) ||
                    type == typeof(int) || type == typeof(uint) ||
                    type == typeof(long) || type == typeof(ulong) ||
                    type == typeof(float) || type == typeof(double) ||
                    type == typeof(decimal));
        }

        public static bool IsNumeric(TypeCode typeCode)
        {
            return (typeCode == TypeCode.Byte ||
                    typeCode == TypeCode.SByte || typeCode == TypeCode.Int16 ||
                    typeCode == TypeCode.UInt16 || typeCode == TypeCode.Int32 ||
                    typeCode == TypeCode.UInt32 || typeCode == TypeCode.Int64 ||
                    typeCode == TypeCode.UInt64 || typeCode == TypeCode.Single || 
                    typeCode == TypeCode.Double || typeCode == TypeCode.Decimal);
        }

        public static bool IsNumeric(Type type, bool allowBoolean)
        {
            bool isNumeric = allowBoolean ? IsNumeric(type) : type != typeof(bool) && IsNumeric(type);
            return isNumeric;
        }

        public static bool IsInteger(Type type)
        {
            return (type == typeof(byte) || type == typeof(sbyte) ||
                    type == typeof(short) || type == typeof(ushort) ||
                    type == typeof(int) || type == typeof(uint) ||
                    type == typeof(long) || type == typeof(ulong));
        }

        public static bool IsFloatingPoint(Type type)
        {
            return (type == typeof(float) || type == typeof(double) || type == typeof(decimal));
        }

        /// <summary>
        /// float, double and decimal count as signed, so this is true for non-integers as well.
        /// CompareIntegers only calls it after both types have passed IsInteger.
        /// </summary>
        public static bool IsSigned(Type type)
        {
            return (type == typeof(sbyte) || type == typeof(short) ||
                    type == typeof(int) || type == typeof(long) ||
                    type == typeof(float) || type == typeof(double) || type == typeof(decimal));
        }

        public static bool IsUnsigned(Type type)
        {
            return type == typeof(byte) || type == typeof(ushort) || type == typeof(uint) || type == typeof(ulong);
        }

        #endregion

        #region Number comparison methods

        public static bool GreaterThan(object valueToTest, object valueToCompareAgainst)
        {
            return SafeCompare(valueToTest, valueToCompareAgainst, result => result > 0);
        }

        public static bool LessThan(object valueToTest, object valueToCompareAgainst)
        {
            return SafeCompare(valueToTest, valueToCompareAgainst, result => result < 0);
        }

        /// <summary>
        /// Two nulls are equal and a null against a value is not, whereas the other comparisons
        /// return false whenever either side is null.
        /// </summary>
        public static bool Equal(object valueToTest, object valueToCompareAgainst)
        {
            bool isEqual = false;

            if (valueToTest == null && valueToCompareAgainst == null)
                isEqual = true;
            else if (valueToTest != null && valueToCompareAgainst != null)
                isEqual = SafeCompare(valueToTest, valueToCompareAgainst, result => result == 0);

            return isEqual;
        }

        public static bool GreaterThanOrEqual(object valueToTest, object valueToCompareAgainst)
        {
            return SafeCompare(valueToTest, valueToCompareAgainst, result => result >= 0);
        }

        public static bool LessThanOrEqual(object valueToTest, object valueToCompareAgainst)
        {
            return SafeCompare(valueToTest, valueToCompareAgainst, result => result <= 0);
        }

        #endregion

        #region Min/Max methods

        public static object GetMinValue(object value)
        {
            return GetMinValue(value?.GetType());
        }

        /// <summary>
        /// Returns the boxed value of the public static MinValue field. It returns null when the
        /// type is null or has no such field; bool, for instance, has none.
        /// </summary>
        public static object GetMinValue(Type type)
        {
            object minValue = null;
            FieldInfo fieldMin = type?.GetField("MinValue");

            if (fieldMin != null)
                minValue = fieldMin.GetValue(type);

            return minValue;
        }

        public static object GetMaxValue(object value)
        {
            return GetMaxValue(value?.GetType());
        }

        public static object GetMaxValue(Type type)
        {
            object maxValue = null;
            FieldInfo fieldMax = type?.GetField("MaxValue");

            if (fieldMax != null)
                maxValue = fieldMax.GetValue(type);

            return maxValue;
        }

        #endregion

        #region Miscellaneous number methods

        /// <summary>
        /// bool passes IsNumeric, so bools reach the comparers. For example, true against int 1
        /// goes to the double path as 1.0 versus 1.0 and compares equal.
        /// </summary>
        private static bool ValidateValues(object valueToTest, object valueToCompareAgainst)
        {
            bool isValid = true;

            if (valueToTest == null)
                isValid = false;
            else if (valueToCompareAgainst == null)
                isValid = false;
            else if (!IsNumeric(valueToTest) || !IsNumeric(valueToCompareAgainst))
                isValid = false;

            return isValid;
        }

        /// <summary>
        /// Pairs that fail validation give false before the check runs, so GreaterThan(null, 1) and
        /// LessThanOrEqual(null, 1) are both false.
        /// </summary>
        private static bool SafeCompare(object valueToTest, object valueToCompareAgainst, Func<int, bool> equalityCheck)
        {
            bool isValid = false;

            if (ValidateValues(valueToTest, valueToCompareAgainst))
            {
                int compareResult = SafeCompare(valueToTest, valueToCompareAgainst);
                isValid = equalityCheck(compareResult);
            }
            
            return isValid;
        }

        // Comparing numbers gets tricky once you involve integers, so this method tries to make this as robust as possible
        private static int SafeCompare(object valueToTest, object valueToCompareAgainst)
        {
            int result;
            Type typeOfValueToTest = valueToTest.GetType();
            Type typeOfValueToCompareAgainst = valueToCompareAgainst.GetType();

            // We can safely compare if both objects are the same type
            if (typeOfValueToTest == typeOfValueToCompareAgainst)
            {
                // Same-type pairs use the type's own CompareTo, so two doubles are compared
                // exactly, without the tolerance used for mixed types.
                result = StandardCompare(valueToTest, valueToCompareAgainst);
            }
            // If both objects are integers perform special safe compare
            else if (IsInteger(typeOfValueToTest) && IsInteger(typeOfValueToCompareAgainst))
            {
                result = CompareIntegers(valueToTest, typeOfValueToTest, valueToCompareAgainst, typeOfValueToCompareAgainst);
            }
            // In all other cases, we convert the objects as doubles and then compare
            else
            {
                // Every mixed pair with float, double, decimal or bool lands here. For example,
                // int 1 against true becomes 1.0 and 1.0 and gives 0.
                result = CompareConvertedFloatingPoint(Convert.ToDouble(valueToTest), Convert.ToDouble(valueToCompareAgainst));
            }

            return result;
        }

        private static int StandardCompare(object valueToTest, object valueToCompareAgainst)
        {
            return ((IComparable)valueToTest).CompareTo(valueToCompareAgainst);
        }

        /// <summary>
        /// The absolute difference is checked against ±1e-5, not scaled by magnitude. Int 2 against
        /// double 2.000004 gives 0, while 2 against 2.00002 gives -1. A NaN difference fails both
        /// tests and yields 0.
        /// </summary>
        private static int CompareConvertedFloatingPoint(double valueToTest, double valueToCompareAgainst)
        {
            int result = 0;

            double comparisonDone = valueToTest - valueToCompareAgainst;
            if (comparisonDone < -1.0E-005)
                result = -1;
            else if (comparisonDone > 1.0E-005)
                result = 1;

            return result;
        }

        /// <summary>
        /// Int -1 against long 5 are both signed, go through Int64 and give -1. Byte 200 against
        /// uint 7 are both unsigned, go through UInt64 and give 1. Int -1 against uint 1 is a mixed
        /// pair, goes through BigInteger and gives -1, where a UInt64 conversion of -1 would throw.
        /// </summary>
        private static int CompareIntegers(object valueToTest, Type valueToTestType, object valueToCompareAgainst, Type valueToCompareAgainstType)
        {
            int result;

            // For two signed or unsigned objects we can just convert them and compare with IComparable
            if (IsSigned(valueToTestType) && IsSigned(valueToCompareAgainstType))
            {
                result = StandardCompare(Convert.ToInt64(valueToTest), Convert.ToInt64(valueToCompareAgainst));
            }
            else if (IsUnsigned(valueToTestType) && IsUnsigned(valueToCompareAgainstType))
            {
                result = StandardCompare(Convert.ToUInt64(valueToTest), Convert.ToUInt64(valueToCompareAgainst));
            }
            // For a signed and unsigned object we will convert them to BigIntegers for more accurate comparison
            else
            {
                result = ToBigInt(valueToTest, valueToTestType).CompareTo(ToBigInt(valueToCompareAgainst, valueToCompareAgainstType));
            }

            return result;
        }

        /// <summary>
        /// The BigInteger constructor is chosen through reflection from the boxed value's runtime
        /// type. For that reason sbyte, byte, short and ushort are first converted to int.
        /// </summary>
        private static BigInteger ToBigInt(object value, Type valueType)
        {
            if (IsNotSupportedByBigInt(valueType))
                value = Convert.ToInt32(value);

            return (BigInteger)Activator.CreateInstance(typeof(BigInteger), value);
        }

        private static bool IsNotSupportedByBigInt(Type type)
        {
            return ((type == typeof(sbyte)) || (type == typeof(byte)) || (type == typeof(short)) || (type == typeof(ushort)));
        }
        #endregion
    }
}
