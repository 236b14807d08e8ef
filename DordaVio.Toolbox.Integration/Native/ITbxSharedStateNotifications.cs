/*
 * Declares a COM callback interface with two methods: one naming a single state ID and one with no
 * arguments. Both return an HRESULT as a uint, which whichever side implements the interface must
 * supply.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    
    
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("4b74d4c1-9e70-4677-9abe-50ddf479407a")]
    [System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxSharedStateNotifications {
        /// <summary>
        /// Carries only the ID as a BSTR, not the value, so a receiver that needs the data has to
        /// fetch it separately, for example through ITbxSharedState.Retrieve.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint StateChanged([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrID);
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)]
        uint StateCleared();
    }
}
