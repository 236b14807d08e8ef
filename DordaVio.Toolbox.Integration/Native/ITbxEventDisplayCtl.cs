using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEventDisplayCtl

	/// <summary>
	/// Dual interface: the property order defines both the vtable and dispatch layout, so members
	/// must not be reordered.
	/// </summary>
	[ComImportAttribute()]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[GuidAttribute("690069CD-3072-478B-B6B0-711B7CE5D693")]
	internal interface ITbxEventDisplayCtl {
		DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance { get; set; }

		DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle { get; set; }

		/// <summary>
		/// Colours are passed as raw 32-bit values.
		/// </summary>
		uint BorderColor { get; set; }

		bool TabStop { get; set; }

		string Caption { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

		bool Enabled { get; set; }

		uint BackColor { get; set; }

		uint ForeColor { get; set; }

		/// <summary>
		/// let_Font and the Font setter are separate slots; removing either shifts every later
		/// member.
		/// </summary>
		void let_Font([In] [MarshalAs(UnmanagedType.Interface)] object ppFont);

		object Font { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In] [param: MarshalAs(UnmanagedType.Interface)] set; }

		uint GridColor { get; set; }

		bool ShowGrid { get; set; }

		bool ShowHeader { get; set; }

		bool ShowTime { get; set; }

		bool ShowSource { get; set; }

		bool ShowCategory { get; set; }

		bool ShowMessage { get; set; }

		DordaVio.Toolbox.Integration.Enumerations.EventPlacement EventsOrder { get; set; }

		/// <summary>
		/// Same let/set pair as Font, for the header font.
		/// </summary>
		void let_HeaderFont([In] [MarshalAs(UnmanagedType.Interface)] object ppFont);

		object HeaderFont { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In] [param: MarshalAs(UnmanagedType.Interface)] set; }
	}

	#endregion
}
