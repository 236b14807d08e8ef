/*
 * Declares the callback a native ordering source invokes when its default sort order changes,
 * passing itself so the listener can read the new DefaultSortOrder value from it.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// Summary description for ITbxDefaultOrderingNotifications.
	/// </summary>
	[ComImport, Guid("2788F5DC-2DEB-4FDE-B788-F481FE46FDED"), 
	 InterfaceType(ComInterfaceType.InterfaceIsIUnknown), ComVisible(true)]
	internal interface ITbxDefaultOrderingNotifications
	{
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DefaultSortOrderChanged(
            [In, MarshalAs(UnmanagedType.Interface)]
            ITbxDefaultOrdering ordering);
	}
}
