/*
 * Declares a COM interface that exposes one read-only ChannelOrdering property.
 */
using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
	/// <summary>
	/// ITbxChannelOrderingProperties
	/// </summary>
	[ComImport][ComVisible(true), Guid("F8F7003B-B2AA-4649-B6A9-B12504CDF601")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxChannelOrderingProperties
	{
		/// <summary>
		/// Without PreserveSig, a failing HRESULT from this getter is thrown as an exception.
		/// </summary>
		ITbxOrdering ChannelOrdering {[return: MarshalAs(UnmanagedType.Interface)] get;}
    }
}
