namespace DordaVio.Toolbox.Integration.Native
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    ///Provides 3D channel configuration comparison notifications.
    /// </summary>
    /// <remarks>
    /// See the Toolbox 3D Client Interface Specification for a complete description.
    /// </remarks>
    [ComImport, ComVisible(true), 
    Guid("56F051CC-C94B-4ad2-BB82-F6B84381717F"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbx3DChannelConfigNotifications
    {
        /// <summary>
        /// Indicates that the selection has changed. Causes a refresh of the views.
        /// </summary>
        /// <param name="control">One of a selection of controls in the Left, Right or Difference list.
        /// Used to determine from which view to refresh the data.</param>
        /// <returns>An integer value indicating the status. See Toolbox Error Codes in Appendix.</returns>
        [PreserveSig]
        uint SelectionChanged( [In, MarshalAs(UnmanagedType.Interface)] ITbxControl control );
    }
    /// <summary>
    /// Provides ordering of the 3D display.
    /// </summary>
    /// <remarks>
    /// See the Toolbox 3D Client Interface Specification for a complete description.
    /// </remarks>
    [ComImport, ComVisible(true), 
    Guid("E3590C78-61A0-4A74-8947-E5B1C649BE4C"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbx3DOrdering
    {
        /// <summary>
        ///The number of elements in the collection.
        /// </summary>
        int Count
        {
            // For an IUnknown-based interface, the runtime maps members to vtable slots in
            // declaration order, so this getter must stay first, ahead of the indexer and Move, or
            // calls land on the wrong native method. Without PreserveSig, a failing HRESULT is
            // thrown as an exception. The value then comes back through the native out-parameter
            // rather than as a status code. Valid positions for the indexer run from 0 to Count -
            // 1, so a count of 0 means there is nothing to read.
            get;
        }

        /// <summary>
        /// Get element at the current position.
        /// </summary>
        /// <param name="lPos">Zero-based index of the current element.</param>
        /// <returns>A triple that represents the element at the current position.</returns>
        TbxTriple this[int lPos]
        {
            // This getter takes the second vtable slot, so it must stay between Count and Move.
            // Member names and the C# indexer name play no part in IUnknown dispatch; only the
            // order does. A failing HRESULT, such as one returned for a position outside 0 to
            // Count - 1, surfaces as an exception rather than a status value. The element read at
            // a position can change after Move or after an OrderChanged notification, so positions
            // should not be cached across those calls.
            get;
        }

        /// <summary>
        /// Moves an item to a new position.
        /// </summary>
        /// <param name="key">Key of item to move.</param>
        /// <param name="lNewPos">Zero-based new index of the item.</param>
        void Move([In] TbxTriple key, [In]int lNewPos);
    }
    /// <summary>
    /// Provides 3D ordering notifications.
    /// </summary>
    /// <remarks>
    /// See the Toolbox 3D Client Interface Specification for a complete description.
    /// </remarks>
    [ComImport, ComVisible(true),
    Guid("88F2E27B-4A29-4601-AD53-7DDFC932FFDA"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbx3DOrderingNotifications
    {
        /// <summary>
        /// Indicates that the order has changed.
        /// </summary>
        /// <param name="ordering">Collection of items to be compared in 3D display.</param>
        [PreserveSig]
        uint OrderChanged( [In, MarshalAs(UnmanagedType.Interface)] ITbx3DOrdering ordering );

    }
    /// <summary>
    /// Defines the methods, properties and events for the ADM object.
    /// </summary>
    [ComImport, ComVisible(true), 
    Guid("041B3A51-D91D-4A80-BC7E-46F43F3B35ED"), 
    InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface ITbxADM
    {
        /// <summary>
        /// Gets the channel property factory.
        /// </summary>
        /// <remarks>
        /// See the Toolbox 3D Client Interface Specification for a complete description.
        /// </remarks>
        [PreserveSig]
        uint get_ChannelPropertyFactory( [MarshalAs(UnmanagedType.Interface)] out ITbxChannelPropertyFactory channelPropertyFactory );

        /// <summary>
        /// Used to install a custom channel property factory to override default channel properties such as color or borderline.
        /// </summary>
        /// <param name="channelPropertyFactory">Channel property factory object.</param>
        /// <remarks>
        /// See the Toolbox 3D Client Interface Specification for a complete description.
        /// </remarks>
        [PreserveSig]
        uint put_ChannelPropertyFactory( [In, MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactory );

        /// <summary>
        ///  Gets a collection of Triple Map ADM Objects - one for each view in the 3D display. Used to read the data for each view.
        /// </summary>
        /// <param name="mapData">The circuit map data.</param>
        /// <returns>An integer value indicating the status. See Toolbox Error Codes in Appendix.</returns>
        [PreserveSig]
        uint get_CircuitMapData( [MarshalAs(UnmanagedType.Interface)] out ITbxCircuitMapData mapData );

        /// <summary>
        /// Used to set data map.
        /// </summary>
        /// <param name="mapData">The circuit map data.</param>
        /// <returns>An integer value indicating the status. See Toolbox Error Codes in Appendix.</returns>
        [PreserveSig]
        uint put_CircuitMapData( [In, MarshalAs(UnmanagedType.Interface)] ITbxCircuitMapData mapData );

        /// <summary>
        ///  Gets a collection of x, y, and z values that can be assigned via a spreadsheet. For an example, see the Toolbox data 
        ///  exploration documentation shown in the Toolbox Components Integration section.
        /// </summary>
        /// <param name="commonChannels">Collection of common channels.</param>
        [PreserveSig]
        uint get_CommonChannels( [MarshalAs(UnmanagedType.Interface)] out ITbxCommonChannels commonChannels );

        /// <summary>
        ///  Gets a constant factory object.
        /// </summary>
        /// <param name="constantFactory">Used to create CUnit or EUnit objects.</param>
        [PreserveSig]
        uint get_GlobalConstants( [MarshalAs(UnmanagedType.Interface)] out ITbxConstantFactory constantFactory );

        /// <summary>
        /// Gets the group factory.
        /// </summary>
        /// <remarks>
        /// See the Toolbox 3D Client Interface Specification for a complete description.
        /// </remarks>
        [PreserveSig]
        uint get_GroupFactory( [MarshalAs(UnmanagedType.Interface)] out ITbxGroupFactory groupFactory );

        /// <summary>
        /// Sets the group factory.
        /// </summary>
        /// <remarks>
        /// See the Toolbox 3D Client Interface Specification for a complete description.
        /// </remarks>
        [PreserveSig]
        uint put_GroupFactory( [In, MarshalAs(UnmanagedType.Interface)] ITbxGroupFactory groupFactory );

        /// <summary>
        ///  Gets a RealTimeSettings object used to configure the real time manager.
        /// </summary>
        /// <param name="realTimeSettings">RealTimeSetting object that represents the real time manager.</param>
        [PreserveSig]
        uint get_RealTimeSettings( [MarshalAs(UnmanagedType.Interface)] out ITbxRealTimeSettings realTimeSettings );

        /// <summary>
        ///  Gets a collection of Task ADM Objects that tell the ADM what to do.
        /// </summary>
        [PreserveSig]
        uint get_Tasks( [MarshalAs(UnmanagedType.Interface)] out ITbxTasks tasks );

        /// <summary>
        ///  Used to register a factory object using a class ID.
        /// </summary>
        /// <param name="clsidFactory">The Id of the group factory object to be registered.</param>
        [PreserveSig]
        uint QuickPublishDataFactory( [In] ref Guid clsidFactory );

        /// <summary>
        ///  Used to unregister a factory object using a class ID.
        /// </summary>
        /// <param name="clsidFactory">The Id of the group factory object to be unregistered.</param>
        [PreserveSig]
        uint QuickRevokeDataFactory( [In] ref Guid clsidFactory );
        
        /// <summary>
        ///  Used to register a factory object.
        /// </summary>
        /// <param name="strFactoryProgId">The program id of a group factory object.</param>
        [PreserveSig]
        uint PublishDataFactory( [In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId );
        
        /// <summary>
        ///  Used to unregister a factory object.
        /// </summary>
        /// <param name="strFactoryProgId">The program id of a group factory object.</param>
        [PreserveSig]
        uint RevokeDataFactory( [In, MarshalAs(UnmanagedType.BStr)] string strFactoryProgId );

        /// <summary>
        ///  Used to force the subsequent re-run of the current task.
        /// </summary>
        /// <returns>An integer value indicating the status. See Toolbox Error Codes in Appendix.</returns>
        [PreserveSig]
        uint Refresh();
        
        /// <summary>
        ///  Used to terminate the current task.
        /// </summary>
        /// <returns>An integer value indicating the status. See Toolbox Error Codes in Appendix.</returns>
        [PreserveSig]
        uint Terminate();
    }
}
