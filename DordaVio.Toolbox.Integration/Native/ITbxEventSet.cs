using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEventSet

	/// <summary>
	/// Extends ITbxData; its own three methods follow the base slots.
	/// </summary>
	[ComImportAttribute()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[GuidAttribute("FB41FFB9-E342-4346-8339-94EBFFD90B59")]
	[ComVisible(true)]
	internal interface ITbxEventSet : ITbxData {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_DataState(out DataState state);

		/// <summary>
		/// Events are returned as an iterator interface, not an array.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Data([MarshalAs(UnmanagedType.Interface)] out ITbxEventsIterator data);
	}

	#endregion
}
