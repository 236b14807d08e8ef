using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
	/// <summary>
	/// Enumeration that identifies the source of a bit
	/// in a bit field monitor.
	/// </summary>
	[EnumResourceManagerForLabels( typeof (DefinitionsResources) )]
	public enum SourceType
	{
		/// <summary>
		/// The source refers to a channel.
		/// </summary>
		Channel,

		/// <summary>
		/// The source refers to a bit field channel.
		/// </summary>
		BitFieldChannel
	}
}
