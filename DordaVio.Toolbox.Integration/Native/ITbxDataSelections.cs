/*
 * Declares a native collection of data selections that is read by count and then by index, with
 * each call returning its HRESULT as a uint instead of throwing.
 */
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDataSelections.
	/// </summary>
	[ComImport, Guid("EA3D33DF-A27B-4ca5-BFDA-432F99D4EEBC"),
		 InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
	internal interface ITbxDataSelections
	{
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Count([MarshalAs(UnmanagedType.I4)] out int nCount);

		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		uint get_Item([In, MarshalAs(UnmanagedType.I4)] int nIndex,
			[MarshalAs(UnmanagedType.Interface)] out ITbxDataSelection ds);
	}
}
