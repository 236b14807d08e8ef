/*
 * Adapts a non-generic IEqualityComparer to IEqualityComparer<T> by forwarding both calls.
 * Value-type arguments are boxed on the way, and the members can be reached only through the
 * generic interface.
 */
using System.Collections.Generic;

namespace DordaVio {
    public class EqualityComparer<T> : IEqualityComparer<T> {
        private readonly System.Collections.IEqualityComparer m_comparer;

        public EqualityComparer(System.Collections.IEqualityComparer comparer) {
            m_comparer = comparer;
        }

        #region IEqualityComparer<T> Members

        int System.Collections.Generic.IEqualityComparer<T>.GetHashCode(T obj) {
            return m_comparer.GetHashCode(obj);
        }

        bool System.Collections.Generic.IEqualityComparer<T>.Equals(T x, T y) {
            return m_comparer.Equals(x, y);
        }

        #endregion
    }
}
