using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Second configuration page interface. It repeats every method of the first one in the same
    /// order and then adds UseSmartFocus, so its vtable starts the same way. It has its own GUID,
    /// so it must be obtained by QueryInterface and not by casting a reference to the first
    /// interface. Return values are raw HRESULTs, unsigned, that the caller has to test for
    /// failure.
    /// </summary>
    [ComImport,
	GuidAttribute("63C527EF-8D79-4722-970C-3EA137A62AA1"),
	InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown),
	ComVisibleAttribute(true)]
    internal interface ITbxConfigurationPage2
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


        /// <summary>
        /// Method for getting a value of UseSmartFocus
        /// </summary>
        /// <param name="useSmartFocus">[out] UseSmartFocus Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_UseSmartFocus(
						[MarshalAs(UnmanagedType.VariantBool)]out bool useSmartFocus
        );


        /// <summary>
        /// Method for setting a value of UseSmartFocus
        /// </summary>
        /// <param name="useSmartFocus">[in] UseSmartFocus Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_UseSmartFocus(
						[InAttribute, MarshalAs(UnmanagedType.VariantBool)] bool useSmartFocus
        );
    }
}
