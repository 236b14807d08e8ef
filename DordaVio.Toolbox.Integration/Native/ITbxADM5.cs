/*
 * Declares ITbxADM5, which extends ITbxADM4 with a single favourites accessor. For a ComImport
 * interface the runtime builds the vtable only from the members declared on that interface itself.
 * Each ITbxADM4 member is therefore repeated with "new", in the same order and with the same
 * marshalling, so the slots line up before get_Favourites is added. The HRESULT and out-value
 * rules of ITbxADM4 apply unchanged.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native {
	/// <summary>
	/// This interface has its own ID, so the native object must be queried for this Guid to obtain
	/// the extended vtable.
	/// </summary>
	[ComImport, ComVisible(true), Guid("94E86614-FA01-4199-BAC3-7C4F8E8D59C6"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface ITbxADM5: ITbxADM4 {

		/// <summary>
		/// "new" hides the ITbxADM4 declaration. A call made through an ITbxADM5 reference uses
		/// this slot, and a call through an ITbxADM4 reference uses that interface's own slot.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface), In] ITbxChannelPropertyFactory channelPropertyFactory);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_CircuitMapData([MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_CircuitMapData([MarshalAs(UnmanagedType.Interface), In] ITbxCircuitMapData mapData);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_CommonChannels([MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_GlobalConstants([MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_GroupFactory([MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_GroupFactory([MarshalAs(UnmanagedType.Interface), In] ITbxGroupFactory groupFactory);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_RealTimeSettings([MarshalAs(UnmanagedType.Interface)] out ITbxRealTimeSettings realTimeSettings);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_Tasks([MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);

		/// <summary>
		/// These declarations must keep the same order and parameter marshalling as in ITbxADM4, or
		/// the redeclared slots no longer line up with the native methods.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint QuickPublishDataFactory([In] ref Guid clsidFactory);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint QuickRevokeDataFactory([In] ref Guid clsidFactory);

		/// <summary>
		/// Each attribute is copied from ITbxADM4, because a mismatch in string or GUID marshalling
		/// here would change what reaches the native method.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint PublishDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint RevokeDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint Refresh();

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint Terminate();

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_CaptionFormat([MarshalAs(UnmanagedType.BStr)] out string strCaptionFormat);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_CaptionFormat([In, MarshalAs(UnmanagedType.BStr)] string strCaptionFormat);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_TimeFormat(out TimeFormat timeFormat);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_TimeFormat([In] TimeFormat timeFormat);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_Priorities([MarshalAs(UnmanagedType.Interface)] out ITbxPriorities priorites);

		/// <summary>
		/// The put-before-get order from ITbxADM4 is kept so that both slots stay where the native
		/// vtable places them.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_OutingSortOrder([In] SortOrder sortOrder);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_OutingSortOrder(out SortOrder sortOrder);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_OutingSortField([In] OutingSortField sortField);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_OutingSortField(out OutingSortField sortField);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_EventPropertyFactory([MarshalAs(UnmanagedType.Interface), In] ITbxEventPropertyFactory eventPropertyFactory);

		/// <summary>
		/// Both precision accessors keep their I2 marshalling and pass a 16-bit signed value.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_TimePrecision([MarshalAs(UnmanagedType.I2)] out short nPrecision);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_TimePrecision([MarshalAs(UnmanagedType.I2), In] short nPrecision);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_PerformanceFormat(out PerformanceFormat performanceFormat);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_PerformanceFormat([In] PerformanceFormat performanceFormat);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_SpeedUnit(out Unit speedUnit);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_SpeedUnit([In] Unit speedUnit);

		/// <summary>
		/// This is the last of the repeated slots; the new member comes after it.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint get_SpeedPrecision([MarshalAs(UnmanagedType.I2)] out short nPrecision);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new uint put_SpeedPrecision([MarshalAs(UnmanagedType.I2), In] short nPrecision);

		/// <summary>
		/// This slot follows every repeated member, so it is the first addition beyond ITbxADM4.
		/// Like the others it returns an HRESULT, and favourites should only be read when that
		/// result shows success.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Favourites([MarshalAs(UnmanagedType.Interface)] out ITbxFavorites favourites);
	}
}
