/*
 * Declares an IUnknown-based COM callback interface for group events: a change to a group's
 * contents or name, a pending removal and an actual removal, and a named item added to or removed
 * from a group. Each method receives the affected group as a COM interface pointer. Each returns
 * its HRESULT as a UInt32 because of PreserveSig, so no exception crosses the boundary.
 */
using System;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("BD344D34-3508-4A88-B057-AFE4EE7F402F")]
    [ComVisible(true)]
    interface ITbxGroupNotifications2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 ContentsChanged([In, MarshalAs(UnmanagedType.Interface)]
							    ITbxGroup group);
	    [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 NameChanged([In, MarshalAs(UnmanagedType.Interface)]
							    ITbxGroup group);
	    //Add methods to support monitor renaming/removing the groups
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 QueryRemove([In, MarshalAs(UnmanagedType.Interface)]
							    ITbxGroup group);

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 Removing([In, MarshalAs(UnmanagedType.Interface)]
							    ITbxGroup group);
	    //Add methods to inform Add/remove channels in a group

        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 ItemRemoved([In, MarshalAs(UnmanagedType.Interface)]
								ITbxGroup group,
								[In, MarshalAs(UnmanagedType.BStr)] string strName);
        /// <summary>
        /// The item name arrives as a BSTR, which the marshaller converts to a managed string for
        /// the duration of the call.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 ItemAdded([In, MarshalAs(UnmanagedType.Interface)]
								ITbxGroup group,
								[In, MarshalAs(UnmanagedType.BStr)] string strName);
    }
}
