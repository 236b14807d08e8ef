/*
 * Declares the COM interface for one node of a native tree, exposing its key both as an opaque
 * pointer and as a string, plus its numeric type and its parent node.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
     Guid("0692fe2d-0d90-41ba-ba11-6699e04f3659")]
    internal interface ITbxTreeNode {
        /// <summary>
        /// SysUInt marshals a pointer-sized value, so the cookie arrives as a raw address, not a
        /// managed object.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_KeyCookie (
            [MarshalAs(UnmanagedType.SysUInt)] out IntPtr ppKey);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_KeyString (
            [MarshalAs(UnmanagedType.BStr)] out string bstrKey);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_NodeType (
            [MarshalAs(UnmanagedType.I4)] out int plNodeType);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ParentNode (
            [MarshalAs(UnmanagedType.Interface)] out ITbxTreeNode ppParent);
    }
}
