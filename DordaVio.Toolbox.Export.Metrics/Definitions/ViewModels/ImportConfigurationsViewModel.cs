/*
 * Import dialog model. A file is read into a private Configurations on the target's ADM, and each
 * read configuration is wrapped and flagged as a conflict if its name already exists in the target
 * or repeats among the read items. The items view shows only flagged items. Selection, name and
 * action changes re-run ValidateConfigurations, which validates flagged items against both lists
 * and sets the section's HasConflicts. OnImport clones a configuration into the target under its
 * shown name, replacing a same-named target entry.
 */
using System;
using System.IO;
using System.Globalization;
using System.Linq;

using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.Controls.Definitions.ViewModels;
using DordaVio.Toolbox.Controls.Utility;

using ImportExportCollection = DordaVio.Toolbox.Controls.Definitions.ViewModels.ImportExportCollection;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	public sealed class ImportConfigurationsViewModel : ImportViewModel
	{
		public new CollectionViewModel<Configuration, ImportConfigurationViewModel> Configurations { get; private set; }

		/// <summary>
		/// Holds what was read from the file; it stays separate from the target until OnImport
		/// copies items across.
		/// </summary>
		readonly Configurations m_definitions;
		readonly Configurations m_importTarget;
		/// <summary>
		/// Section handle whose HasConflicts flag ValidateConfigurations keeps current.
		/// </summary>
		ImportExportCollection m_configurations;

		internal ImportConfigurationsViewModel(Configurations importTarget)
			:base(importTarget)
		{
			if(importTarget == null)
				throw new ArgumentNullException("importTarget");

			m_definitions = new Configurations(importTarget.ADM);
			m_importTarget = importTarget;

			Configurations = new CollectionViewModel<Configuration, ImportConfigurationViewModel>(
				m_definitions.Items,
				member =>
				{
					var cl = new ImportConfigurationViewModel(member);
					cl.IsSelectedChanged += Configuration_IsSelectedChanged;
					cl.NameChanged += Configuration_NameChanged;
					cl.ActionChanged += Configuration_ActionChanged;

					// A conflict exists if either of the following are true:
					//	1a) This configuration shares a name with one on the target
					//	1b) This configuration shares a name with another configuration being imported
					var hasConflict =
						// (1a)
						m_importTarget.Items.Any(a => a.Name == cl.Name);

					// The count includes the item itself, hence > 1. It is taken only when the
					// item is wrapped, so it sees just the items already in m_definitions at that
					// moment, and IsConflict is not recomputed afterwards.
					hasConflict = hasConflict ||
						// (1b)
						m_definitions.Items.Count(a => a.Name == cl.Name) > 1;

					cl.IsConflict = hasConflict;

					return cl;
				},
				cl => cl.Configuration);

			// Non-conflicting items stay in Items but are hidden from this view.
			Configurations.ItemsView.Filter = a => ((ImportConfigurationViewModel)a).IsConflict;

			m_configurations = new ImportExportCollection(Configurations.Items);
			base.AddCollection(DefinitionsResources.ConfigurationsSection, m_configurations);
		}

		protected override string BrowseFilter
		{
			get
			{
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

		protected override void OnReset()
		{
			// Empties only the read buffer; the import target is not touched.
			m_definitions.Clear();
		}

		protected override bool OnDeserialize(BinaryReader reader)
		{
			m_definitions.Deserialize(reader);

			// A file that yields no configurations reports false.
			return m_definitions.Any();
		}

		protected override void OnParsedFile()
		{
			ValidateConfigurations();
			// Refresh re-applies the conflict filter to the newly read items.
			Configurations.ItemsView.Refresh();
		}

		protected override void OnImport(SelectableViewModelBase definition)
		{
			var vm = (ImportConfigurationViewModel) definition;

			// Perform the import action
			var configuration = (Configuration) vm.Configuration.Clone(m_importTarget);
			configuration.Name = vm.Name;
			// String == is an exact, case-sensitive match; removing the match first leaves the
			// target with the imported configuration under that name.
			var existingConfiguration = m_importTarget.Items.FirstOrDefault(c => c.Name == configuration.Name);
			if(existingConfiguration != null)
				m_importTarget.Remove(existingConfiguration);
			m_importTarget.Add(configuration);
		}

		void Configuration_IsSelectedChanged(object sender, EventArgs e)
		{
			ValidateConfigurations();
			// Tells bindings on AnySelected to re-read it after a selection change.
			OnPropertyChanged("AnySelected");
		}

		void Configuration_NameChanged(object sender, EventArgs e)
		{
			ValidateConfigurations();
		}

		void Configuration_ActionChanged(object sender, EventArgs e)
		{
			ValidateConfigurations();
		}

		void ValidateConfigurations()
		{
			// Only items flagged at creation are validated, each against the imported and target
			// lists. HasConflicts is true whenever at least one flagged item exists, whether or
			// not it is resolved.
			var targetHasConflicts = false;
			foreach(var vm in Configurations.Items)
			{
				if(vm.IsConflict)
				{
					targetHasConflicts = true;
					vm.Validate(Configurations.Items, m_importTarget.Items);
				}
			}
			m_configurations.HasConflicts = targetHasConflicts;

			OnPropertyChanged("AllConflictsResolved");
		}
	}
}
