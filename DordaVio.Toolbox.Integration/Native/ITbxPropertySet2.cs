using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native {

	/// <summary>
	/// The ITbxPropertySet2 interface
	/// </summary>
	[ComImport]

	[Guid("2DF36E1C-DFA9-42B5-BCBF-8AF2C8D6B1BC")]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]

	interface ITbxPropertySet2 : ITbxPropertySet {
				
		#region Methods

		/// <summary>
		/// Gets the value of the property for the given name.
		/// </summary>
		/// <param name="strName">The name of th property to get the value for</param>
		/// <param name="value">The value of the property</param>
		/// <returns>A TBX_ERROR_CODE reVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 GetPropertyValue([In][MarshalAs(UnmanagedType.BStr)] String strName, out object value);

		/// <summary>
		/// Sets the value of a property for a given name
		/// </summary>
		/// <param name="strName">The name of the property</param>
		/// <param name="value">The value of the property</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 PutPropertyValue([In][MarshalAs(UnmanagedType.BStr)] String strName, [In] object value);

		/// <summary>
		/// Removes a property from the set for a given name
		/// </summary>
		/// <param name="strName">The name of the property</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 Remove([In][MarshalAs(UnmanagedType.BStr)] String strName);

		/// <summary>
		/// Gets the property array for the given object
		/// </summary>
		/// <param name="aProperties">The properties as an array</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_Properties([MarshalAs(UnmanagedType.SafeArray)] out TbxProperty[] aProperties);

		/// <summary>
		/// Sets a the properties in the set for the given object as an array
		/// </summary>
		/// <param name="aProperties">The properties as an array</param>
		/// <returns>A TBX_ERROR_CODE retVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 put_Properties([In][MarshalAs(UnmanagedType.SafeArray)] TbxProperty[] aProperties);

		/// <summary>
		/// Gets the value of the property
		/// </summary>
		/// <param name="strName">The name of th property to get the value for</param>
		/// <param name="property">The property to retrieve</param>
		/// <returns>A TBX_ERROR_CODE reVal</returns>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 GetProperty([In][MarshalAs(UnmanagedType.BStr)] String strName, out TbxProperty property);

		#endregion
	}
}
