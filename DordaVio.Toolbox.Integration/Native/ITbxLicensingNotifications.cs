/*
 * Declares the COM callback interface that a native licensing component calls to report that one
 * aspect of licensing has changed. It has one parameterless method per aspect. The interface is
 * imported and IUnknown-based, so the order of the declarations fixes the vtable slots the native
 * caller uses; methods must not be reordered or inserted.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("BDC56F00-D725-4D5F-AE84-607F0B72C6BE")]
    [ComVisibleAttribute(true)]
    internal interface ITbxLicensingNotifications {
        
        /// <summary>
        /// No method carries the new value, so a handler learns only which aspect changed.
        /// PreserveSig makes each result a raw HRESULT handed back to the native caller rather than
        /// an exception.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ProductNameChanged();
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint StateChanged();
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RealtimeChanged();
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ProductKeyChanged();
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ServersChanged();
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint StatusMessageChanged();
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint LicensedFeaturesChanged();
    }
}
