using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using DordaVio.Toolbox.Integration.Native;
using DordaVio.Toolbox.Integration.Enumerations;

#region PureC
namespace DordaVio.Toolbox.Integration.Native
{
    #region Enumerations

    /// <summary>
    /// Determines the type of visual representation a channel object will have.
    /// </summary>
    internal enum DSConfigureFlags : int
    {
        /// <summary>
        /// Use colours.
        /// </summary>
        dsconfColour = 0x0001,
   
        /// <summary>
        /// Display the group navigator.
        /// </summary>
        dsconfNavigator = 0x0002,

        /// <summary>
        /// Use software fix outing markers.
        /// </summary>
        dsconfOuting = 0x0004,

        /// <summary>
        /// Each member is a separate bit, so settings combine with bitwise OR: dsconfTimes |
        /// dsconfHiddenRegions is 0x0018.
        /// </summary>
        dsconfTimes = 0x0008,

        dsconfHiddenRegions = 0x0010
    }
    
    /// <summary>
    /// Determines the possible objects that an IToolboxDataSet can contain.
    /// </summary>
    internal enum FactoryType : int
    {
        /// <summary>
        /// The object is of type IToolboxChannelDataSet.
        /// </summary>
        ftChannel,
    
        /// <summary>
        /// The object is of type IToolboxChannelEventDataSet.
        /// </summary>
        ftEvents,

        /// <summary>
        /// The object is of type IToolboxChannelPropertyDataSet.
        /// </summary>
        ftChannelProperty,
    
        /// <summary>
        /// The object is of type IToolboxBlobDataSet.
        /// </summary>
        ftBlob,

        /// <summary>
        /// The object is of type IToolboxConstantDataSet.
        /// </summary>
        ftConstant,

        /// <summary>
        /// The object is of type IToolboxChannelMediaDataSet.
        /// </summary>
        ftMediaChannel
    }

    /// <summary>
    /// Deteremines the various types that an IToolboxConstantDataSet represents.
    /// </summary>
    internal enum ConstantType
    {
        /// <summary>
        /// The IToolboxConstantDataSet represents a value single-value type.
        /// </summary>
        constSimple,
        
        /// <summary>
        /// The IToolboxConstantDataSet represents an excel table.
        /// </summary>
        constExcel
    }

    /// <summary>
    /// Numbering starts at 1 and these values cross to native code, so do not renumber them. A zero
    /// value, including default(DataSetType), matches no member.
    /// </summary>
    internal enum DataSetType : int
    {
        tbxPiDataSet = 1, 
        tbxMatlabDataSet = 2,
        tbxASCIIDataSet = 3,
        tbxRealTimeDataSet = 4,
    }

    /// <summary>
    /// Numbering starts at 1, so a zero value matches no member.
    /// </summary>
    internal enum ExternalLoadAction : int
    {
        elAdd = 1,
        elReplace = 2,
    }

    /// <summary>
    /// Specifies the clipping filter's state.
    /// </summary>
    internal enum ClipFilterState
    {
        /// <summary>
        /// Explicit values that must stay in step with the native filter states.
        /// </summary>
        cfsStopped = 0,
        cfsPaused = 1,
        cfsRunning = 2
    }

    ///<summary>
    /// Specifies the options for the DoCommand member
    ///</summary>
    internal enum CmdOption
    {
        /// <summary>
        /// Do the command in its default way
        /// </summary>
        optDoDefault =0,

        /// <summary>
        /// Prompt user with dialog to help
        /// </summary>
        optPromptUser = optDoDefault+1,

        /// <summary>
        /// Do it automatically, display progress only
        /// </summary>
        optDontPromptUser =optDoDefault+2,

        /// <summary>
        /// Do it silently, with no progress dialog
        /// </summary>
        optSilent = optDoDefault+3
    }

    /// <summary>
    /// State to be returned from QueryState member.
    /// </summary>
    [Flags]
    internal enum CmdState
    {
        /// <summary>
        /// cmdstateDefault is zero, meaning neither bit is set, and cmdstateDisabled |
        /// cmdstateChecked gives 3.
        /// </summary>
        cmdstateDefault = 0,
        cmdstateDisabled = 0x00000001,       
        cmdstateChecked = 0x00000002       
    }
    #endregion

    #region Structures
    /// <summary>
    /// The Guid lets this struct be described as a COM record, which variants or arrays of records
    /// need. Pack 4 and the field order set the native layout.
    /// </summary>
    [StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4), 
        ComVisible(true), Guid("406EA367-782F-4D75-80B4-3470993FE737")]
    internal struct ChannelOrderData { 
                                        /// <summary>
                                        /// Both fields cross as BSTR pointers, not inline
                                        /// characters.
                                        /// </summary>
                                        [MarshalAs(UnmanagedType.BStr)] public string bstrChannelKey; 
                                        [MarshalAs(UnmanagedType.BStr)] public string bstrChannelName; 
                                     }
    #endregion

    #region Interfaces
    /// <summary>
    /// Provides properties to determine the appearance of a particular
    /// property page
    /// </summary>
    [ComImport]
    [Guid("A40384D2-3199-46A1-8DF1-5CAA26E2F5FA")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    internal interface IChannelSelectXYC
    {
        /// <summary>
        /// The color to use for any border drawn around this channel.
        /// </summary>
        uint BorderColor { get; set; }
        
        /// <summary>
        /// The border style to be drawn around this channel.
        /// </summary>
        BorderStyle BorderStyle { get; set; }
        
        /// <summary>
        /// Whether the value is part of the tab order or not.
        /// </summary>
        bool TabStop { get; set; }

        /// <summary>
        /// A string displayed on the navigator and possibly inside the control itself.
        /// </summary>
        string Caption { get; [param: In, MarshalAs(UnmanagedType.BStr)] set; }

        /// <summary>
        /// Whether or not the channel control should look 3D.
        /// </summary>
        Appearance Appearance { get; set; }
        
        /// <summary>
        /// Whether or not the channel control is enabled.
        /// </summary>
        bool Enabled { get; set; }
    }

    /// <summary>
    /// Implemented by property pages to allow length categorization for properties.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), TypeLibType(TypeLibTypeFlags.FHidden), Guid("4D07FC10-F931-11CE-B001-00AA006884E5")]
    internal interface ICategorizeProperties
    {
        /// <summary>
        /// Maps a property to a category.
        /// </summary>
        void MapPropertyToCategory([In]int dispid, out int ppropcat);

        /// <summary>
        /// Gets the category's name in a given LCID.
        /// </summary>
        void GetCategoryName([In] int PROPCAT, [In] uint lcid,
            [MarshalAs(UnmanagedType.BStr)] out string pbstrName);
    }

    /// <summary>
    /// An IUnknown-based interface whose single method occupies the first slot after IUnknown.
    /// </summary>
    [ComImport]
    [ComVisible(true)]
    [Guid("2b90c294-4d27-47b4-8176-ffd3621f58c4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDrawControl
    {
        #region IDrawControl methods

        /// <summary>
        /// Returns the HRESULT as a uint instead of throwing. The device context and the bounds
        /// both come from the caller.
        /// </summary>
        [PreserveSig]
        uint Draw(
            [In]IntPtr hDC,
            [In]ref RECT rcBounds);

        #endregion
    }

    #endregion
}
#endregion
