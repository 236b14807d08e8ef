namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
	/// <summary>
	/// Interface for elements that
	/// are the root of the persisted definitions
	/// data hierarchy that require the persisted
	/// state changed events to be fired.
	/// </summary>
	public interface IPersistenceRootElement
	{
		/// <summary>
		/// Fires the persisted state changed event
		/// to tell subscribers that a change has been
		/// made that requires the definitions to be
		/// saved to disk.
		/// </summary>
		void FirePersistedStateChanged();
	}
}
