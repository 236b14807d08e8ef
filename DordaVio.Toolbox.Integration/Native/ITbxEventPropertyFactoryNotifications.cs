using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEventPropertyFactoryNotifications

	/// <summary>
	/// Callback interface; each method receives the affected key, or the factory whose data
	/// changed.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComImportAttribute()]
	[GuidAttribute("4E204134-E158-42f8-839E-B5F9C4C032F3")]
	[ComVisible(true)]
    internal interface ITbxEventPropertyFactoryNotifications {
		
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint PropertySetAdded([In] [MarshalAs(UnmanagedType.BStr)] string keyName);
		
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint PropertySetRemoved([In] [MarshalAs(UnmanagedType.BStr)] string keyName);

		/// <summary>
		/// Passes the whole factory rather than a key.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint DataChanged([In] [MarshalAs(UnmanagedType.Interface)] ITbxEventPropertyFactory eventPropertyFactory);

		/// <summary>
		/// The receiver answers through canRemove, so one object can decide removal for a key.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		uint QueryRemove([In] [MarshalAs(UnmanagedType.BStr)] 
		                 string keyName, out DordaVio.DataAnalysis.RemoveOption canRemove);
	}

	#endregion
}
