/*
 * Declares the COM callback interface that native code calls when a quantity-to-color mapping
 * changes or is terminating; each call passes the ITbxQuantityToColorMapping that raised it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {

	[ComImport(), Guid("7782DCFD-0A27-459A-86E6-D80DB9D4C7A6"), ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxQuantityToColorMappingNotifications {

		/// <summary>
		/// Hands the listener the changed Quantity and its new color directly, both as 4-byte
		/// unsigned values.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint MappingChanged(
            [In, MarshalAs(UnmanagedType.Interface)]ITbxQuantityToColorMapping caller,
            [In, MarshalAs(UnmanagedType.U4)] Quantity daeQty,
            [In, MarshalAs(UnmanagedType.U4)] uint color);

		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint Terminating(
            [In, MarshalAs(UnmanagedType.Interface)]ITbxQuantityToColorMapping caller);
	}
}
