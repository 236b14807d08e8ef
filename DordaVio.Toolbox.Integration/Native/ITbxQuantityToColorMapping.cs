/*
 * Declares a COM interface that reads and writes a color for a given Quantity, passing both as
 * 4-byte unsigned values and returning each call's HRESULT as a uint.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace DordaVio.Toolbox.Integration.Native {

	[ComImport(), Guid("188FF020-5D0E-434F-8E3E-0A7C2AA9717A"), ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface ITbxQuantityToColorMapping {
		/// <summary>
		/// The native side fills color through the out parameter, so check the returned status
		/// before using it.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint GetMapping(	
            [In, MarshalAs(UnmanagedType.U4)] Quantity daeQty,
            [MarshalAs(UnmanagedType.U4)] out uint color);
		[MethodImpl(MethodImplOptions.PreserveSig)]
        [return: MarshalAs(UnmanagedType.U4)]
        uint SetMapping(	
            [In, MarshalAs(UnmanagedType.U4)] Quantity daeQty,
            [In, MarshalAs(UnmanagedType.U4)] uint color);
	}
}
