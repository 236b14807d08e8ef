/*
 * Declares a COM control interface that sets a data selection by integer index and returns the
 * current selection as an ITbxDataSelection object.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    
    
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("950457B1-B809-4408-8068-79DDA41D6F73")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxSingleDataSelectionControl {
        /// <summary>
        /// The index is write-only here, since no getter is declared for it. It crosses as a 4-byte
        /// I4 with no range check on this side, so an invalid index shows up only in the HRESULT.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint put_DataSelectionIndex([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] int nIndex);
        
        /// <summary>
        /// UnmanagedType.Interface wraps the returned COM pointer in a runtime callable wrapper,
        /// and a null pointer comes back as null. Check both the HRESULT and the object before use.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint get_DataSelection([System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxDataSelection dataSelection);
    }
}
