/*
 * Declares a read-only COM view of one status channel definition: a name, a colour, a count and an
 * indexed get_BitFieldDefinition accessor. Every value comes back through an out parameter
 * alongside an HRESULT returned as a uint, and the index range accepted is decided by the native
 * object.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    
    
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("CF6295B5-98D0-45ec-92F2-DE3C1E326A03")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxStatusChannelDefinition {
        /// <summary>
        /// The count is a 4-byte signed int, with no conversion on the managed side.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint get_Count([System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] out int nCount);
        
        /// <summary>
        /// The name arrives as a BSTR converted to a managed string and freed by the marshaller.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint get_Name([System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string strName);
        
        /// <summary>
        /// The colour is marshalled as U4 into a signed int, so its 32 bits are copied unchanged. A
        /// value with the top bit set, such as 0xFF000000, reads as -16777216.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint get_Colour([System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] out int nColour);
        
        /// <summary>
        /// The index is an I4 input, and the returned interface pointer is wrapped for managed use.
        /// An out-of-range index is reported only through the HRESULT, not by an exception.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint get_BitFieldDefinition([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I4)] int nIndex, [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] out ITbxBitFieldDefinition fieldDefs);
    }
}
