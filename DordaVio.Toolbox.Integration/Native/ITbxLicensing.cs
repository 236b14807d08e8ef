/*
 * Declares a COM interface for reading licensing details: product name, state, realtime flag,
 * product key, server list, status message and licensed features. It also has a call that disables
 * license checking. Each method returns its HRESULT as a UInt32 and passes results through out
 * parameters.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("11CEB117-D2B6-43FD-8D38-6C9515F225CC")]
    [ComVisible(true)]
    interface ITbxLicensing
    {
        //We can't use see the native licensing interface directly
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_ProductName([MarshalAs(UnmanagedType.BStr)]out String productName);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_State([MarshalAs(UnmanagedType.U4)]
													out LicensingState state); 

        /// <summary>
        /// VariantBool maps the 16-bit VARIANT_BOOL, where -1 is true and 0 is false, onto Boolean.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Realtime([MarshalAs(UnmanagedType.VariantBool)] 
													out Boolean realtime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_ProductKey([MarshalAs(UnmanagedType.BStr)]
													out String productKey);

        /// <summary>
        /// The server names come back as a SAFEARRAY of BSTRs, which the marshaller turns into a
        /// managed string array.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Servers(														
									[MarshalAs(UnmanagedType.SafeArray,
                                        SafeArraySubType = VarEnum.VT_BSTR)]
														out String[] ppsaServers);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_StatusMessage([MarshalAs(UnmanagedType.BStr)] 
													out String statusMessage);

        /// <summary>
        /// Each feature is a VT_RECORD element laid out as TbxLicensedFeature, so that struct's
        /// layout must match the native record.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_LicensedFeatures(
        [MarshalAs(UnmanagedType.SafeArray,
            SafeArraySubType = VarEnum.VT_RECORD,
            SafeArrayUserDefinedSubType = typeof(TbxLicensedFeature))]
														out TbxLicensedFeature[] licensedFeatures);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 DisableLicenseChecking();			
    }
}
