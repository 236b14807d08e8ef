/*
 * Wraps one Configuration as an item in the import dialog, exposing it and showing its Comment as
 * the description; IsConflict and the change events are inherited.
 */
using DordaVio.Toolbox.Controls.Definitions.ViewModels;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	public sealed class ImportConfigurationViewModel : ImportDefinitionViewModel
	{
		public Configuration Configuration { get; }

		internal ImportConfigurationViewModel(Configuration configuration)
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
