/*
 * Declares a COM collection of groups with a count, lookup by index, add, and remove by index.
 * Each method returns its HRESULT as a UInt32 and hands results back through out parameters.
 */
using System;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3051bd7b-6552-4c91-b66f-c33e8f02b3f9")]
    [ComVisible(true)]
    interface ITbxGroups
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
        UInt32 get_Count([Out, MarshalAs(UnmanagedType.I4)] 
								out Int32 count);
        /// <summary>
        /// The group is meaningful only when the returned HRESULT indicates success, so check the
        /// code before using the out value.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 Item(	[In, MarshalAs(UnmanagedType.I4)]
							Int32 index,
							[Out, MarshalAs(UnmanagedType.Interface)]
							out ITbxGroup group);
			
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 Add([In, MarshalAs(UnmanagedType.Interface)]
							ITbxGroup group);
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.U4)]
		UInt32 Remove([In, MarshalAs(UnmanagedType.I4)]
							Int32 index);
    }
} // namespace
