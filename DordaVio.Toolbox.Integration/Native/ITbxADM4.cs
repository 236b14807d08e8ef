/*
 * Declares the native COM interface ITbxADM4 so managed code can call it through a runtime
 * callable wrapper. Each member maps to one vtable slot, taken in declaration order after the
 * three IUnknown slots. Paired get_/put_ members follow the COM property accessor convention and
 * exchange factories, settings objects, strings, enums and 16-bit precisions. Every call returns
 * the raw HRESULT instead of throwing, so callers must test each result before using an out value.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native {
	/// <summary>
	/// The Guid is the interface ID used in QueryInterface. InterfaceIsIUnknown gives a plain
	/// IUnknown vtable with no IDispatch slots, so inserting, removing or reordering members shifts
	/// every later slot and breaks calls into the native object.
	/// </summary>
	[ComImport, ComVisible(true), Guid("776BA815-FFCE-4326-A87F-AB8CBD794C1A"),
	InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface ITbxADM4: ITbxADM3 {

		/// <summary>
		/// PreserveSig hands back the HRESULT unchanged. Marshalled as U4, failure codes with the
		/// high bit set arrive as values of 0x80000000 or more, so a signed "less than zero" test
		/// cannot be used on them.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface), In] ITbxChannelPropertyFactory channelPropertyFactory);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_CircuitMapData([MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_CircuitMapData([MarshalAs(UnmanagedType.Interface), In] ITbxCircuitMapData mapData);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_CommonChannels([MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_GlobalConstants([MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_GroupFactory([MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_GroupFactory([MarshalAs(UnmanagedType.Interface), In] ITbxGroupFactory groupFactory);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_RealTimeSettings([MarshalAs(UnmanagedType.Interface)] out ITbxRealTimeSettings realTimeSettings);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Tasks([MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);

		/// <summary>
		/// The ref Guid is passed as a pointer to the caller's GUID, and [In] keeps the marshaler
		/// from copying anything back after the call.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint QuickPublishDataFactory([In] ref Guid clsidFactory);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint QuickRevokeDataFactory([In] ref Guid clsidFactory);

		/// <summary>
		/// The string is converted to a BSTR for the call and released by the marshaler afterwards,
		/// so the native side must not keep it.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint PublishDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint RevokeDataFactory([In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);

		/// <summary>
		/// Refresh and Terminate take no arguments, so the HRESULT is their only result.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Refresh();

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Terminate();

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_CaptionFormat([MarshalAs(UnmanagedType.BStr)] out string strCaptionFormat);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_CaptionFormat([In, MarshalAs(UnmanagedType.BStr)] string strCaptionFormat);

		/// <summary>
		/// Enum arguments cross as their underlying integer, so the managed enum values must match
		/// the native numbering.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_TimeFormat(out TimeFormat timeFormat);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_TimeFormat([In] TimeFormat timeFormat);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Priorities([MarshalAs(UnmanagedType.Interface)] out ITbxPriorities priorites);

		/// <summary>
		/// Unlike the other pairs, put comes before get here, and that order fixes which slot each
		/// one occupies.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_OutingSortOrder([In] SortOrder sortOrder);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_OutingSortOrder(out SortOrder sortOrder);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_OutingSortField([In] OutingSortField sortField);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_OutingSortField(out OutingSortField sortField);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_EventPropertyFactory([MarshalAs(UnmanagedType.Interface), In] ITbxEventPropertyFactory eventPropertyFactory);

		/// <summary>
		/// I2 limits the precision to a 16-bit signed value.
		/// </summary>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_TimePrecision([MarshalAs(UnmanagedType.I2)] out short nPrecision);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_TimePrecision([MarshalAs(UnmanagedType.I2), In] short nPrecision);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_PerformanceFormat(out PerformanceFormat performanceFormat);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_PerformanceFormat([In] PerformanceFormat performanceFormat);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_SpeedUnit(out Unit speedUnit);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_SpeedUnit([In] Unit speedUnit);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_SpeedPrecision([MarshalAs(UnmanagedType.I2)]out short nPrecision);
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_SpeedPrecision([MarshalAs(UnmanagedType.I2), In]short nPrecision);
	}
}
