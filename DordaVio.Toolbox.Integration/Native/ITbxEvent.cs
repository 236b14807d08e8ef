using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEvent

	/// <summary>
	/// Every getter returns an HRESULT as uint; out values are meaningful only when it signals
	/// success.
	/// </summary>
	[ComImportAttribute()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[GuidAttribute("23950956-DA60-4c36-B338-33D77F269A2F")]
	[ComVisible(true)]
	internal interface ITbxEvent {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

		/// <summary>
		/// Time is a 64-bit value; narrowing it to int would lose range.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Time([MarshalAs(UnmanagedType.I8)] out long nTime);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Category(out EventCategory category);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Source([MarshalAs(UnmanagedType.BStr)] out string strSource);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Message([MarshalAs(UnmanagedType.BStr)] out string strMessage);

		/// <summary>
		/// Information and Data arrive as SAFEARRAYs copied into managed byte arrays; either may be
		/// null or empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Information([MarshalAs(UnmanagedType.SafeArray)] out byte[] aInformation);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Data([MarshalAs(UnmanagedType.SafeArray)] out byte[] aData);
	}

	#endregion
}
