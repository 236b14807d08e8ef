/*
 * Declares managed bindings for a native bar control and for a notification callback contract. The
 * two bar-control interfaces are imported dual interfaces. A runtime callable wrapper maps each of
 * their property accessors onto the native object's vtable in declaration order. The second
 * bar-control interface repeats every member of the first, in the same order, and appends three
 * display switches. The two notification interfaces are IUnknown-based and COM-visible, so a
 * managed class can implement them and be handed to native code as a callback target. The later
 * notification interface repeats the earlier one's members and adds six slow-lap notifications.
 * Nothing here holds state; what must stay correct is slot order, GUIDs and marshalling.
 */
using System;
using DordaVio.Toolbox.Integration.Enumerations;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{

    #region ActiveXControls

    //
    // NOTE : Warnings are disabled where the auto-generated code
    // would otherwise not pass the default code analysis rules
    //
    #pragma warning disable CA1414,CA1401,CA1725,CA1417,CA1416

    [ComImport()]
    [System.Runtime.InteropServices.Guid("56439806-31D2-4F80-A16E-22BF919B5E21")]
    [TypeLibType((( TypeLibTypeFlags.FDual )
                | ( TypeLibTypeFlags.FDispatchable )) )]
    internal interface ITbxBarCtl
    {
        #region ITbxBarCtl_Properties

        /// <summary>
        /// Each accessor below takes its own vtable slot, getter before setter, after the seven
        /// slots inherited from IDispatch. Adding, removing or reordering any member here shifts
        /// every later slot, so calls would reach the wrong native method.
        /// </summary>
        Appearance
            Appearance
        {
            // Appearance and BorderStyle are enums, so they cross as their underlying integers and
            // nothing here checks the range.
            get;
            set;
        }

        BorderStyle
            BorderStyle
        {
            get;
            set;
        }

        /// <summary>
        /// BorderColor, BackColor, ForeColor and GridColor travel as raw 32-bit unsigned values;
        /// the wrapper does no conversion to or from a managed color type.
        /// </summary>
        uint
            BorderColor
        {
            get;
            set;
        }

        /// <summary>
        /// Booleans in these members use the default COM-interop marshalling for bool, which is the
        /// 16-bit VARIANT_BOOL rather than a 32-bit BOOL.
        /// </summary>
        bool
            TabStop
        {
            get;
            set;
        }

        string
            Caption
        {
            // The getter relies on default string marshalling for COM interface members, which is
            // BSTR, so it receives a managed copy of the returned string.
            get;
            // The setter's explicit attribute hands the value to native code as an input-only BSTR
            // built by the marshaller for the duration of the call.
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        bool
            Enabled
        {
            get;
            set;
        }

        uint
            BackColor
        {
            get;
            set;
        }

        uint
            ForeColor
        {
            get;
            set;
        }

        /// <summary>
        /// let_Font is a plain method, not an accessor, so it fills one slot of its own between the
        /// ForeColor setter and the Font getter and must stay exactly there.
        /// </summary>
        void 
            let_Font(
             [In, MarshalAs(UnmanagedType.Interface)]
                 object
                  ppFont
            );

        object
            Font
        {
            // The getter's result arrives as an interface pointer wrapped as object, so callers
            // must cast it to whatever interface they need.
            [return: MarshalAs(UnmanagedType.Interface)]
            get; 
            // This setter and let_Font are separate native slots; nothing here ties them together,
            // and the native method reached depends only on which member a caller uses.
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Unlike the colors before Font, GridColor sits after the Font slots, so its slot number
        /// depends on let_Font staying in place.
        /// </summary>
        uint
            GridColor
        {
            get;
            set;
        }

        bool
            ShowChannelValues
        {
            get;
            set;
        }

        bool
            AutoSizeChannelValues
        {
            get;
            set;
        }

        bool
            DisplayChannelAlarms
        {
            get;
            set;
        }

        bool
            DisplayAlarmConditions
        {
            get;
            set;
        }


        /// <summary>
        /// Layout and Orientation share the LayoutOrderType enum; both pass as its underlying
        /// integer with no range check on either side of this binding.
        /// </summary>
        LayoutOrderType Layout
        {
            get; 
            set;
        }

        LayoutOrderType
            Orientation
        {
            get; 
            set;
        }


        #endregion

    }

    /// <summary>
    /// Redeclares all 17 ITbxBarCtl members (counting let_Font) in the same order instead of
    /// deriving from it, because an imported interface's vtable is built only from members it
    /// declares itself. Its GUID differs, so a cast from the wrapper triggers a separate
    /// QueryInterface, and a native object that does not support this interface makes the cast
    /// throw InvalidCastException.
    /// </summary>
    [ComImport()]
    [System.Runtime.InteropServices.Guid("3451187D-9719-4E55-B4B7-268C6F5DF3DB")]
    [TypeLibType((( TypeLibTypeFlags.FDual )
                | ( TypeLibTypeFlags.FDispatchable )) )]
    internal interface ITbxBarCtl2 
    {
        #region ITbxBarCtl2_Properties

        /// <summary>
        /// From here to Orientation the order mirrors ITbxBarCtl slot for slot; only members after
        /// Orientation are new.
        /// </summary>
        Appearance
            Appearance
        {
            get;
            set;
        }

        BorderStyle
            BorderStyle
        {
            get;
            set;
        }

        uint
            BorderColor
        {
            get;
            set;
        }

        bool
            TabStop
        {
            get;
            set;
        }

        string
            Caption
        {
            get;
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        bool
            Enabled
        {
            get;
            set;
        }

        uint
            BackColor
        {
            get;
            set;
        }

        uint
            ForeColor
        {
            get;
            set;
        }

        void 
            let_Font(
             [In, MarshalAs(UnmanagedType.Interface)]
                 object
                  ppFont
            );

        /// <summary>
        /// As in ITbxBarCtl, the Font getter and setter follow the separate let_Font slot.
        /// </summary>
        object
            Font
        {
            [return: MarshalAs(UnmanagedType.Interface)]
            get; 
            [param: In, MarshalAs(UnmanagedType.Interface)]
            set;
        }

        uint
            GridColor
        {
            get;
            set;
        }

        bool
            ShowChannelValues
        {
            get;
            set;
        }

        bool
            AutoSizeChannelValues
        {
            get;
            set;
        }

        bool
            DisplayChannelAlarms
        {
            get;
            set;
        }

        bool
            DisplayAlarmConditions
        {
            get;
            set;
        }


        LayoutOrderType Layout
        {
            get; 
            set;
        }

        LayoutOrderType
            Orientation
        {
            get; 
            set;
        }

        /// <summary>
        /// ShowTicks, ShowTickLabels and ShowChannelNames exist only on this interface; code
        /// holding an ITbxBarCtl reference has to cast to ITbxBarCtl2 to reach them.
        /// </summary>
        bool
            ShowTicks
        {
            get;
            set;
        }

        bool
            ShowTickLabels
        {
            get;
            set;
        }

        bool
            ShowChannelNames
        {
            get;
            set;
        }

        #endregion



    }

    /// <summary>
    /// InterfaceIsIUnknown means the slots start right after QueryInterface, AddRef and Release,
    /// with no IDispatch part. The 21 methods below therefore map to slots 3 through 23 in
    /// declaration order. ComVisible lets a managed class implement the interface and be passed to
    /// native code, which calls these methods on it.
    /// </summary>
    [ComImport()]
    [System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.Guid("2A612FE1-C361-414E-AA87-6E23F4761156")]
    [System.Runtime.InteropServices.ComVisible(true)]
    internal interface ITbxADMNotifications7
    {
        /// <summary>
        /// PreserveSig keeps the uint as the method's actual return value. The marshaller does not
        /// rewrite the signature or translate between the value and exceptions, so each
        /// implementation returns its status itself, as an unsigned 32-bit value.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            ChannelPropertyFactoryChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM
                        caller,[In, MarshalAs(UnmanagedType.Interface)]
                                    ITbxChannelPropertyFactory
                                        channelPropertyFactory
                );
        
        /// <summary>
        /// The new map data arrives as an interface pointer beside the caller, so an implementation
        /// receives the changed object directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            CircuitMapDataChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM
                        caller,[In, MarshalAs(UnmanagedType.Interface)]
                                    ITbxCircuitMapData
                                        mapData
                );
        
        /// <summary>
        /// Notifications that take only a caller carry no new value, so an implementation that
        /// needs the current setting must obtain it separately.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            CommonChannelsChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM
                        caller
                );
        
        /// <summary>
        /// Like ChannelPropertyFactoryChanged, this one delivers the replacement object itself as
        /// its second argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            GroupFactoryChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM
                        caller,[In, MarshalAs(UnmanagedType.Interface)]
                                    ITbxGroupFactory
                                        groupFactory
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            RealTimeSettingsChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM
                        caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            TasksChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM
                        caller
                );
        
        /// <summary>
        /// Terminating keeps its slot position here and in ITbxADMNotifications8, like every member
        /// of this interface.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            Terminating(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM
                        caller
                );
        
        /// <summary>
        /// From here the caller is declared as ITbxADM2, and later ones as ITbxADM3 through
        /// ITbxADM7. The incoming pointer is wrapped as that declared interface, so an
        /// implementation can use its members without a cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            CaptionFormatChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM2
                        caller
                );
        
        /// <summary>
        /// Unlike the caller-only notifications, this one passes the new TimeFormat directly, as
        /// the enum's underlying integer.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            TimeFormatChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM2
                        caller,[In]
                  TimeFormat
                      newTimeFormat
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            PrioritiesChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM3
                        caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            OutingSortOrderChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM3
                        caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            OutingSortFieldChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM3
                        caller
                );
        
        /// <summary>
        /// The new event property factory is passed directly, typed as ITbxEventPropertyFactory.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            EventPropertyFactoryChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM3
                        caller,[In, MarshalAs(UnmanagedType.Interface)]
                                    ITbxEventPropertyFactory
                                        propertyFactory
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            TimePrecisionChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM3
                        caller
                );
        
        /// <summary>
        /// PerformanceFormatChanged and SpeedUnitChanged each pass their new enum value, and
        /// SpeedPrecisionChanged passes its new number, so none of the three needs a read-back.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            PerformanceFormatChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM4
                        caller,[In]
                  PerformanceFormat
                      performanceFormat
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SpeedUnitChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM4
                        caller,[In]
                  Unit
                      unit
                );
        
        /// <summary>
        /// The explicit I2 makes the precision a signed 16-bit value, so it can hold -32768 to
        /// 32767; nothing here limits it to a sensible digit count.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SpeedPrecisionChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM4
                        caller,[In]
                  [MarshalAs(UnmanagedType.I2)]
                      short
                          precision
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            FavoritesChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM5
                        caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            ColourTableChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM6
                        caller
                );
        
        /// <summary>
        /// The last two members take ITbxADM7 as caller; only the second carries the new setting as
        /// an argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            UseDataSelectionNameInCaptionsChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM7
                        caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            DataSelectionNameInitializationChanged(
                [In, MarshalAs(UnmanagedType.Interface)]
                    ITbxADM7
                        caller,[In]
                  DataSelectionNameInitialization
                      newSetting
                );
        
    }

    /// <summary>
    /// Has its own IID and redeclares all 21 ITbxADMNotifications7 members in identical order and
    /// with identical signatures, so they fill slots 3 to 23. It then appends six slow-lap
    /// notifications in slots 24 to 29. Because the signatures match, one public method per name in
    /// a class implementing both interfaces satisfies both.
    /// </summary>
    [ComImport()]
    [System.Runtime.InteropServices.InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.Guid("421EC606-503E-4496-A973-889D500827FB")]
    [System.Runtime.InteropServices.ComVisible(true)]
    internal interface ITbxADMNotifications8
    {
        /// <summary>
        /// Only the formatting differs from the matching member of ITbxADMNotifications7; the types
        /// and attributes are the same, which keeps the two slot layouts aligned.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            ChannelPropertyFactoryChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM caller,
                [In, MarshalAs(UnmanagedType.Interface)] ITbxChannelPropertyFactory channelPropertyFactory
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            CircuitMapDataChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM caller,
                [In, MarshalAs(UnmanagedType.Interface)] ITbxCircuitMapData mapData
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            CommonChannelsChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            GroupFactoryChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM caller,
                [In, MarshalAs(UnmanagedType.Interface)] ITbxGroupFactory groupFactory
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            RealTimeSettingsChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            TasksChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            Terminating(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            CaptionFormatChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM2 caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            TimeFormatChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM2 caller,
                [In] TimeFormat newTimeFormat
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            PrioritiesChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM3 caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            OutingSortOrderChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM3 caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            OutingSortFieldChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM3 caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            EventPropertyFactoryChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM3 caller,
                [In, MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory propertyFactory
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            TimePrecisionChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM3 caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            PerformanceFormatChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM4 caller,
                [In] PerformanceFormat performanceFormat
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SpeedUnitChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM4 caller,
                [In] Unit unit
                );
        
        /// <summary>
        /// The explicit In and I2 on one line are the same marshalling as in ITbxADMNotifications7,
        /// so the 16-bit range applies here too.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SpeedPrecisionChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM4 caller,
                [In, MarshalAs(UnmanagedType.I2)] short precision
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            FavoritesChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM5 caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            ColourTableChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM6 caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            UseDataSelectionNameInCaptionsChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM7 caller
                );
        
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            DataSelectionNameInitializationChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM7 caller,
                [In] DataSelectionNameInitialization newSetting
                );
        
        /// <summary>
        /// The six slow-lap members take ITbxADM9 as caller. VariantBool makes the flag a 16-bit
        /// VARIANT_BOOL, where true is -1 (all bits set) and false is 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SlowLapFilterEnabledChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM9 caller,
                [In, MarshalAs(UnmanagedType.VariantBool)] bool bSlowLapEnabled
                );
        
        /// <summary>
        /// SlowLapMode crosses as its underlying integer, with no range check.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SlowLapModeChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM9 caller,
                [In] SlowLapMode slowLapMode
                );
        
        /// <summary>
        /// nTime arrives as a signed 64-bit integer; no unit is stated here, so interpreting it is
        /// left to the implementation.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SlowLapMaximumTimeChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM9 caller,
                [In, MarshalAs(UnmanagedType.I8)] long nTime
                );
        
        /// <summary>
        /// The proportion comes as a 64-bit double; this binding imposes no range on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SlowLapTimeProportionChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM9 caller,
                [In, MarshalAs(UnmanagedType.R8)] double dProportion
                );
        
        /// <summary>
        /// The average speed is also a 64-bit double, with its unit not fixed by this binding.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SlowLapAverageSpeedChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM9 caller,
                [In, MarshalAs(UnmanagedType.R8)] double dSpeed
                );
        
        /// <summary>
        /// Last slot of the interface; new members must go after it, never between existing ones,
        /// or every later slot shifts.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        [return:MarshalAs(UnmanagedType.U4)]
        uint
            SlowLapSpeedProportionChanged(
                [In, MarshalAs(UnmanagedType.Interface)] ITbxADM9 caller,
                [In, MarshalAs(UnmanagedType.R8)] double dProportion
                );
    }

    #pragma warning restore CA1414,CA1401,CA1725,CA1417,CA1416
    #endregion
}
