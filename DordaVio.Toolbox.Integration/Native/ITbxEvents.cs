using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEvents

	/// <summary>
	/// Count and index are 32-bit signed values.
	/// </summary>
	[ComImportAttribute()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[GuidAttribute("9FF8C613-38E8-42a6-9DCC-D5CA458A06F2")]
	[ComVisible(true)]
	internal interface ITbxEvents {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Count(out int nCount);

		/// <summary>
		/// Each call returns an event interface pointer; the result is valid only when the HRESULT
		/// signals success.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Item([In] [MarshalAs(UnmanagedType.I4)] int nIndex, [MarshalAs(UnmanagedType.Interface)] out ITbxEvent nativeEvent);
	}

	#endregion
}
