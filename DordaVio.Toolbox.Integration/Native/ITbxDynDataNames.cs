using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxDynDataNames

	/// <summary>
	/// Redeclaring the base members here keeps the vtable slots in the order the native side
	/// expects.
	/// </summary>
	[ComImportAttribute()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[GuidAttribute("84716256-0b90-46cd-9142-4d45094d8df2")]
	[ComVisible(true)]
	internal interface ITbxDynDataNames : ITbxDataNames {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

		/// <summary>
		/// Index is a 32-bit signed value; the name comes back as a BSTR that the marshaller frees.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Item([In] [MarshalAs(UnmanagedType.I4)] int nIndex,
		          [MarshalAs(UnmanagedType.BStr)] out string strName);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Add([In] [MarshalAs(UnmanagedType.BStr)] string strName);

		/// <summary>
		/// Removal is by index, not by name, so indexes after the removed one may shift.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Remove([In] [MarshalAs(UnmanagedType.I4)] int nIndex);
	}

	#endregion
}
