namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	/// <summary>
	/// Shared by import and export so both accept the same file extension and header.
	/// </summary>
	internal sealed class ImportExportResources
	{
		/// <summary>
		/// The file extension for import/export configuration files.
		/// </summary>
		public const string FileExtension = "pimet";

		/// <summary>
		/// The file header for the import/export configuration files.
		/// </summary>
		public const string FileHeader = "PiToolboxMetricExportConfigurations";
	}
}
