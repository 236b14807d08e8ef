using System;
using System.Reflection;

namespace DordaVio {
    public static class EnumAttributeHelper {
        /// <summary>
        /// Returns a list of the attributes of type <typeparamref name="T"/> 
        /// of an enum field with the value of the enum as the index.
        /// </summary>
        public static T[] GetAttributes<T>(Type enumType) {
            // build the result array
            var values = Enum.GetValues(enumType);

            // The array is sized by the largest value, so sparse enums leave gaps. Values are cast
            // to int, so negative values throw on indexing and non-int enums fail the cast.
            int max = 0;
            foreach (var v in values) {
                int i = (int)v;
                if (i > max) {
                    max = i;
                }
            }
            T[] result = new T[max + 1];

            // populate the array.
            foreach (var v in values) {
                int i = (int)v;
                var name = Enum.GetName(enumType, i);
                var info = enumType.GetField(name);
                var attributes = info.GetCustomAttributes(typeof(T), false) as T[];
                // Values with no attribute of type T, or missing from the enum, keep default(T).
                // Duplicate values get the attribute of whichever name GetName returns.
                if (attributes.Length > 0) {
                    result[i] = attributes[0];
                }
            }
            return result;
        }
    }
}
