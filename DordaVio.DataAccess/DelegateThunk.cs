using System;
using System.Runtime.InteropServices;

namespace DordaVio.DataAccess
{
    /// <summary>
    /// Keeps a callback delegate alive while native code holds its function pointer.
    /// </summary>
    sealed class DelegateThunk : IDisposable
    {
        // Field used to pin delegate during its use internally by unmanaged code                
        private GCHandle m_handle;
        // Function pointer for callback
        private IntPtr m_functionPointer;

        protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                // Freeing the handle lets the delegate be collected, so native code must stop
                // calling the pointer before Dispose.
                m_handle.Free();
            }
        }

        #region IDisposable members
        public void Dispose()
        {
            this.Dispose(true);
            // Calling Dispose twice frees the same handle twice, which throws
            // InvalidOperationException.
            GC.SuppressFinalize(this);
        }
        #endregion

        // Create function pointer for passed callback delegate
        public DelegateThunk(Delegate del)
        {
            // A normal handle keeps the delegate from being collected; the function pointer is
            // only valid while the delegate is alive.
            GCHandle handle = GCHandle.Alloc(del);
            this.m_handle = handle;
            IntPtr functionPointerForDelegate = Marshal.GetFunctionPointerForDelegate(del);
            this.m_functionPointer = functionPointerForDelegate;
        }

        private void FreeHandle()
        {
            this.m_handle.Free();
        }        
    }
}
