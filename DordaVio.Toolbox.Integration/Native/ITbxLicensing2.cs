/*
 * Declares a second licensing COM interface that repeats every member of ITbxLicensing in the same
 * order and adds SetLicenseTolerance as the last slot. It does not derive from ITbxLicensing, so
 * it is obtained through its own GUID. Every method returns its HRESULT as a UInt32, with results
 * in out parameters.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;
namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("BE222EF8-A43D-4A93-86B4-647D15907945")]
    [ComVisible(true)]
    interface ITbxLicensing2
    {
        //We can't use the native licensing interface directly
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_ProductName([MarshalAs(UnmanagedType.BStr)]out String productName);

        /// <summary>
        /// State is read as a 32-bit unsigned value into LicensingState, so the enum values must
        /// match the native values.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_State([MarshalAs(UnmanagedType.U4)]
													out LicensingState state); 

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_Realtime([MarshalAs(UnmanagedType.VariantBool)] 
													out Boolean realtime);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 get_ProductKey([MarshalAs(UnmanagedType.BStr)]
													out String productKey);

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


        /// <summary>
        /// The tolerance is passed as a signed 32-bit count of minutes, and this declaration
        /// enforces no range on it.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 SetLicenseTolerance([In, MarshalAs(UnmanagedType.I4)] 
															int minutes);
    }
}
