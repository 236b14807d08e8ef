/*
 * Export dialog model. It lists the given configurations as ExportConfigurationViewModel items
 * under one section and supplies the file filter, extension and header that the ExportViewModel
 * base uses. CloneSelectedDefinitions returns a fresh Configurations on the same ADM, holding
 * clones of just the selected items, each cloned against that new collection.
 */
using System;
using System.Globalization;
using System.Linq;

using DordaVio.Toolbox.Controls.Definitions.ViewModels;
using DordaVio.Toolbox.Controls.Utility;

using ImportExportCollection = DordaVio.Toolbox.Controls.Definitions.ViewModels.ImportExportCollection;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	public sealed class ExportConfigurationsViewModel : ExportViewModel
	{
		/// <summary>
		/// Hides the base member with new; the section added in the constructor is built from this
		/// typed collection's items.
		/// </summary>
		public new CollectionViewModel<Configuration, ExportConfigurationViewModel> Configurations { get; private set; }

		readonly Configurations m_definitions;

		internal ExportConfigurationsViewModel(Configurations definitions)
			:base(definitions)
		{
			// Ensure validity
			if(definitions == null)
				throw new ArgumentNullException("definitions");

			m_definitions = definitions;

			Configurations = new CollectionViewModel<Configuration, ExportConfigurationViewModel>(
				m_definitions.Items,
				member => new ExportConfigurationViewModel(member),
				vm => vm.Configuration);

			base.AddCollection(DefinitionsResources.ConfigurationsSection, new ImportExportCollection(Configurations.Items));
		}

		protected override string BrowseFilter
		{
			get
			{
				// The file extension is the only format argument passed to the resource filter
				// pattern.
				return String.Format(
					CultureInfo.CurrentCulture,
					DefinitionsResources.BrowseFilterFormat,
					ImportExportResources.FileExtension);
			}
		}

		protected override string FileExtension
		{
			get { return ImportExportResources.FileExtension; }
		}

		protected override string FileHeader
		{
			get { return ImportExportResources.FileHeader; }
		}

		protected override DordaVio.Toolbox.Controls.Definitions.Definitions CloneSelectedDefinitions()
		{
			var configs = new Configurations(m_definitions.ADM);

			// Clones follow the order of Items; with nothing selected the returned collection is
			// empty.
			foreach(var configsVM in Configurations.Items.Where(c => c.IsSelected))
			{
				var configsClone = (Configuration) configsVM.Configuration.Clone(configs);
				configs.Items.Add(configsClone);
			}

			return configs;
		}
	}
}
