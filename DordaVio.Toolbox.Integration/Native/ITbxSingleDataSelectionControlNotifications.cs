/*
 * Declares a one-method COM callback interface that reports a data-selection change together with
 * the control it concerns.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    
    
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("DE25F573-07B1-437C-BA83-9530811A5722")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxSingleDataSelectionControlNotifications {
        /// <summary>
        /// The control arrives as an ITbxControl pointer, so a receiver that wants the new
        /// selection must cast it to another interface, such as ITbxSingleDataSelectionControl,
        /// which triggers a QueryInterface.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint DataSelectionChanged([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ITbxControl control);
    }
}
