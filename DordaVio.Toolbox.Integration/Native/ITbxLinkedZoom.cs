/*
 * Declares an IUnknown-based COM interface that sets and reads the ITbxZoomStack held by a native
 * component, through a put_/get_ pair in fixed vtable order.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("9EA58E5B-DFE3-4fdd-8B58-B3298300B325")]
    [ComVisibleAttribute(true)]
    internal interface ITbxLinkedZoom {
        
        /// <summary>
        /// Under PreserveSig the HRESULT comes back as a uint, so callers detect failure by
        /// checking the result rather than by catching an exception.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ZoomStack([MarshalAs(UnmanagedType.Interface)] [System.Runtime.InteropServices.InAttribute()] ITbxZoomStack stack);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ZoomStack([MarshalAs(UnmanagedType.Interface)] out ITbxZoomStack stack);
    }
}
