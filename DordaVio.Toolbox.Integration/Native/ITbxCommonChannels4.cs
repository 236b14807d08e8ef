using System.Runtime.InteropServices;
using DordaVio;
using System.Diagnostics.CodeAnalysis;
using Runtime = System.Runtime.Versioning;

namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// This interface encapsulates CommonChannels object management functionality. This interface provides read-only access to CommonChannels.
	/// </summary>
	[ComImport,
	GuidAttribute("E961F554-8E03-43A1-A846-69DE593B9B42"),
	InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown),
	ComVisibleAttribute(true)]
	internal interface ITbxCommonChannels4
	{


		/// <summary>
		/// Method for getting a value of Distance
		/// </summary>
		/// <param name="strDistance">[out] Distance Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Distance(
						[MarshalAs(UnmanagedType.BStr)]out string strDistance
		);


		/// <summary>
		/// Method for setting a value of Distance
		/// </summary>
		/// <param name="strDistance">[in] Distance Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Distance(
						[In, MarshalAs(UnmanagedType.BStr)]string strDistance
		);


		/// <summary>
		/// Method for getting a value of CorrectedDistance
		/// </summary>
		/// <param name="strCorrectedDistance">[out] CorrectedDistance Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_CorrectedDistance(
						[MarshalAs(UnmanagedType.BStr)]out string strCorrectedDistance
		);


		/// <summary>
		/// Method for setting a value of CorrectedDistance
		/// </summary>
		/// <param name="strCorrectedDistance">[in] CorrectedDistance Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_CorrectedDistance(
						[In, MarshalAs(UnmanagedType.BStr)]string strCorrectedDistance
		);


		/// <summary>
		/// Method for getting a value of LapDistance
		/// </summary>
		/// <param name="strLapDistance">[out] LapDistance Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_LapDistance(
						[MarshalAs(UnmanagedType.BStr)]out string strLapDistance
		);


		/// <summary>
		/// Method for setting a value of LapDistance
		/// </summary>
		/// <param name="strLapDistance">[in] LapDistance Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_LapDistance(
						[In, MarshalAs(UnmanagedType.BStr)]string strLapDistance
		);


		/// <summary>
		/// Method for getting a value of Speed
		/// </summary>
		/// <param name="strSpeed">[out] Speed Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Speed(
						[MarshalAs(UnmanagedType.BStr)]out string strSpeed
		);


		/// <summary>
		/// Method for setting a value of Speed
		/// </summary>
		/// <param name="strSpeed">[in] Speed Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Speed(
						[In, MarshalAs(UnmanagedType.BStr)]string strSpeed
		);


		/// <summary>
		/// Method for getting a value of CorrectedSpeed
		/// </summary>
		/// <param name="strCorrectedSpeed">[out] CorrectedSpeed Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_CorrectedSpeed(
						[MarshalAs(UnmanagedType.BStr)]out string strCorrectedSpeed
		);


		/// <summary>
		/// Method for setting a value of CorrectedSpeed
		/// </summary>
		/// <param name="strCorrectedSpeed">[in] CorrectedSpeed Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_CorrectedSpeed(
						[In, MarshalAs(UnmanagedType.BStr)]string strCorrectedSpeed
		);


		/// <summary>
		/// Method for getting a value of LateralAcceleration
		/// </summary>
		/// <param name="strLateralAcceleration">[out] LateralAcceleration Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_LateralAcceleration(
						[MarshalAs(UnmanagedType.BStr)]out string strLateralAcceleration
		);


		/// <summary>
		/// Method for setting a value of LateralAcceleration
		/// </summary>
		/// <param name="strLateralAcceleration">[in] LateralAcceleration Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_LateralAcceleration(
						[In, MarshalAs(UnmanagedType.BStr)]string strLateralAcceleration
		);


		/// <summary>
		/// Method for getting a value of FuelUsed
		/// </summary>
		/// <param name="strFuelUsed">[out] FuelUsed Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_FuelUsed(
						[MarshalAs(UnmanagedType.BStr)]out string strFuelUsed
		);


		/// <summary>
		/// Method for setting a value of FuelUsed
		/// </summary>
		/// <param name="strFuelUsed">[in] FuelUsed Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_FuelUsed(
						[In, MarshalAs(UnmanagedType.BStr)]string strFuelUsed
		);


		/// <summary>
		/// Method for getting a value of MapPositionD
		/// </summary>
		/// <param name="strMapPositionD">[out] MapPositionD Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_MapPositionD(
						[MarshalAs(UnmanagedType.BStr)]out string strMapPositionD
		);


		/// <summary>
		/// Method for setting a value of MapPositionD
		/// </summary>
		/// <param name="strMapPositionD">[in] MapPositionD Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_MapPositionD(
						[In, MarshalAs(UnmanagedType.BStr)]string strMapPositionD
		);


		/// <summary>
		/// Method for getting a value of MapPositionX
		/// </summary>
		/// <param name="strMapPositionX">[out] MapPositionX Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_MapPositionX(
						[MarshalAs(UnmanagedType.BStr)]out string strMapPositionX
		);


		/// <summary>
		/// Method for setting a value of MapPositionX
		/// </summary>
		/// <param name="strMapPositionX">[in] MapPositionX Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_MapPositionX(
						[In, MarshalAs(UnmanagedType.BStr)]string strMapPositionX
		);


		/// <summary>
		/// Method for getting a value of MapPositionY
		/// </summary>
		/// <param name="strMapPositionY">[out] MapPositionY Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_MapPositionY(
						[MarshalAs(UnmanagedType.BStr)]out string strMapPositionY
		);


		/// <summary>
		/// Method for setting a value of MapPositionY
		/// </summary>
		/// <param name="strMapPositionY">[in] MapPositionY Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_MapPositionY(
						[In, MarshalAs(UnmanagedType.BStr)]string strMapPositionY
		);


		/// <summary>
		/// Method for getting a value of MapPositionZ
		/// </summary>
		/// <param name="strMapPositionZ">[out] MapPositionZ Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_MapPositionZ(
						[MarshalAs(UnmanagedType.BStr)]out string strMapPositionZ
		);


		/// <summary>
		/// Method for setting a value of MapPositionZ
		/// </summary>
		/// <param name="strMapPositionZ">[in] MapPositionZ Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_MapPositionZ(
						[In, MarshalAs(UnmanagedType.BStr)]string strMapPositionZ
		);


		/// <summary>
		/// Method for getting a value of GlobalTime
		/// </summary>
		/// <param name="strGlobalTime">[out] GlobalTime Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_GlobalTime(
						[MarshalAs(UnmanagedType.BStr)]out string strGlobalTime
		);


		/// <summary>
		/// Method for setting a value of GlobalTime
		/// </summary>
		/// <param name="strGlobalTime">[in] GlobalTime Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_GlobalTime(
						[In, MarshalAs(UnmanagedType.BStr)]string strGlobalTime
		);


		/// <summary>
		/// Method for getting a value of Longitude
		/// </summary>
		/// <param name="strLongitude">[out] Longitude Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Longitude(
						[MarshalAs(UnmanagedType.BStr)]out string strLongitude
		);


		/// <summary>
		/// Method for setting a value of Longitude
		/// </summary>
		/// <param name="strLongitude">[in] Longitude Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Longitude(
						[In, MarshalAs(UnmanagedType.BStr)]string strLongitude
		);


		/// <summary>
		/// Method for getting a value of Latitude
		/// </summary>
		/// <param name="strLatitude">[out] Latitude Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Latitude(
						[MarshalAs(UnmanagedType.BStr)]out string strLatitude
		);


		/// <summary>
		/// Method for setting a value of Latitude
		/// </summary>
		/// <param name="strLatitude">[in] Latitude Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Latitude(
						[In, MarshalAs(UnmanagedType.BStr)]string strLatitude
		);


		/// <summary>
		/// Method for getting a value of Altitude
		/// </summary>
		/// <param name="strAltitude">[out] Altitude Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Altitude(
						[MarshalAs(UnmanagedType.BStr)]out string strAltitude
		);


		/// <summary>
		/// Method for setting a value of Altitude
		/// </summary>
		/// <param name="strAltitude">[in] Altitude Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_Altitude(
						[In, MarshalAs(UnmanagedType.BStr)]string strAltitude
		);


		/// <summary>
		/// Method for getting a value of GPSHeading
		/// </summary>
		/// <param name="strGPSHeading">[out] GPSHeading Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_GPSHeading(
						[MarshalAs(UnmanagedType.BStr)]out string strGPSHeading
		);


		/// <summary>
		/// Method for setting a value of GPSHeading
		/// </summary>
		/// <param name="strGPSHeading">[in] GPSHeading Automation Tag</param>
		/// <returns>HRESULT</returns>
		[PreserveSig()]
		[return: MarshalAs(UnmanagedType.U4)]
		uint put_GPSHeading(
						[In, MarshalAs(UnmanagedType.BStr)]string strGPSHeading
		);


	}
}
