/*
 * Declares managed views of native COM interfaces so .NET code can call a native component through
 * IUnknown-based vtables. A factory hands out arrays of ITbxOuting2 by type GUID string and outing
 * names. The outing interfaces extend one another up to ITbxOuting3. Object nodes expose child
 * collections and commands that can be executed against a parent window handle. Notification
 * interfaces define callbacks that carry the changed node or ordering, and ITbxNotifications takes
 * a sink object and returns an int cookie that UnAdvise accepts. Most methods are PreserveSig and
 * return the raw HRESULT as uint, so callers must check it themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Because the interface derives only from IUnknown, the runtime maps members to vtable slots
    /// in the order they are declared. Reordering, inserting or removing a method shifts every
    /// later slot and sends calls to the wrong native function.
    /// </summary>
    [ComVisible(true), ComImport]
    [Guid("06D0D830-905F-4E7B-B85B-0D44E6B6FDA0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxNewOutingFactory5
    {
        /// <summary>
        /// PreserveSig keeps the HRESULT as the return value instead of turning failures into
        /// exceptions. U4 makes it unsigned, so a failure code shows up as a large number such as
        /// 0x80004005 rather than a negative int.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetOuting([In, MarshalAs(UnmanagedType.VariantBool)] bool bCreateIfNotExist, [In] [MarshalAs(UnmanagedType.BStr)] string strTypeGUID, [In] [MarshalAs(UnmanagedType.SafeArray)] ref string[] aOutingNames, [MarshalAs(UnmanagedType.SafeArray)] out ITbxOuting2[] aOutings);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetSupportedFileTypes([MarshalAs(UnmanagedType.SafeArray)] out TbxFileType[] aFileType);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_FastLapFilterEnabled([MarshalAs(UnmanagedType.VariantBool)] out bool bEnabled);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint set_FastLapFilterEnabled([In, MarshalAs(UnmanagedType.VariantBool)] bool bEnabled);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_FastLapMinimumTime([MarshalAs(UnmanagedType.I8)] out Int64 fastTime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint set_FastLapMinimumTime([In, MarshalAs(UnmanagedType.I8)] Int64 fastTime);

        /// <summary>
        /// This has the same shape as GetOuting, with bReplaceProperties inserted second. Swapping
        /// the two bool arguments still compiles but changes what the call asks for.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetOuting2([In, MarshalAs(UnmanagedType.VariantBool)] bool bCreateIfNotExist, [In, MarshalAs(UnmanagedType.VariantBool)] bool bReplaceProperties, [In] [MarshalAs(UnmanagedType.BStr)] string strTypeGUID, [In] [MarshalAs(UnmanagedType.SafeArray)] ref string[] aOutingNames, [MarshalAs(UnmanagedType.SafeArray)] out ITbxOuting2[] aOutings);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ConfigureFactories([In, MarshalAs(UnmanagedType.SafeArray)] string[] aGuids);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint IsRealTimeOutingType([In] [MarshalAs(UnmanagedType.BStr)] string strTypeGUID, [MarshalAs(UnmanagedType.VariantBool)] out bool bIsRealTimeOutingType);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint CanCreateOutingType([In] [MarshalAs(UnmanagedType.BStr)] string strTypeGUID, [MarshalAs(UnmanagedType.VariantBool)] out bool bCanCreateOutingType);
    }


    /// <summary>
    /// This is a separate interface with its own IID. Casting a COM object wrapper to it triggers
    /// QueryInterface, and the cast throws InvalidCastException if the object does not support it.
    /// </summary>
    [ComVisible(true), ComImport]
    [Guid("BD821783-F0A7-42B9-85FA-AE67AAF71704"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxNewOutingFactoryLicensing
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DisableLicenseChecking();
    }

    [ComVisible(true), ComImport]
    [Guid("99979C1A-DC9A-4f26-A174-D2B584F07FE4"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Advise([In] [MarshalAs(UnmanagedType.BStr)] string strIID, [In] [MarshalAs(UnmanagedType.Interface)] object objSink, [MarshalAs(UnmanagedType.I4)] out int nCookie);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QuickAdvise([In] ref Guid riid, [In] [MarshalAs(UnmanagedType.Interface)] object objSink, [MarshalAs(UnmanagedType.I4)] out int nCookie);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint UnAdvise([In] [MarshalAs(UnmanagedType.I4)] int nCookie);
    }

    /// <summary>
    /// A node reaches its children through get_SubNodes. The returned ITbxObjectNodes yields
    /// further ITbxObjectNode instances through Item, so walking a tree means alternating between
    /// these two interfaces.
    /// </summary>
    [ComVisible(true), ComImport]
    [Guid("89585558-9129-41ec-87FF-77F17B8A7B6A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxObjectNode
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Description([MarshalAs(UnmanagedType.BStr)] out string strDescription);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Icon([MarshalAs(UnmanagedType.Interface)] out IPicture icon);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_SubNodes([MarshalAs(UnmanagedType.Interface)] out ITbxObjectNodes subNodes);

        /// <summary>
        /// SafeArraySubType VT_UNKNOWN tells the marshaler that the array holds IUnknown pointers,
        /// which it wraps as ITbxObjectNodeCommand objects.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint QueryCommands([MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_UNKNOWN)] out ITbxObjectNodeCommand[] aCommands);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ExecuteCommand([In] [MarshalAs(UnmanagedType.I4)] int nCmdId, [In] CmdOption cmdoptExec, [In] IntPtr hwndParent);
    }

    [ComVisible(true), ComImport]
    [Guid("CC397F57-FF2D-431a-8516-D7AF0B80BD48"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxObjectNodeCommand
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Category([MarshalAs(UnmanagedType.I4)] out int nCategory);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Description([MarshalAs(UnmanagedType.BStr)] out string strDescription);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Icon([MarshalAs(UnmanagedType.Interface)] out IPicture icon);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ID([MarshalAs(UnmanagedType.I4)] out int nId);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Name([MarshalAs(UnmanagedType.BStr)] out string strName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        CmdState get_State([MarshalAs(UnmanagedType.I4)] out CmdState nState);
    }

    [ComVisible(true), ComImport]
    [Guid("032A2AE9-88AA-4bd0-B840-305738301FA0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxObjectNodeNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint StateChanged([In] [MarshalAs(UnmanagedType.Interface)] ITbxObjectNode caller);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SubNodesChanged([In] [MarshalAs(UnmanagedType.Interface)] ITbxObjectNode caller);
    }

    [ComVisible(true), ComImport]
    [Guid("F3FAC481-0C56-43ae-BE34-5B20D47EE083"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxObjectNodes
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Item([In, MarshalAs(UnmanagedType.I4)] int nIndex, [MarshalAs(UnmanagedType.Interface)] out ITbxObjectNode node);
    }

    /// <summary>
    /// Unlike the other interfaces, these members lack PreserveSig. A failing HRESULT therefore
    /// becomes an exception, and the native out value is returned directly. Count, the indexer
    /// getter and Move each occupy a slot in declaration order.
    /// </summary>
    [ComVisible(true), ComImport]
    [Guid("F0F4E5A7-DF95-4B08-996C-5F7804B75E40"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxOrdering
    {
        int Count { get; }

        /// <summary>
        /// The element at position lPos is returned as a BSTR and converted to a managed string.
        /// </summary>
        string this[int lPos] { [return: MarshalAs(UnmanagedType.BStr)] get; }

        void Move([In] [MarshalAs(UnmanagedType.BStr)] string key, [In] int lNewPos);

    }

    [ComVisible(true), ComImport]
    [Guid("4DF2216A-FE46-4693-94A8-68E3EB20B6B3"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxOrderingNotifications
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint OrderChanged([In] [MarshalAs(UnmanagedType.Interface)] ITbxOrdering ordering);
    }

    [ComVisible(true), ComImport]
    [Guid("838F453A-6591-45af-B584-D11FC29C5202"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxOuting
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Caption([MarshalAs(UnmanagedType.BStr)] out string strCaption);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_OutingInformation([MarshalAs(UnmanagedType.Interface)] out ITbxPropertySet outingInfo);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Source([MarshalAs(UnmanagedType.BStr)] out string strSource);

        /// <summary>
        /// The out value is marshaled as I4, so DataSetType has to stay a 32-bit enum for the
        /// native value to fit.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DataSetType([MarshalAs(UnmanagedType.I4)] out DataSetType type);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Refresh();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeOffset([MarshalAs(UnmanagedType.I8)] out Int64 nOffset);
    }

    /// <summary>
    /// ComImport interfaces do not inherit base vtable slots, so every ITbxOuting member is
    /// repeated here with new, in the same order. The first three slots belong to IUnknown, the six
    /// repeated methods fill slots 3 to 8, and get_TypeGUID lands in slot 9.
    /// </summary>
    [ComVisible(true), ComImport]
    [Guid("B955A597-FEB7-43d7-86E9-199F5BB67ED8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxOuting2 : ITbxOuting
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Caption([MarshalAs(UnmanagedType.BStr)] out string strCaption);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_OutingInformation([MarshalAs(UnmanagedType.Interface)] out ITbxPropertySet outingInfo);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Source([MarshalAs(UnmanagedType.BStr)] out string strSource);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_DataSetType([MarshalAs(UnmanagedType.I4)] out DataSetType type);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint Refresh();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_TimeOffset([MarshalAs(UnmanagedType.I8)] out Int64 nOffset);

        /// <summary>
        /// The GUID comes back as a string, which is the same BSTR form that the factory methods
        /// accept as strTypeGUID.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TypeGUID([MarshalAs(UnmanagedType.BStr)] out string strGuid);

    }

    [ComVisible(true), ComImport]
    [Guid("75AB064E-9FB6-4765-A3F2-EFC49811B718"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ITbxOuting3 : ITbxOuting2, ITbxOuting
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Caption([MarshalAs(UnmanagedType.BStr)] out string strCaption);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_OutingInformation([MarshalAs(UnmanagedType.Interface)] out ITbxPropertySet outingInfo);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Source([MarshalAs(UnmanagedType.BStr)] out string strSource);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_DataSetType([MarshalAs(UnmanagedType.I4)] out DataSetType type);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint Refresh();

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_TimeOffset([MarshalAs(UnmanagedType.I8)] out Int64 nOffset);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_TypeGUID([MarshalAs(UnmanagedType.BStr)] out string strGuid);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_StatusChannelDefinitions([MarshalAs(UnmanagedType.Interface)] out ITbxStatusChannelDefinitions statusDefs);
    }
}
