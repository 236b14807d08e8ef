using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEventPropertyFactory

	/// <summary>
	/// The factory looks up property sets by string key; Get, Revert, IsPersistent, CanRemove and
	/// Remove all take the same key.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImportAttribute()]
	[GuidAttribute("9BA31CCF-6A0C-46b8-8F95-F96C2B7CD46D")]
	[ComVisible(true)]
	internal interface ITbxEventPropertyFactory {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_EventNames([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);

		/// <summary>
		/// The linked factory is of the same interface type, so factories can form a chain.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_LinkedFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory names);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_LinkedFactory([In] [MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory names);

		/// <summary>
		/// The property set is returned as a COM interface pointer through the out parameter.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Get([In] [MarshalAs(UnmanagedType.BStr)] string key, [MarshalAs(UnmanagedType.Interface)] out ITbxPropertySet propertySet);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Revert([In] [MarshalAs(UnmanagedType.BStr)] string key);

		/// <summary>
		/// Bool here marshals as the four-byte Win32 BOOL.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint IsPersistent([In] [MarshalAs(UnmanagedType.BStr)] string key, [MarshalAs(UnmanagedType.Bool)] out bool persistent);

		/// <summary>
		/// Callers can ask with CanRemove before calling Remove.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint CanRemove([In] [MarshalAs(UnmanagedType.BStr)] string key, out DordaVio.DataAnalysis.RemoveOption canRemove);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Remove([In] [MarshalAs(UnmanagedType.BStr)] string key);
	}

	#endregion
}
