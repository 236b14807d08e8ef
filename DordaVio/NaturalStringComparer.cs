/*
 * Orders strings through the Windows StrCmpLogicalW function, which compares runs of digits by
 * number, so "file2" sorts before "file10". A null sorts after every string. Two shared instances
 * exist, and the case-sensitive one breaks the ties that StrCmpLogicalW leaves between strings
 * differing only in case.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace DordaVio {
    public class NaturalStringComparer : IComparer<string> {
        private readonly bool m_isCaseSensitive;

        static class SafeNativeMethods {
            [DllImport("shlwapi.dll",CharSet = CharSet.Unicode)]
            public static extern int StrCmpLogicalW(string psz1, string psz2);
        }

        public static readonly NaturalStringComparer Instance = new NaturalStringComparer(false);
        public static readonly NaturalStringComparer CaseSensitiveInstance = new NaturalStringComparer(true);

        private NaturalStringComparer(bool isCaseSensitive) {
            m_isCaseSensitive = isCaseSensitive;
        }

        #region IComparer<string> Members

        public int Compare(string x, string y) {
            int result;
            if (x == null) {
                if (y == null) {
                    result = 0;
                } else {
                    result = 1;
                }
            } else if (y == null) {
                result = -1;
            } else {
                result = SafeNativeMethods.StrCmpLogicalW(x, y);
                if (m_isCaseSensitive && result == 0) {
                    // The culture-aware comparison is negated, so a tie is ordered opposite to the
                    // culture's usual case order.
                    result = string.Compare(x, y, false);
                    result *= -1;
                }
            }
            return result;
        }

        #endregion
    }
}
