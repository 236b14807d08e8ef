using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxOuting4 interface
	/// </summary>
	[ComImport]
	[Guid("25E49BD6-3E76-4947-8B6E-6261C7BA1F64")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface ITbxOuting4 : ITbxOuting3 {

		#region Methods

		/// <summary>
		/// Get the Outing Caption/Name
		/// </summary>
		/// <param name="strCaption">The Caption String</param>
		/// <returns>A TBX_ERROR_CODEs retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_Caption([MarshalAs(UnmanagedType.BStr)] out String strCaption);

		/// <summary>
		/// Get an outing property set
		/// </summary>
		/// <param name="outingInfo">A reference to pass back the property set object</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_OutingInformation([MarshalAs(UnmanagedType.Interface)] out ITbxPropertySet outingInfo);

		/// <summary>
		/// Get a source for the data this outing represents. 
		/// The source and GUID must match the source and GUID of the instance 
		/// that stored the data, otherwise the source will reject it
		/// </summary>
		/// <param name="strSource">The outing source string</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_Source([MarshalAs(UnmanagedType.BStr)] out String strSource);

		/// <summary>
		/// Determines the format of the data within the data set of the outing so 
		/// that the stream reader knows what to expect
		/// </summary>
		/// <param name="type">The data set type</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_DataSetType([MarshalAs(UnmanagedType.I4)] out DataSetType type);

		/// <summary>
		/// Refresh this outing's information from their original source
		/// </summary>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 Refresh();

		/// <summary>
		/// Gets the outing time offset
		/// </summary>
		/// <param name="nOffset">The offset in usec</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_TimeOffset([MarshalAs(UnmanagedType.I8)] out Int64 nOffset);

		/// <summary>
		/// Gets the outing type GUID
		/// </summary>
		/// <param name="strGuid">The GUIDString</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_TypeGUID([MarshalAs(UnmanagedType.BStr)] out String strGuid);

		/// <summary>
		/// Gets status channel definitions
		/// </summary>
		/// <param name="statusDefs">The status channel definitions in the form of an interface object</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_StatusChannelDefinitions([MarshalAs(UnmanagedType.Interface)] out ITbxStatusChannelDefinitions statusDefs);

		/// <summary>
		/// Gets the replacement properties
		/// </summary>
		/// <param name="bReplace">A flag to determine if swapping properties for replay or not</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_ReplaceProperties([MarshalAs(UnmanagedType.Bool)] out bool bReplace);

		#endregion
	}
}
