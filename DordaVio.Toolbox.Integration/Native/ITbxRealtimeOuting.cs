/*
 * Declares an IUnknown-based COM interface with one property, Paused, read and written through a
 * get_/put_ pair that each return the raw HRESULT as a uint.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    
    
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("C5F93D7A-6D8A-11d6-B65D-00D0B7C9376F")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxRealtimeOuting {
        /// <summary>
        /// UnmanagedType.Bool marshals the flag as a 4-byte Win32 BOOL, where any nonzero value
        /// reads as true, so the native out parameter must be 32 bits wide.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint get_Paused([System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)] out bool paused);
        
        /// <summary>
        /// Sends true as 1 and false as 0 in a 4-byte BOOL. The outcome is known only from the
        /// returned code.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint put_Paused([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Bool)] bool paused);
    }
}
