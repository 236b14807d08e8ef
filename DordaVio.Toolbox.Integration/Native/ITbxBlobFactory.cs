using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

//
// This file contains an interface that has been created for COM Interop only.
// It contains references to managed or non-COM compatable types and as such is
// not part of the Data Model or Public API.
//
namespace DordaVio.Toolbox.Integration.Native {
	/// <summary>
	/// Interface used on data factory for blob extension
	/// </summary>
	[ComImport, System.Runtime.InteropServices.ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("E2E4C165-1A5E-4c1a-8AA4-3A025B0AEE3E")]
    internal interface ITbxBlobFactory: ITbxDataFactory
    {
		/// <summary>
		/// Retrieves the ITbxDataNames object
		/// </summary>
		/// <returns>
		/// Returns a hr.  If successful, also sets Names to the ITbxDataNames object
		/// </returns>
		/// <remarks>
		/// Does not call AddRef for the out pointer
		/// The ITbxDataNames object is in a suspended state until ITbxDataNames::Resume() is called
		/// </remarks>       
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_Names([MarshalAs(UnmanagedType.Interface)] out DordaVio.Toolbox.Integration.Native.ITbxDataNames names);

		/// <summary>
		/// Retrieves the current data selection object
		/// </summary>
		/// <param name="ds">The output DordaVio.Toolbox.Integration.Native.ITbxDataSelection interface</param>
		/// <returns>If successful, sets ds to the current ITbxDataSelection object</returns>
		/// <remarks>Note this does NOT call ITbxDataSelection::AddRef()</remarks>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_DataSelection(
			[MarshalAs(UnmanagedType.Interface)] out DordaVio.Toolbox.Integration.Native.ITbxDataSelection ds);

		/// <summary>
		/// Sets the current data selection object
		/// </summary>
		/// <param name="ds">The DordaVio.Toolbox.Integration.Native.ITbxDataSelection object</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 put_DataSelection(
			[In][MarshalAs(UnmanagedType.Interface)] DordaVio.Toolbox.Integration.Native.ITbxDataSelection ds);

		/// <summary>
		/// Retrieves the ADM that this data object is associated with.
		/// </summary>
		/// <param name="adm">The returned ADM</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 get_ADM(
			[MarshalAs(UnmanagedType.Interface)] out DordaVio.Toolbox.Integration.Native.ITbxADM adm);

		/// <summary>
		/// Sets the ADM to use for this data object.
		/// </summary>
		/// <param name="adm">The ADM to use for this data object</param>
		/// <returns>A hr</returns>
		/// <remarks>
		/// This method does NOT AddRef the passed object
		/// </remarks>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 put_ADM(
			[In][MarshalAs(UnmanagedType.Interface)] 
			DordaVio.Toolbox.Integration.Native.ITbxADM adm
		);

		/// <summary>
		/// Fetches the icon for a data object that has this quantified name
		/// </summary>
		/// <param name="strQuantifiedName">The name of the object to get an icon for</param>
		/// <param name="icon">The returned icon, valid only if the call returns S_OK</param>
		/// <returns>A hr</returns>
		/// <remarks>
		/// Returns S_OK or S_FALSE if an icon was not found
		/// </remarks>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		new UInt32 GetIcon(
			[In][MarshalAs(UnmanagedType.BStr)] string strQuantifiedName, 
			[MarshalAs(UnmanagedType.Interface)] out IPicture icon
		);

		/// <summary>
		/// Retrieves a blob object from this factory
		/// </summary>
		/// <param name="strName">The friendly name of the blob to retrieve</param>
		/// <param name="blob">The returned interface to the blob.</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 GetBlob(
			[In][MarshalAs(UnmanagedType.BStr)] string strName, 
			[MarshalAs(UnmanagedType.Interface)] out DordaVio.Toolbox.Integration.Native.ITbxBlob blob
		);
        
		/// <summary>
		/// Creates a new Blob for this factory
		/// </summary>
		/// <param name="strName">The name of the blob to create</param>
		/// <param name="strGUID">The GUID identifier of the blob</param>
		/// <returns>A hr</returns>
		/// <remarks>
		/// If the blob exists already,  removes any data in it. Modifies this factory's data store to contain 
		/// the new blob.
		/// </remarks>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 AddNew(
			[In][MarshalAs(UnmanagedType.BStr)] string strName, 
			[In][MarshalAs(UnmanagedType.BStr)] string strGUID
		);

		/// <summary>
		/// Modifies the data of a blob
		/// </summary>
		/// <param name="strName">The name of the blob</param>
		/// <param name="aData">The array of data to insert into the blob</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Modify(
			[In][MarshalAs(UnmanagedType.BStr)] string strName, 
			[In][MarshalAs(UnmanagedType.SafeArray)] ref byte[] aData
		);

		/// <summary>
		/// Removes the blob object from consideration / storage by this factory
		/// </summary>
		/// <param name="strName">The name of the blob to remove</param>
		/// <returns>A hr</returns>
		[PreserveSig]
		[return: MarshalAs(UnmanagedType.U4)]
		UInt32 Remove(
			[In][MarshalAs(UnmanagedType.BStr)] string strName);
    }
}
