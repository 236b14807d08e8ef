using System;
using System.Runtime.InteropServices;
using DordaVio.Toolbox.Integration.Enumerations;

// Interfaces of the host's native display controls that DordaVio.Toolbox.Displays.Integration
// uses and no file declared, written from those callers (TbxControlHost,
// ChannelConfig1D, EventConfig, BitIndicator, TimeDistanceChart). The IIDs are not known here:
// they come from the native type library, and the zero placeholders must be replaced by those.
namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Callbacks from a native display control.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxControlNotifications2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint TaskChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller,
            [In, MarshalAs(UnmanagedType.Interface)] ITbxTask task);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ADMChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller,
            [In, MarshalAs(UnmanagedType.Interface)] ITbxADM adm);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DisplayedChannelsChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ActiveChannelsChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DisplayedEventsChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl2 caller);
    }

    /// <summary>
    /// The channel selection of a one-dimensional native display (bar, dial, bit indicator, ...).
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbx1DChannelConfig2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ChannelNames([MarshalAs(UnmanagedType.Interface)] out ITbxDynDataNames names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ChannelCount([MarshalAs(UnmanagedType.I4)] out int nCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ChannelLimit([MarshalAs(UnmanagedType.I4)] out int nLimit);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IsDisplayed([In, MarshalAs(UnmanagedType.BStr)] string strName,
            [MarshalAs(UnmanagedType.VariantBool)] out bool bDisplayed);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Remove([In, MarshalAs(UnmanagedType.BStr)] string strName);
    }

    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbx1DChannelConfigNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SelectionChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ChannelCountChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller);
    }

    /// <summary>
    /// The event selection and filter of a native display that shows events.
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxEventsConfig
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Events([MarshalAs(UnmanagedType.Interface)] out ITbxDynDataNames names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Inclusions([MarshalAs(UnmanagedType.Interface)] out ITbxDynDataNames names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Exclusions([MarshalAs(UnmanagedType.Interface)] out ITbxDynDataNames names);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_FilterContents([MarshalAs(UnmanagedType.Interface)] out ITbxDataNames names);
    }

    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxEventsConfigNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint EventsChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint InclusionsChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ExclusionsChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint FilterContentsChanged([In, MarshalAs(UnmanagedType.Interface)] ITbxControl caller);
    }

    /// <summary>
    /// Restrictions a host puts on a native display (the time/distance chart's menus).
    /// </summary>
    [ComImport, ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
    Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    internal interface ITbxControlRestrictions
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DisableMenus([MarshalAs(UnmanagedType.VariantBool)] out bool bDisable);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DisableMenus([In, MarshalAs(UnmanagedType.VariantBool)] bool bDisable);
    }

    /// <summary>
    /// The bit indicator control's properties, dual like ITbxBarCtl2 and in the same style.
    /// </summary>
    [ComImport, Guid("00000000-0000-0000-0000-000000000000")] // IID from the native type library
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    internal interface ITbxBitIndicatorCtl2
    {
        Appearance Appearance { get; set; }

        BorderStyle BorderStyle { get; set; }

        uint BorderColor { get; set; }

        string Caption
        {
            get;
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        bool TabStop { get; set; }

        bool Enabled { get; set; }

        uint BackColor { get; set; }

        uint ForeColor { get; set; }

        object Font
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }

        uint GridColor { get; set; }

        LayoutOrderType ControlLayout { get; set; }

        bool ShowBitsBorder { get; set; }

        bool ShowChannelsBorder { get; set; }

        bool ShowHeaders { get; set; }

        BitCaptionPositionType BitCaptionPosition { get; set; }

        bool ShowCaption { get; set; }
    }
}
