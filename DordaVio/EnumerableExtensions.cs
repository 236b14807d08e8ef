using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace DordaVio {
    public static class EnumerableExtensions {
        /// <summary>
        /// Searchs through the enumerable for the first instance of the specified value.
        /// This is kind of like Array.IndexOf, but for ** all enumerables **, not just arrays.
        /// </summary>
        /// <typeparam name="T">The type of the value being searched for</typeparam>
        /// <param name="enumerable">The IEnumerable to search within</param>
        /// <param name="value">The value to search for</param>
        /// <returns>The index of the first item in the enumerable matching the provided value, or -1 if it was not found.</returns>
        public static int IndexOf<T>(this IEnumerable<T> enumerable,T value) {
            if(enumerable==null) {
                throw new ArgumentNullException("enumerable");
            }
            int index = 0;
            bool found = false;
            // The default comparer uses IEquatable<T> when T implements it and handles null, so a
            // null value finds the first null item.
            IEqualityComparer<T> comparer = System.Collections.Generic.EqualityComparer<T>.Default;
            // Enumeration stops at the first match; with no match the whole sequence is consumed.
            // Example: {5, 7, 7} searched for 7 returns 1.
            foreach(T current in enumerable) {
                if(comparer.Equals(current,value)) {
                    found = true;
                    break;
                }
                index += 1;
            }
            if(!found) {
                return -1;
            }
            return index;
        }
        [Obsolete("please use Linq Select instead.")]
        public static IEnumerable<TTransformed> Transform<TOriginal,TTransformed>(this IEnumerable<TOriginal> sourceItems,Func<TOriginal,TTransformed> transformFunction) {
            if(transformFunction==null) {
                throw new ArgumentNullException("transformFunction");
            }
            // Only transformFunction is checked here; a null sourceItems is rejected by Select.
            // The function runs only when the result is enumerated.
            return sourceItems.Select<TOriginal,TTransformed>(transformFunction);
        }
        /// <summary>
        /// Returns the zero-based index of the first item the predicate accepts, or -1, including
        /// for an empty sequence.
        /// </summary>
        public static int Find<T>(this IEnumerable<T> sourceItems,Predicate<T> match) {
            if(sourceItems==null) {
                throw new ArgumentNullException("sourceItems");
            }
            if(match==null) {
                throw new ArgumentNullException("match");
            }
            int index = 0;
            bool found = false;
            foreach(T item in sourceItems) {
                if(match(item)) {
                    found = true;
                    break;
                }
                index += 1;
            }
            if(!found) {
                return -1;
            }
            return index;
        }
        /// <summary>
        /// Reads at most one item, and a null element still counts as present.
        /// </summary>
        public static bool Any(this IEnumerable sourceItems) {
            if(sourceItems==null) {
                throw new ArgumentNullException("sourceItems");
            }
            bool any = false;
            foreach(object item in sourceItems) {
                any = true;
                break;
            }
            return any;
        }
    }
}
