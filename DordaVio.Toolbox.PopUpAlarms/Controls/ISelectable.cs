namespace DordaVio.Toolbox.PopUpAlarms.Controls
{
	/// <summary>
	/// Defines an interface for selectable objects
	/// </summary>
	interface ISelectable
	{
		/// <summary>
		/// True if the item is currently selected, false otherwise
		/// </summary>
		bool IsSelected { get; set; }
	}
}
