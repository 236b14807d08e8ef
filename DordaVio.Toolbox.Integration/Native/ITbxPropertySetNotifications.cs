/*
 * Declares two COM callback interfaces that native code calls on a listener when a property set's
 * data changes. The second interface adds a notice that the set is terminating. Both are
 * IUnknown-based, so the order of the method declarations fixes their vtable slots and must match
 * the native layout.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {

	[ComImport(), Guid("B9173F0F-3610-4406-B34B-0699495B6D6B"), ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxPropertySetNotifications {
		/// <summary>
		/// PreserveSig returns the native HRESULT as the uint result instead of turning failures
		/// into exceptions, so an implementer returns its status code directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint DataChanged(
            [In, MarshalAs(UnmanagedType.Interface)]ITbxPropertySet caller,
            [In, MarshalAs(UnmanagedType.BStr)]string strPropName);
	}


	[ComImport(), Guid("0C15A668-E639-4215-A2FC-1FCF5479CCDD"), ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxPropertySetNotifications2 : ITbxPropertySetNotifications {

		/// <summary>
		/// The base method is redeclared with new because a ComImport interface's vtable is built
		/// only from its own declarations; without it, Terminating would take DataChanged's slot.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        new uint DataChanged(
            [In, MarshalAs(UnmanagedType.Interface)]ITbxPropertySet caller,
            [In, MarshalAs(UnmanagedType.BStr)]string strPropName);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminating(
            [In, MarshalAs(UnmanagedType.BStr)]string strPropName);
	}
}
