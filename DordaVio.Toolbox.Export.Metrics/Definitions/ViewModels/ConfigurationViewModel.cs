/*
 * View model for editing one export configuration, which it also hands to its DefinitionViewModel
 * base. It exposes three commands. Two of them open a ChooseQuantifiedNamesWindow over the
 * configuration's Metrics or AutoExportEvents collection, offering names gathered from the ADM
 * property sets. The third lets the file format's save dialog replace OutputFilePathOverride. The
 * constructor sorts the default views of both collections by Name, and static properties build
 * branded lap labels once and cache them for every instance.
 */
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Qualefen.UI;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Branding;
using DordaVio.Toolbox.Controls.Controls;
using DordaVio.Toolbox.Controls.Definitions.ViewModels;
using DordaVio.Toolbox.Metrics.Export;

using ListSortDirection = System.ComponentModel.ListSortDirection;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using SortDescription = System.ComponentModel.SortDescription;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	public class ConfigurationViewModel : DefinitionViewModel
	{
		public Configuration Configuration { get; }

		/// <summary>
		/// Set as Owner of each chooser window opened by the browse commands, so those dialogs sit
		/// over the editor window.
		/// </summary>
		readonly Window m_parent;

		internal ConfigurationViewModel(Window parent, Configuration configuration)
			:base(configuration)
		{
			m_parent = parent;
			Configuration = configuration;

			// GetDefaultView returns the view shared by every binding on that same collection, so
			// this Name sort applies wherever Metrics is bound directly; the same holds for
			// AutoExportEvents below.
			CollectionViewSource.GetDefaultView(Configuration.Metrics).SortDescriptions.Add(
				new SortDescription("Name",
					ListSortDirection.Ascending));

			CollectionViewSource.GetDefaultView(Configuration.AutoExportEvents).SortDescriptions.Add(
				new SortDescription("Name",
					ListSortDirection.Ascending));

			BrowseMetrics = new SimpleCommand(OnBrowseMetrics);
			BrowseOutputFile = new SimpleCommand(OnBrowseOutputFile);
			BrowseEvents = new SimpleCommand(OnBrowseEvents);
		}

		public SimpleCommand BrowseMetrics { get; }

		/// <summary>
		/// Opens a window to choose the metrics.
		/// </summary>
		void OnBrowseMetrics()
		{
			// Each metric property set is indexed by the display name of the standard TagName
			// property, and that entry's value must be a QuantifiedName for the cast below to
			// succeed.
			var tagNamePropertyName = MetricPropertyFactory.GetStandardPropertyDisplayName(
				StandardMetricProperty.TagName);

			var availableMetrics = Configuration.Configurations.ADM.MetricProperties.Values
				.Select(ps => (QuantifiedName)ps[tagNamePropertyName].Value)
				.ToList();

			// The window receives the configuration's own Metrics collection and the available
			// names, and is disposed once ShowDialog returns; nothing here reads a result back.
			using(var window = new ChooseQuantifiedNamesWindow(Configuration.Metrics, availableMetrics,
				DefinitionsResources.MetricsName))
			{
				window.Owner = m_parent;
				window.ShowDialog();
			}
		}

		public SimpleCommand BrowseOutputFile { get; }

		/// <summary>
		/// Opens a common file dialog to browse the output file.
		/// </summary>
		void OnBrowseOutputFile()
		{
			// BrowseToSave starts from the current override and returns true only when a file was
			// chosen, so cancelling leaves OutputFilePathOverride unchanged.
			string browsedFile;

			// If the user selects a file, update
			if(Configuration.FileFormat.BrowseToSave(
				Configuration.OutputFilePathOverride,
				out browsedFile))
			{
				Configuration.OutputFilePathOverride = browsedFile;
			}
		}

		public SimpleCommand BrowseEvents { get; }

		/// <summary>
		/// Opens a window to choose the events.
		/// </summary>
		void OnBrowseEvents()
		{
			var standardPropName = EventPropertyFactory.GetStandardPropertyDisplayName(
				StandardEventProperty.Name);

			// Event names come from each event property set's standard Name entry, cast to string
			// and wrapped as string-quantity QuantifiedNames, so both chooser windows work on the
			// same item type.
			var availableEvents = Configuration.Configurations.ADM.EventProperties.Values
				.Select(ps => ps[standardPropName].Value)
				.Select(en => new QuantifiedName((string)en, Quantity.String))
				.ToList();

			using(var window = new ChooseQuantifiedNamesWindow(
				Configuration.AutoExportEvents,
				availableEvents,
				DefinitionsResources.EventsName))
			{
				window.Owner = m_parent;
				window.ShowDialog();
			}
		}

		/// <summary>
		/// Creates and disposes a BrandingInfo for each lookup; the properties below call it only
		/// while their cached field is still null.
		/// </summary>
		static string GetBrandedText(BrandingText name)
		{
			using(var branding = new BrandingInfo())
				return branding.GetBrandedText(name, BrandingCapitalisation.TitleCase);
		}

		/// <summary>
		/// Joins the OutLap and LapName texts with one space on first use and keeps the result in a
		/// static field, so later reads from any instance skip the branding lookups.
		/// </summary>
		public static string BrandedOutLapText
		{
			get
			{
				if(s_brandedOutLapText == null)
				{
					s_brandedOutLapText = GetBrandedText(BrandingText.OutLap) + " " + GetBrandedText(BrandingText.LapName);
				}
				return s_brandedOutLapText;
			}
		}

		public static string BrandedInLapText
		{
			get
			{
				if(s_brandedInLapText == null)
				{
					s_brandedInLapText = GetBrandedText(BrandingText.InLap) + " " + GetBrandedText(BrandingText.LapName);
				}
				return s_brandedInLapText;
			}
		}

		/// <summary>
		/// Unlike the joined texts above, a null result from GetBrandedText is not cached here, so
		/// the lookup repeats on the next read.
		/// </summary>
		public static string BrandedLapText
		{
			get
			{
				if(s_brandedLapText == null)
				{
					s_brandedLapText = GetBrandedText(BrandingText.LapName);
				}
				return s_brandedLapText;
			}
		}
		/// <summary>
		/// Lazy caches behind the three properties above; null means not yet computed.
		/// </summary>
		private static string s_brandedOutLapText;
		private static string s_brandedInLapText;
		private static string s_brandedLapText;
	}
}
