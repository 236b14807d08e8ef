using Qualefen.UI.Converters;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
	/// <summary>
	/// Choice of how to resolve a name clash between a definition being imported and an existing
	/// target definition.
	/// </summary>
	[EnumResourceManagerForLabels( typeof (DefinitionsResources) )]
	public enum ImportAction
	{
		/// <summary>
		/// Indicates the source definition should be
		/// renamed to not clash with an existing target definition.
		/// </summary>
		Rename,

		/// <summary>
		/// Indicates that the target definition should be deleted before the
		/// objects is imported from source.
		/// </summary>
		Overwrite
	}
}
