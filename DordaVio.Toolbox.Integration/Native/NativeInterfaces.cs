/*
 * Declares the COM interfaces through which managed code drives a native time-distance control and
 * its region-finding and navigation objects; nothing here is implemented on the managed side. The
 * runtime matches each interface to the native one by its GUID and calls members by vtable
 * position, so declaration order, not name, decides which native function runs. Members marked
 * PreserveSig return the raw HRESULT as a uint for the caller to test, while the plain properties
 * let the runtime turn a failing HRESULT into an exception. Derived interfaces list their base
 * members first because interop interfaces do not inherit vtable slots.
 */
#region Using Directives

using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


#endregion

namespace DordaVio.Toolbox.Integration.Native
{
    #region COM Interop

    /// <summary>
    /// Dual interface for the control. A ComImport interface with no InterfaceType attribute is
    /// treated as dual, so its own slots start after the IDispatch methods. It repeats every member
    /// of ITbxTimeDistanceCtl3 in the same order and then adds five more. Inserting or reordering
    /// anything shifts every later slot, and calls then reach the wrong native function.
    /// </summary>
    [ComImport]
    [Guid("117B0D0D-0CEF-4533-93EE-A8B298B92C6D")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    internal interface ITbxTimeDistanceCtl4
    {
        uint BorderColor { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle { get; set; }

        bool TabStop { get; set; }

        /// <summary>
        /// The setter passes the string as a BSTR, the COM length-prefixed string. The getter uses
        /// default marshalling, which for a COM interface string is also a BSTR.
        /// </summary>
        string Caption { get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance { get; set; }

        /// <summary>
        /// let_Font has its own vtable slot ahead of the Font accessors, and both routes take the
        /// font as an interface pointer. Removing either one would move every slot that follows.
        /// </summary>
        void let_Font([In, MarshalAs(UnmanagedType.Interface)] object ppFont);

        object Font { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        bool Enabled { get; set; }

        uint BackColor { get; set; }

        uint ForeColor { get; set; }

        uint GridColor { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.TraceStyle TraceStyle { get; set; }

        short PointSize { get; set; }

        bool ShowCursorValues { get; set; }

        bool AutoSizeCursorValues { get; set; }

        bool ShowStatistics { get; set; }

        bool ShowMap { get; set; }

        bool ShowGrid { get; set; }

        bool ShowSegmentBar { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.MarkerType MarkerType { get; set; }

        double HorizontalSplitPos { get; set; }

        double VerticalSplitPos { get; set; }

        bool Tiled { get; set; }

        bool DistanceMode { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.CursorValueWidth CursorValueWidth { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.CursorValueBase CursorValueBase { get; set; }

        int TraceColorVariation { get; set; }

        bool ShowActiveYAxis { get; set; }

        bool ShowStatisticsMin { get; set; }

        bool ShowStatisticsMax { get; set; }

        bool ShowStatisticsMean { get; set; }

        bool ShowStatisticsRate { get; set; }

        bool AutoSizeStatistics { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.TraceStatisticsType TraceStatisticsType { get; set; }

        double StatisticsSplitPos { get; set; }

        bool ShowAlarms { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.AlarmConditionsType AlarmConditionsType { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.EventColorScheme EventColorScheme { get; set; }

        bool FixedGrid { get; set; }

        bool ShowYAxisMarksWhenTiled { get; set; }

        bool ShowGridActiveTraceOnly { get; set; }

        bool ShowYAxisGrid { get; set; }

        bool ShowYAxisGridMinorLines { get; set; }

        bool ShowXAxisGrid { get; set; }

        bool ShowXAxisGridMinorLines { get; set; }

        uint ActiveTraceGridColor { get; set; }

        bool ShowReferenceCursor { get; set; }

        /// <summary>
        /// Unlike the properties, MoveToMax returns its HRESULT directly. A value of 0 means
        /// success and values of 0x80000000 and above are failures. No exception is thrown, so the
        /// caller must check the value. Its place between the properties is its vtable slot and
        /// must be kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint MoveToMax();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint MoveToMin();

        /// <summary>
        /// These two properties come after the PreserveSig methods, so their slots depend on
        /// MoveToMax and MoveToMin staying where they are.
        /// </summary>
        bool ShowSegmentLabels { get; set; }

        bool ShowSplitsBar { get; set; }
    }

    /// <summary>
    /// Dual interface under its own GUID with the same members, in the same order, as
    /// ITbxTimeDistanceCtl4 up to ActiveTraceGridColor. The reference cursor, MoveToMax, MoveToMin,
    /// segment labels and splits bar cannot be reached through it.
    /// </summary>
    [ComImport]
    [Guid("B4364F26-E1AE-4588-8403-68548C00978C")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    internal interface ITbxTimeDistanceCtl3
    {
        uint BorderColor { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle { get; set; }

        bool TabStop { get; set; }

        string Caption { get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance { get; set; }

        void let_Font([In, MarshalAs(UnmanagedType.Interface)] object ppFont);

        object Font { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In, MarshalAs(UnmanagedType.Interface)] set; }

        bool Enabled { get; set; }

        uint BackColor { get; set; }

        uint ForeColor { get; set; }

        uint GridColor { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.TraceStyle TraceStyle { get; set; }

        short PointSize { get; set; }

        bool ShowCursorValues { get; set; }

        bool AutoSizeCursorValues { get; set; }

        bool ShowStatistics { get; set; }

        bool ShowMap { get; set; }

        bool ShowGrid { get; set; }

        bool ShowSegmentBar { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.MarkerType MarkerType { get; set; }

        double HorizontalSplitPos { get; set; }

        double VerticalSplitPos { get; set; }

        bool Tiled { get; set; }

        bool DistanceMode { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.CursorValueWidth CursorValueWidth { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.CursorValueBase CursorValueBase { get; set; }

        int TraceColorVariation { get; set; }

        bool ShowActiveYAxis { get; set; }

        bool ShowStatisticsMin { get; set; }

        bool ShowStatisticsMax { get; set; }

        bool ShowStatisticsMean { get; set; }

        bool ShowStatisticsRate { get; set; }

        bool AutoSizeStatistics { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.TraceStatisticsType TraceStatisticsType { get; set; }

        double StatisticsSplitPos { get; set; }

        bool ShowAlarms { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.AlarmConditionsType AlarmConditionsType { get; set; }

        DordaVio.Toolbox.Integration.Enumerations.EventColorScheme EventColorScheme { get; set; }

        bool FixedGrid { get; set; }

        bool ShowYAxisMarksWhenTiled { get; set; }

        bool ShowGridActiveTraceOnly { get; set; }

        bool ShowYAxisGrid { get; set; }

        bool ShowYAxisGridMinorLines { get; set; }

        bool ShowXAxisGrid { get; set; }

        bool ShowXAxisGridMinorLines { get; set; }

        uint ActiveTraceGridColor { get; set; }
    }

    /// <summary>
    /// IUnknown-only interface, so its zoom methods are reached through the vtable after
    /// QueryInterface. They cannot be called through IDispatch late binding.
    /// </summary>
    [ComImport]
    [Guid("DCAE6928-D80A-4BE9-9CFD-72C3BC8D8AEB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxTimeDistanceCtlInternal
    {
        /// <summary>
        /// Each zoom call returns the HRESULT as a uint, where 0 is success. A failure raises no
        /// exception, so if the result is ignored, a failed zoom goes unnoticed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ZoomIn();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ZoomOut();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ResetZoom();
    }

    /// <summary>
    /// Base region-finder interface. Each method returns an HRESULT and delivers its values through
    /// out parameters.
    /// </summary>
    [ComImport]
    [Guid("7AC067CF-C292-4f2b-8E5A-735C4A11EA60")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxTimeRegionFinder
    {
        /// <summary>
        /// The regions collection arrives as an interface pointer in the out parameter. By COM
        /// convention it is meaningful only when the returned code is a success, so check the
        /// result before using it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Regions([MarshalAs(UnmanagedType.Interface)] out ITbxTimeRegions regions);

        /// <summary>
        /// The default region comes back as a 32-bit signed value in the out parameter. Read it
        /// only after a successful return.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DefaultRegion([MarshalAs(UnmanagedType.I4)] out int nRegion);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Configure([In, MarshalAs(UnmanagedType.Interface)] ITbxOuting outing);
    }

    /// <summary>
    /// ComImport interfaces do not pick up their base interface's vtable slots. For that reason
    /// this interface redeclares the three base methods with new, in the base order, before adding
    /// get_LastCompleteRegion. The different out-parameter name has no effect on binding.
    /// </summary>
    [ComImport]
    [Guid("99B75141-44F2-4ed3-BEC0-BD0E9C352313")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxTimeRegionFinder2 : ITbxTimeRegionFinder
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Regions([MarshalAs(UnmanagedType.Interface)] out ITbxTimeRegions regions);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_DefaultRegion([MarshalAs(UnmanagedType.I4)] out int nDefaultRegion);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint Configure([In, MarshalAs(UnmanagedType.Interface)] ITbxOuting outing);

        /// <summary>
        /// Returns the last complete region as a 32-bit value through the out parameter, which is
        /// valid only after a success code.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_LastCompleteRegion([MarshalAs(UnmanagedType.I4)] out int nLastRegion);
    }

    /// <summary>
    /// Lists both bases and redeclares all four earlier methods in their original order. This
    /// places get_DefaultRegionName in the fifth slot after the IUnknown methods.
    /// </summary>
    [ComImport]
    [Guid("AA92219A-6290-4808-AD27-917E5B5433CD")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxTimeRegionFinder3 : ITbxTimeRegionFinder2, ITbxTimeRegionFinder
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_Regions([MarshalAs(UnmanagedType.Interface)] out ITbxTimeRegions regions);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_DefaultRegion([MarshalAs(UnmanagedType.I4)] out int nDefaultRegion);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint Configure([In, MarshalAs(UnmanagedType.Interface)] ITbxOuting outing);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint get_LastCompleteRegion([MarshalAs(UnmanagedType.I4)] out int nLastRegion);

        /// <summary>
        /// The name comes back as a BSTR, which the marshaller turns into a managed string. Check
        /// the returned code before using it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_DefaultRegionName([MarshalAs(UnmanagedType.BStr)] out string name);
    }

    /// <summary>
    /// Notification interface whose method takes no arguments. A receiver learns only that the
    /// regions changed and must query for the new data itself. The uint return is the HRESULT
    /// handed back to the caller.
    /// </summary>
    [ComImport]
    [Guid("1B784B05-A221-40ea-AC89-4417DE70B7CA")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxTimeRegionFinderNotifications
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint RegionsChanged();
    }

    /// <summary>
    /// Redeclares RegionsChanged with new so it keeps the first slot, then adds OutingTimesChanged
    /// as the second.
    /// </summary>
    [ComImport]
    [Guid("969CE852-27CA-45EB-9D9D-D15A38A965F2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxTimeRegionFinderNotifications2 : ITbxTimeRegionFinderNotifications
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint RegionsChanged();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint OutingTimesChanged();
    }

    /// <summary>
    /// Follows the same layout rule: RegionsChanged and OutingTimesChanged keep slots one and two,
    /// and ExtendedRegionPropertiesChanged takes the third.
    /// </summary>
    [ComImport]
    [Guid("7326858A-7D50-4A95-A000-E67AB2CE59AB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxTimeRegionFinderNotifications3 : ITbxTimeRegionFinderNotifications2, ITbxTimeRegionFinderNotifications
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint RegionsChanged();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint OutingTimesChanged();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint ExtendedRegionPropertiesChanged();
    }

    /// <summary>
    /// Navigator over time regions. Its finder is set through put_TimeRegionFinder and read through
    /// get_TimeRegionFinder, and every query or move takes the data selection to act on as an
    /// argument.
    /// </summary>
    [ComImport]
    [Guid("AB64CDF0-0994-429a-A4FC-1F4FD0AF2AF6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [ComVisible(true)]
    internal interface ITbxTimeRegionNavigator
    {
        /// <summary>
        /// The getter and setter for the finder use the COM get_/put_ naming and occupy two
        /// separate vtable slots, in this order.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_TimeRegionFinder([MarshalAs(UnmanagedType.Interface)] out ITbxTimeRegionFinder finder);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_TimeRegionFinder([In, MarshalAs(UnmanagedType.Interface)] ITbxTimeRegionFinder finder);

        /// <summary>
        /// The answer comes back as a VARIANT_BOOL, a 16-bit value where -1 is true and 0 is false,
        /// which VariantBool marshalling turns into a managed bool. The same applies to the other
        /// three CanMove queries.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanMovePrevious([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds, [MarshalAs(UnmanagedType.VariantBool)] out bool bCanMove);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanMoveNext([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds, [MarshalAs(UnmanagedType.VariantBool)] out bool bCanMove);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanMoveFirst([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds, [MarshalAs(UnmanagedType.VariantBool)] out bool bCanMove);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_CanMoveLast([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds, [MarshalAs(UnmanagedType.VariantBool)] out bool bCanMove);

        /// <summary>
        /// The four move methods act on the selection passed in and report success or failure only
        /// through the returned HRESULT. Pair each move with the matching CanMove query, or check
        /// the returned code.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint First([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Last([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Next([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Previous([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);

        /// <summary>
        /// Takes the selection in the same way as the move methods and returns only an HRESULT. It
        /// holds the last slot of this interface, so any new member has to be added after it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint InitialiseToDefault([In, MarshalAs(UnmanagedType.Interface)] ITbxDataSelection ds);
    }

    #endregion
}
