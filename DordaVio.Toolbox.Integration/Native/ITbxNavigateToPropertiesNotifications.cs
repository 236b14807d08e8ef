/*
 * Declares a COM callback that receives a control, a FactoryType and an array of names, with its
 * result returned as a raw HRESULT.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("CE009AC5-A31B-43BE-AA8A-9A8F5E308B40")]
    [ComVisibleAttribute(true)]
    internal interface ITbxNavigateToPropertiesNotifications {
        
        /// <summary>
        /// The names travel as a SAFEARRAY of strings. The explicit In attribute on the ref
        /// parameter limits marshaling to the inbound direction.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint NavigateToProperties([In()] [MarshalAs(UnmanagedType.Interface)] ITbxControl control, [In()] FactoryType type, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAsAttribute(UnmanagedType.SafeArray)] ref string[] aNames);
    }
}
