/*
 * Gives managed code indexed, enumerable and bulk-copy access to native doubles through
 * IValueArray. The constructor reads the bounds of dimension 1 and locks the data once. The
 * indexer, both enumerators and CopyToArray then all read through the pointer obtained there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration.Native;

namespace DordaVio.Toolbox.Integration
{
    /// <summary>
    /// Read-only view of the doubles in a native one-dimensional SAFEARRAY. The array stays locked
    /// while the view lives, so its data cannot be freed or moved; disposing unlocks it and drops
    /// the pointers, and the array itself is not freed here.
    /// </summary>
    internal class TbxValueArray : IValueArray, IEnumerable, IEnumerable<double>, IDisposable
    {
        private IntPtr m_ptrValues;
        private unsafe double* m_pValues;
        /// <summary>
        /// Stays 0 when the bounds or the lock cannot be obtained, so the indexer then rejects
        /// every index.
        /// </summary>
        private int m_nCount;

        internal unsafe TbxValueArray(IntPtr ptrValues)
        {
            m_ptrValues = ptrValues;

            int nLBound = 0;
            int nUBound = 0;

            if(SafeArray.GetLBound(m_ptrValues, 1, ref nLBound) == (uint)HRESULT.S_OK &&
               SafeArray.GetUBound(m_ptrValues, 1, ref nUBound) == (uint)HRESULT.S_OK)
            {
                // Inclusive bounds: LBound 1 and UBound 10 give 10 elements. Indexing stays
                // zero-based whatever the lower bound, because it offsets from the start of the
                // data.
                m_nCount = nUBound - nLBound + 1;

                void* pData = null;

                if(SafeArray.AccessData(m_ptrValues, ref pData) ==(uint)HRESULT.S_OK)
                {
                    m_pValues = (double*)pData;
                }
                else
                {
                    m_nCount = 0;
                }
            }
        }

        public unsafe void Dispose()
        {
            // Unlocks only if AccessData succeeded; the null check also makes a repeated Dispose
            // skip the unlock.
            if(m_pValues != null)
            {
                SafeArray.UnaccessData(m_ptrValues);
                m_pValues = null;
            }

            m_ptrValues = IntPtr.Zero;
            GC.SuppressFinalize(this);
        }

        ~TbxValueArray()
        {
            Dispose();
        }

        void IValueArray.CopyToBuffer(IntPtr buffer, int startIndex, int endIndex)
        {

        }

        /// <summary>
        /// Copies count doubles starting sourceIndex elements into the locked data. For example,
        /// sourceIndex 2, destinationIndex 0 and count 3 fill destination[0..2] with elements 2, 3
        /// and 4.
        /// </summary>
        unsafe void IValueArray.CopyToArray(double[] destination, int sourceIndex,
            int destinationIndex, int count)
        {
            Marshal.Copy(new IntPtr((void*)(m_pValues + sourceIndex)),
                destination, destinationIndex, count);
        }

        /// <summary>
        /// Points into the locked array and is only meaningful until Dispose.
        /// </summary>
        internal unsafe double* RawValues
        {
            get { return m_pValues; }
        }

        public int Count
        {
            get { return m_nCount; }
        }

        public unsafe double this[int nIndex]
        {
            get
            {
                if(nIndex >= 0 && nIndex < m_nCount)
                {
                    return m_pValues[nIndex];
                }

                throw new IndexOutOfRangeException();
            }
            set
            {

            }
        }

        /// <summary>
        /// Each element goes through the range-checked indexer; an empty or unlocked array yields
        /// nothing.
        /// </summary>
        IEnumerator<double> IEnumerable<double>.GetEnumerator()
        {
            for(int nIndex = 0; nIndex < Count; nIndex++)
            {
                yield return this[nIndex];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            for(int nIndex = 0; nIndex < Count; nIndex++)
            {
                yield return this[nIndex];
            }
        }
    }
}
