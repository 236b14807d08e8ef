/*
 * Declares the COM interface for the state of a list. The state is a mode held as a 32-bit
 * integer, a selected ITbxTreeNode, and a set of collapsed categories identified by name. Callers
 * read or write the mode and the node through put_/get_ pairs, and they keep the collapsed set up
 * to date by adding, removing, testing or clearing names. The native side relies on the
 * declaration order as its vtable order.
 */
namespace DordaVio.Toolbox.Integration.Native {
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport()]
    [GuidAttribute("30ec27fb-cffb-4e87-8bb3-8c7dfc7987b1")]
    [ComVisibleAttribute(true)]
    internal interface ITbxListState {
        
        /// <summary>
        /// The mode crosses as a plain I4 rather than an enum type, so this declaration passes any
        /// integer through without checking it.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ListMode([In()] [MarshalAs(UnmanagedType.I4)] int eMode);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ListMode([MarshalAs(UnmanagedType.I4)] out int peMode);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SelectedNode([In()] [MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SelectedNode([MarshalAs(UnmanagedType.Interface)] out ITbxTreeNode ppNode);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AddCollapsedCategory([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCategory);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ClearAll();
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ClearCollapsed();
        
        /// <summary>
        /// The answer arrives through the out parameter as a VARIANT_BOOL; the uint result reports
        /// only whether the call succeeded.
        /// </summary>
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IsCollapsed([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCategory, [MarshalAs(UnmanagedType.VariantBool)] out bool pvbCollapsed);
        
        [MethodImplAttribute(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RemoveCollapsedCategory([In()] [MarshalAs(UnmanagedType.BStr)] string bstrCategory);
    }
}
