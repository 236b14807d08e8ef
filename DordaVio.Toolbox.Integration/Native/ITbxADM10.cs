/*
 * Declares a COM interface through which managed code calls a native object's property accessors
 * and a few commands, each returning the raw HRESULT as an unsigned code. Nothing here runs in
 * managed code: the runtime builds the call from the declaration order and the marshaling
 * attributes. Callers check each returned code before they use an out value. Failure codes have
 * the high bit set, so they show up as values of 0x80000000 or more.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// The runtime uses the GUID when it calls QueryInterface for this interface. IUnknown-based
    /// layout means the vtable has no IDispatch slots. For an imported COM interface, listing base
    /// interfaces does not place their methods in this vtable. Each slot follows the order of the
    /// declarations below, so reordering, inserting or removing a member shifts every later call
    /// onto the wrong native function.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("37EFAC00-01AE-40A1-A0BA-EC98B024F632")]
    [ComVisible(true)]
    internal interface ITbxADM10 : ITbxADM9, ITbxADM8, ITbxADM7, ITbxADM6, ITbxADM5, ITbxADM4, ITbxADM3, ITbxADM2, ITbxADM
    {
        /// <summary>
        /// PreserveSig stops the runtime from turning a failing HRESULT into an exception, so the
        /// uint must be checked. The native interface pointer comes back wrapped in a runtime
        /// callable wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);

        /// <summary>
        /// A managed object passed here reaches native code through a COM callable wrapper, unless
        /// it already wraps a native object. The pointer only travels inward.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ChannelPropertyFactory([MarshalAs(UnmanagedType.Interface), In] ITbxChannelPropertyFactory channelPropertyFactory);

        /// <summary>
        /// This getter and the setter below form one property pair; the getter sits in the slot
        /// just before its setter.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CircuitMapData([MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_CircuitMapData([MarshalAs(UnmanagedType.Interface), In] ITbxCircuitMapData mapData);

        /// <summary>
        /// Some members, such as this one and the next few getters, have no matching put_ method,
        /// so those values cannot be replaced through this interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CommonChannels([MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_GlobalConstants([MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_GroupFactory([MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_GroupFactory([MarshalAs(UnmanagedType.Interface), In] ITbxGroupFactory groupFactory);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_RealTimeSettings([MarshalAs(UnmanagedType.Interface)] out ITbxRealTimeSettings realTimeSettings);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Tasks([MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);

        /// <summary>
        /// The GUID is passed by reference as a pointer to a 16-byte structure; In means no changes
        /// are copied back to the caller's variable.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QuickPublishDataFactory([In] ref Guid clsidFactory);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QuickRevokeDataFactory([In] ref Guid clsidFactory);

        /// <summary>
        /// The string is marshaled as a BSTR that the runtime allocates for the call and frees
        /// afterwards. This pair identifies the factory by a string, while the Quick pair above
        /// takes a GUID.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint PublishDataFactory([MarshalAs(UnmanagedType.BStr), In] string strFactoryProgId);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RevokeDataFactory([MarshalAs(UnmanagedType.BStr), In] string strFactoryProgId);

        /// <summary>
        /// Takes no arguments, so the only result is the returned code.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Refresh();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminate();

        /// <summary>
        /// The native BSTR returned here is converted to a managed string and released by the
        /// marshaler, so the caller has nothing to free.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CaptionFormat([MarshalAs(UnmanagedType.BStr)] out string strCaptionFormat);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_CaptionFormat([MarshalAs(UnmanagedType.BStr), In] string strCaptionFormat);

        /// <summary>
        /// Enum parameters cross the boundary as their underlying integer, so the enum's numeric
        /// values are exactly what native code reads and writes.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeFormat(out TimeFormat timeFormat);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimeFormat([In] TimeFormat timeFormat);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Priorities([MarshalAs(UnmanagedType.Interface)] out ITbxPriorities priorites);

        /// <summary>
        /// Unlike most pairs in this interface, the setter for the sort order and sort field is
        /// declared before its getter; that order is part of the slot layout.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_OutingSortOrder([In] SortOrder sortOrder);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_OutingSortOrder(out SortOrder sortOrder);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_OutingSortField([In] OutingSortField sortField);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_OutingSortField(out OutingSortField sortField);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_EventPropertyFactory([MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_EventPropertyFactory([MarshalAs(UnmanagedType.Interface), In] ITbxEventPropertyFactory eventPropertyFactory);

        /// <summary>
        /// Precision values cross as 16-bit signed integers, so only values from -32768 to 32767
        /// can be set or read.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimePrecision([MarshalAs(UnmanagedType.I2)] out short nPrecision);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimePrecision([MarshalAs(UnmanagedType.I2), In] short nPrecision);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_PerformanceFormat(out PerformanceFormat performanceFormat);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_PerformanceFormat([In] PerformanceFormat performanceFormat);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SpeedUnit(out Unit speedUnit);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SpeedUnit([In] Unit speedUnit);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SpeedPrecision([MarshalAs(UnmanagedType.I2)] out short nPrecision);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SpeedPrecision([MarshalAs(UnmanagedType.I2), In] short nPrecision);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Favourites([MarshalAs(UnmanagedType.Interface)] out ITbxFavorites favourites);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ColourTable([MarshalAs(UnmanagedType.Interface)] out ITbxColourTable ColourTable);

        /// <summary>
        /// VARIANT_BOOL is 16 bits wide, with -1 for true and 0 for false; the marshaler converts
        /// it to and from bool. Without this attribute the default bool marshaling would use a
        /// 4-byte value and misread the native result.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_UseDataSelectionNameInCaption([MarshalAs(UnmanagedType.VariantBool)] out bool useName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_UseDataSelectionNameInCaption([MarshalAs(UnmanagedType.VariantBool), In] bool useName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataSelectionNameInitialization(out DataSelectionNameInitialization initializationSetting);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataSelectionNameInitialization([In] DataSelectionNameInitialization initializationSetting);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_QuantityToColorMapping([MarshalAs(UnmanagedType.Interface)] out ITbxQuantityToColorMapping mapping);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SlowLapFilterEnabled([MarshalAs(UnmanagedType.VariantBool)] out bool bSlowLapEnabled);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SlowLapFilterEnabled([MarshalAs(UnmanagedType.VariantBool), In] bool bSlowLapEnabled);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SlowLapMode(out SlowLapMode slowLapMode);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SlowLapMode([In] SlowLapMode slowLapMode);

        /// <summary>
        /// The time is a 64-bit signed integer. Its unit is not stated in this declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SlowLapMaximumTime([MarshalAs(UnmanagedType.I8)] out long nTime);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SlowLapMaximumTime([MarshalAs(UnmanagedType.I8), In] long nTime);

        /// <summary>
        /// Both proportions and the average speed are passed as 8-byte doubles; no range is
        /// enforced on the managed side.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SlowLapTimeProportion([MarshalAs(UnmanagedType.R8)] out double dProportion);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SlowLapTimeProportion([MarshalAs(UnmanagedType.R8), In] double dProportion);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SlowLapAverageSpeed([MarshalAs(UnmanagedType.R8)] out double dSpeed);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SlowLapAverageSpeed([MarshalAs(UnmanagedType.R8), In] double dSpeed);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SlowLapSpeedProportion([MarshalAs(UnmanagedType.R8)] out double dProportion);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SlowLapSpeedProportion([MarshalAs(UnmanagedType.R8), In] double dProportion);

        /// <summary>
        /// Both export getters return the same interface type through separate slots, so they can
        /// hand back different objects.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ExportEngineCommands([MarshalAs(UnmanagedType.Interface)] out ITbxObjectNodeCommand objectNode);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ExportEngineDataSelectionCommands([MarshalAs(UnmanagedType.Interface)] out ITbxObjectNodeCommand objectNode);

        /// <summary>
        /// A read-only flag in the last slot; a later member must be added after it so existing
        /// slot positions stay fixed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_IsMaster([MarshalAs(UnmanagedType.VariantBool)] out bool bIsMaster);
    }
}
