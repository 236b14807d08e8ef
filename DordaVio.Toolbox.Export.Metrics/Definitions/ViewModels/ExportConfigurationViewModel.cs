/*
 * Wraps one Configuration as a selectable item in the export dialog, passing it to the base class
 * and showing its Comment as the description.
 */
using DordaVio.Toolbox.Controls.Definitions.ViewModels;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	public class ExportConfigurationViewModel : ImportExportDefinitionViewModel
	{
		public Configuration Configuration { get; }

		internal ExportConfigurationViewModel(Configuration configuration)
			:base(configuration)
		{
			Configuration = configuration;
		}

		public override string Description
		{
			get { return Configuration.Comment; }
		}
	}
}
