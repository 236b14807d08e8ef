/*
 * Binds a native COM list of TbxTriple values. Callers read it by count and by index, and change
 * it by adding an entry, removing one at an index, or replacing one at an index.
 */
using System;

using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {
	[ComVisible(true), Guid("CDB6E41A-6A26-4af5-9EC2-FE0CF4F4BE95"), ComImport(), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxTriples {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Count([MarshalAs(UnmanagedType.I4)] out int count);

		/// <summary>
		/// The index crosses as a signed 32-bit value. The call returns the HRESULT instead of
		/// throwing, so check that code before using the out triple.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Item([MarshalAs(UnmanagedType.I4), In] int index, out TbxTriple triple);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Add([In] TbxTriple triple);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Remove([MarshalAs(UnmanagedType.I4), In] int index);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Modify([MarshalAs(UnmanagedType.I4), In] int index, [In] TbxTriple tripleModified);
	}
}
