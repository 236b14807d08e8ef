using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEventPropertyFactory2

	/// <summary>
	/// Inherits ITbxEventPropertyFactory but repeats its members so the derived vtable matches;
	/// only the last two methods are new.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImportAttribute()]
	[GuidAttribute("85A08151-7FB4-406D-9270-0C96A5F6D069")]
	[ComVisible(true)]
	internal interface ITbxEventPropertyFactory2 : ITbxEventPropertyFactory{
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_EventNames([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_LinkedFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory names);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_LinkedFactory([In] [MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory names);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Get([In] [MarshalAs(UnmanagedType.BStr)] string key, [MarshalAs(UnmanagedType.Interface)] out ITbxPropertySet propertySet);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Revert([In] [MarshalAs(UnmanagedType.BStr)] string key);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint IsPersistent([In] [MarshalAs(UnmanagedType.BStr)] string key, [MarshalAs(UnmanagedType.Bool)] out bool persistent);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint CanRemove([In] [MarshalAs(UnmanagedType.BStr)] string key, out DordaVio.DataAnalysis.RemoveOption canRemove);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Remove([In] [MarshalAs(UnmanagedType.BStr)] string key);

		/// <summary>
		/// SuspendNotifications uses VariantBool, unlike IsPersistent, which uses Bool.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_SuspendNotifications([MarshalAs(UnmanagedType.VariantBool)] out bool suspend);

		/// <summary>
		/// Must stay after Remove; inserting members earlier would shift this slot.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_SuspendNotifications([In] [MarshalAs(UnmanagedType.VariantBool)] bool suspend);
	}

	#endregion
}
