/*
 * Declares the managed view of a native COM interface so .NET code can call a component directly
 * through its vtable. Each member maps to one native slot in declaration order, returns the raw
 * 32-bit HRESULT instead of throwing, and passes results back through out parameters. Most
 * settings come as get_/put_ pairs, while some objects, such as the common channels, tasks and
 * colour table, have only a getter. A few calls publish or revoke data factories named either by
 * CLSID or by ProgID.
 */
namespace DordaVio.Toolbox.Integration.Native
{
    using System;
    using DordaVio.DataAnalysis;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The Guid is the IID the runtime sends to QueryInterface when a COM object is cast to this
    /// interface, so it must equal the native IID or the cast throws InvalidCastException.
    /// InterfaceIsIUnknown means the vtable starts with the three IUnknown slots and has no
    /// IDispatch, so calls are early-bound only. Members must stay in the native slot order,
    /// because inserting or reordering one shifts every later call onto the wrong function.
    /// </summary>
    [Guid("61CEC984-419B-4C90-AA71-6D76C4F58914"), ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComImport]
    internal interface ITbxADM7 : ITbxADM6, ITbxADM5, ITbxADM4, ITbxADM3, ITbxADM2, ITbxADM
    {
        /// <summary>
        /// PreserveSig on every member hands back the HRESULT as a uint. Zero is success, and any
        /// value of 0x80000000 or more is a failure, in which case the out value should not be
        /// used. Marshal.ThrowExceptionForHR takes an int, so the result needs an unchecked cast
        /// before it is passed.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ChannelPropertyFactory(
            [MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory);
        
        /// <summary>
        /// An [In] interface parameter is passed as a COM pointer. A managed implementation is
        /// exposed to native code through a COM callable wrapper.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ChannelPropertyFactory(
            [In][MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactory);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CircuitMapData(
            [MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_CircuitMapData(
            [In][MarshalAs(UnmanagedType.Interface)] ITbxCircuitMapData mapData);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CommonChannels(
            [MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_GlobalConstants(
            [MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_GroupFactory(
            [MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_GroupFactory(
            [In][MarshalAs(UnmanagedType.Interface)] ITbxGroupFactory groupFactory);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_RealTimeSettings(
            [MarshalAs(UnmanagedType.Interface)] out ITbxRealTimeSettings realTimeSettings);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Tasks(
            [MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks);
        
        /// <summary>
        /// The ref Guid is marshalled as a pointer to a GUID, and [In] stops it being copied back.
        /// The caller must therefore hold the CLSID in a variable rather than pass a property or
        /// constant.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QuickPublishDataFactory(
            [In] ref Guid clsidFactory);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QuickRevokeDataFactory(
            [In] ref Guid clsidFactory);
        
        /// <summary>
        /// Takes the same kind of request as QuickPublishDataFactory but names the factory by
        /// ProgID. The managed string is turned into a BSTR for the duration of the call.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint PublishDataFactory(
            [In][MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RevokeDataFactory(
            [In][MarshalAs(UnmanagedType.BStr)] string strFactoryProgId);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Refresh();
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminate();
        
        /// <summary>
        /// The marshaller copies the returned BSTR into a managed string and then frees the native
        /// copy, so the caller has nothing to release.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CaptionFormat(
            [MarshalAs(UnmanagedType.BStr)] out string strCaptionFormat);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_CaptionFormat(
            [In][MarshalAs(UnmanagedType.BStr)] string strCaptionFormat);
        
        /// <summary>
        /// The enum crosses by value as its underlying integer, so its members must keep the same
        /// numeric values as the native definition.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeFormat(
            out TimeFormat timeFormat);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimeFormat(
            [In] TimeFormat timeFormat);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Priorities(
            [MarshalAs(UnmanagedType.Interface)] out ITbxPriorities priorites);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_OutingSortOrder(
            [In] SortOrder sortOrder);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_OutingSortOrder(
            out SortOrder sortOrder);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_OutingSortField(
            [In] OutingSortField sortField);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_OutingSortField(
            out OutingSortField sortField);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_EventPropertyFactory(
            [MarshalAs(UnmanagedType.Interface)] out ITbxEventPropertyFactory eventPropertyFactory);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_EventPropertyFactory(
            [In][MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory eventPropertyFactory);
        
        /// <summary>
        /// I2 marshals a 16-bit signed value, which limits the precision to the range -32768 to
        /// 32767.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimePrecision(
            [MarshalAs(UnmanagedType.I2)] out short nPrecision);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimePrecision(
            [In][MarshalAs(UnmanagedType.I2)] short nPrecision);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_PerformanceFormat(
            out PerformanceFormat performanceFormat);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_PerformanceFormat(
            [In] PerformanceFormat performanceFormat);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SpeedUnit(
            out Unit speedUnit);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SpeedUnit(
            [In] Unit speedUnit);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SpeedPrecision(
            [MarshalAs(UnmanagedType.I2)] out short nPrecision);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_SpeedPrecision(
            [In][MarshalAs(UnmanagedType.I2)] short nPrecision);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Favourites(
            [MarshalAs(UnmanagedType.Interface)] out ITbxFavorites favourites);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ColourTable(
            [MarshalAs(UnmanagedType.Interface)] out ITbxColourTable ColourTable);
            
        /// <summary>
        /// VariantBool converts a native VARIANT_BOOL, where true is -1 and false is 0, into a
        /// managed bool.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_UseDataSelectionNameInCaption(
            [MarshalAs(UnmanagedType.VariantBool)] out bool useName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_UseDataSelectionNameInCaption(
         [In][MarshalAs(UnmanagedType.VariantBool)] bool useName);

        /// <summary>
        /// Like the other enum accessors, this relies on the managed enum values matching the
        /// native ones.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataSelectionNameInitialization(
            out DataSelectionNameInitialization initializationSetting);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DataSelectionNameInitialization(
         [In] DataSelectionNameInitialization initializationSetting); 
    }
}
