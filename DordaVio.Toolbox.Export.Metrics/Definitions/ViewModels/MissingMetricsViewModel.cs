/*
 * Holds, read-only, a configuration name, the missing names and two flags for a missing-metrics
 * prompt, plus an enum of the user's four possible answers.
 */
using System.Collections.Generic;
using Qualefen.UI;

namespace DordaVio.Toolbox.Export.Metrics.Definitions.ViewModels
{
	public enum MissingMetricsUserChoice
	{
		IgnoreOnce,
		IgnoreAlways,
		Disable,
		Cancel
	}

	class MissingMetricsViewModel
	{
		public MissingMetricsViewModel(string configurationName, IEnumerable<string> missingNames,
			bool allUnavailable, bool isAutoExport)
		{
			ConfigurationName = configurationName;
			MissingNames = missingNames;
			AllUnavailable = allUnavailable;
			IsAutoExport = isAutoExport;
		}

		public string ConfigurationName { get; }

		/// <summary>
		/// Stored as given, so a lazy sequence is enumerated again on each read.
		/// </summary>
		public IEnumerable<string> MissingNames { get; }

		public bool AllUnavailable { get; }

		public bool IsAutoExport { get; }
	}
}
