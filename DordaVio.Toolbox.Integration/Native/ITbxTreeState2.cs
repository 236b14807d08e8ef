/*
 * Declares the managed view of a native tree-state COM object that holds a caret node and sets of
 * collapsed and selected nodes, and adds a Clone method after the inherited members. Every base
 * member is declared again with new. A ComImport interface's vtable holds only the methods
 * declared in it, in declaration order, so those slots have to be listed again ahead of Clone.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {
	/// <summary>
	/// The GUID is the interface ID that QueryInterface checks, so a cast of a COM object to this
	/// interface fails if the object does not answer to it.
	/// </summary>
	[ComVisible(true), Guid("0e530848-0a55-4ad1-882d-473a0b1c1a97"), ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxTreeState2 : ITbxTreeState {
		/// <summary>
		/// With PreserveSig each method returns the raw HRESULT as a uint instead of throwing, so
		/// callers must test it. Failure codes appear as values of 0x80000000 and above rather than
		/// as negative numbers.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_Caret([MarshalAs(UnmanagedType.Interface)] out ITbxTreeNode ppNode);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_Caret([MarshalAs(UnmanagedType.Interface), In] ITbxTreeNode pNode);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint AddCollapsedNode([MarshalAs(UnmanagedType.Interface), In] ITbxTreeNode pNode);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint AddSelectedNode([MarshalAs(UnmanagedType.Interface), In] ITbxTreeNode pNode);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint ClearAll();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint ClearCollapsed();

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint ClearSelected();

		/// <summary>
		/// VariantBool marshals the out flag from a VARIANT_BOOL, where -1 means true and 0 means
		/// false.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint IsCaret([MarshalAs(UnmanagedType.Interface), In] ITbxTreeNode pNode, [MarshalAs(UnmanagedType.VariantBool)] out bool pvbCaret);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint IsCollapsed([MarshalAs(UnmanagedType.Interface), In] ITbxTreeNode pNode, [MarshalAs(UnmanagedType.VariantBool)] out bool pvbCollapsed);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint IsSelected([MarshalAs(UnmanagedType.Interface), In] ITbxTreeNode pNode, [MarshalAs(UnmanagedType.VariantBool)] out bool pvbSelected);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint RemoveCollapsedNode([MarshalAs(UnmanagedType.Interface), In] ITbxTreeNode pNode);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint RemoveSelectedNode([MarshalAs(UnmanagedType.Interface), In] ITbxTreeNode pNode);

		/// <summary>
		/// Clone comes after all the redeclared members, and it hands back the extended interface.
		/// Moving any declaration above it changes the slot that every later call lands on.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint Clone([MarshalAs(UnmanagedType.Interface)] out ITbxTreeState2 ppTreeStateClone);
	}
}
