using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
    /// <summary>
    /// Fourth configuration page interface. It repeats the third interface's slots unchanged and
    /// appends one write-only method for DefaultColors, which has no matching getter. The colours
    /// go across as a SAFEARRAY of 64-bit signed integers (VT_I8), so each element is a long, not a
    /// four-byte colour value. The member order must match the native definition slot by slot.
    /// Results are raw HRESULTs, unsigned, that the caller must check.
    /// </summary>
    [ComImport,
	GuidAttribute("52C4D526-879E-4ad2-A2EC-2E0DD3CD778E"),
	InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown),
	ComVisibleAttribute(true)]
    internal interface ITbxConfigurationPage4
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

        /// <summary>
        /// Method for setting a value of DefaultColors
        /// </summary>
        /// <param name="defaultColors">[in] DefaultColors Attribute</param>
        /// <returns>HRESULT</returns>
        [PreserveSigAttribute()]
        [return: MarshalAs(UnmanagedType.U4)]
        uint put_DefaultColors(
						[In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_I8)] long[] defaultColors
        );
    }


}
