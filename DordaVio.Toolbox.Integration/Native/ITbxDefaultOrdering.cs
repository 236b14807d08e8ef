/*
 * Exposes a native object's default sort order as one read-write property marshalled as an
 * unsigned 32-bit value; without PreserveSig, a failing HRESULT from get or set surfaces as a .NET
 * exception.
 */
using System;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDefaultOrdering.
	/// </summary>
	[ComImport, Guid("430177E2-7ED4-4658-A4C4-EEBA2BD41C09"),
		 InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
	internal interface ITbxDefaultOrdering
    {
        SortOrder DefaultSortOrder { [return: MarshalAs(UnmanagedType.U4)] get; 
            [param: In, MarshalAs(UnmanagedType.U4)] set; }
    }
}
