using System;
using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEventDisplayCtl2

	/// <summary>
	/// Repeats every ITbxEventDisplayCtl member in the same order, then appends new ones; the
	/// shared prefix must stay identical.
	/// </summary>
	[ComImportAttribute()]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[GuidAttribute("625998E7-FAD1-4200-8201-C12471177851")]
	internal interface ITbxEventDisplayCtl2 {
		DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance { get; set; }

		DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle { get; set; }

		uint BorderColor { get; set; }

		bool TabStop { get; set; }

		string Caption { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

		bool Enabled { get; set; }

		uint BackColor { get; set; }

		uint ForeColor { get; set; }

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

		void let_HeaderFont([In] [MarshalAs(UnmanagedType.Interface)] object ppFont);

		object HeaderFont { [return: MarshalAs(UnmanagedType.Interface)] get; [param: In] [param: MarshalAs(UnmanagedType.Interface)] set; }

		/// <summary>
		/// Members added after HeaderFont go at the end so earlier slots keep their positions.
		/// </summary>
		bool GroupEvents { get; set; }

		/// <summary>
		/// Passed as a raw pointer; the marshaller does not convert or free what it points to.
		/// </summary>
		IntPtr HiddenPriorities { get; set; }
	}

	#endregion
}
