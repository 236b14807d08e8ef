using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native {
	#region interface: ITbxEventPropertyFactoryHelper

	/// <summary>
	/// Merge takes both arguments as [In] interface pointers and returns only an HRESULT.
	/// </summary>
	[ComImportAttribute()]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]
	[GuidAttribute("9FF5D11E-FA3A-4385-84C8-4B479395EC88")]
	internal interface ITbxEventPropertyFactoryHelper {
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint Merge([In] [MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory eventPropertyFactory,
		           [In] [MarshalAs(UnmanagedType.Interface)] ITbxOuting outing);
	}

	#endregion
}
