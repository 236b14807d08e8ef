using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Third configuration page interface. It repeats the second interface's methods in their order
    /// and appends AutoExpandGroups. Reordering, inserting or removing a method would shift every
    /// later vtable slot, so calls would reach the wrong native method. Boolean values cross as
    /// VARIANT_BOOL, which is two bytes with true as minus one, not as a four-byte Win32 BOOL.
    /// Every method returns an unchecked HRESULT as an unsigned integer.
    /// </summary>
    [ComImport,
	GuidAttribute("098AD697-ECAC-4538-B108-D7476C2D96BB"),
	InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown),
	ComVisibleAttribute(true)]
    internal interface ITbxConfigurationPage3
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


        /// <summary>
        /// Method for getting a value of AutoExpandGroups
        /// </summary>
        /// <param name="autoExpandGroups">[out] AutoExpandGroups Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint get_AutoExpandGroups(
						[MarshalAs(UnmanagedType.VariantBool)]out bool autoExpandGroups
        );


        /// <summary>
        /// Method for setting a value of AutoExpandGroups
        /// </summary>
        /// <param name="autoExpandGroups">[in] AutoExpandGroups Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_AutoExpandGroups(
						[InAttribute, MarshalAs(UnmanagedType.VariantBool)] bool autoExpandGroups
        );
    }
}
