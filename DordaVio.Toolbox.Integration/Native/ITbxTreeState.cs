/*
 * Declares the COM interface that holds a native tree's view state: one caret node plus separate
 * collections of collapsed and selected nodes. Each collection has add, remove, clear and
 * membership-test methods that take ITbxTreeNode pointers. Like the other native interfaces, every
 * method returns its HRESULT as a uint rather than throwing.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
     Guid("168ea3ed-3e70-4c6b-ac31-4dffa87ea918")]
    internal interface ITbxTreeState {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Caret (
            [MarshalAs(UnmanagedType.Interface)] out ITbxTreeNode ppNode);
        /// <summary>
        /// The caret is a single node, so setting it replaces the previous one; the collapsed and
        /// selected collections instead grow through the Add methods below.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Caret ([In,
            MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AddCollapsedNode ([In,
            MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint AddSelectedNode ([In,
            MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode);
        /// <summary>
        /// ClearAll and the two narrower clears let a caller reset everything or just one
        /// collection.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ClearAll ();
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ClearCollapsed ();
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ClearSelected ();
        /// <summary>
        /// The Is queries take the node to test and report through an out VARIANT_BOOL; read it
        /// only after checking the returned HRESULT.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IsCaret ([In,
            MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode,
            [MarshalAs(UnmanagedType.VariantBool)] out bool pvbCaret);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IsCollapsed ([In,
            MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode,
            [MarshalAs(UnmanagedType.VariantBool)] out bool pvbCollapsed);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IsSelected ([In,
            MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode,
            [MarshalAs(UnmanagedType.VariantBool)] out bool pvbSelected);
        /// <summary>
        /// Removal is per node; ClearCollapsed and ClearSelected above empty a whole collection at
        /// once.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RemoveCollapsedNode ([In,
            MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RemoveSelectedNode ([In,
            MarshalAs(UnmanagedType.Interface)] ITbxTreeNode pNode);
    }
}
