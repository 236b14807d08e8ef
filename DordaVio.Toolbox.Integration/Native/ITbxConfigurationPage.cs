using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// COM interop declaration of a configuration page holding a data model and a control. The
    /// methods must stay in this order, because the host dispatches calls by vtable slot and not by
    /// name. PreserveSig hands back the raw HRESULT as an unsigned value, so callers must check it
    /// themselves, as no exception is thrown.
    /// </summary>
    [ComImport,
	GuidAttribute("B0E91B52-D9B3-455b-A154-F89999670CA2"),
	InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown),
	ComVisibleAttribute(true)]
    internal interface ITbxConfigurationPage
    {


        /// <summary>
        /// Method for getting a value of ADM
        /// </summary>
        /// <param name="adm">[out] ADM Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_ADM(
						[MarshalAs(UnmanagedType.Interface)]out ITbxADM adm
        );


        /// <summary>
        /// Method for setting a value of ADM
        /// </summary>
        /// <param name="adm">[in] ADM Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_ADM(
						[InAttribute, MarshalAs(UnmanagedType.Interface)] ITbxADM adm
        );


        /// <summary>
        /// Method for getting a value of Control
        /// </summary>
        /// <param name="control">[out] Control Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_Control(
						[MarshalAs(UnmanagedType.Interface)]out ITbxControl control
        );


        /// <summary>
        /// Method for setting a value of Control
        /// </summary>
        /// <param name="control">[in] Control Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_Control(
						[InAttribute, MarshalAs(UnmanagedType.Interface)] ITbxControl control
        );
    }
}
