using System.Runtime.InteropServices;

namespace DordaVio.Toolbox.Integration.Native
{
	#region interface: ITbxEventSelect

	/// <summary>
	/// Dual interface with the same common control properties as the display control, but in a
	/// different order; each interface keeps its own order.
	/// </summary>
	[ComImportAttribute()]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
	[GuidAttribute("CD2856D7-238C-49E8-827D-DA11F3948E77")]
	internal interface ITbxEventSelect {
		uint BorderColor { get; set; }

		DordaVio.Toolbox.Integration.Enumerations.BorderStyle BorderStyle { get; set; }

		bool TabStop { get; set; }

		string Caption { get; [param: In] [param: MarshalAs(UnmanagedType.BStr)] set; }

		DordaVio.Toolbox.Integration.Enumerations.Appearance Appearance { get; set; }

		bool Enabled { get; set; }
	}

	#endregion
}
