using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.Dash.Controls;

namespace DordaVio.Toolbox.Displays.Dash.ConfigurationPages
{
	/// <summary>
	/// The dashes of the data selections: the names in each data selection's configured displays
	/// blob, read through the blob loader the Dash display shares for that data selection.
	/// </summary>
	internal sealed class DashSelectionDataCache : SelectionDataCache<String>
	{
		private static readonly Icon s_dashIcon = Icon.FromHandle(new Bitmap(typeof(DashControl), "DashControl.png").GetHicon());

		private readonly Dictionary<DataSelection, DashDisplayBlobLoader> m_loaders = new Dictionary<DataSelection, DashDisplayBlobLoader>();

		public DashSelectionDataCache(DashSelectionConfigurationPage configurationPage)
			: base(configurationPage)
		{
		}

		protected override void OnHookupAdm()
		{
		}

		protected override void OnUnhookAdm()
		{
		}

		protected override void OnHookupDataSelection(DataSelection dataSelection)
		{
			// Balanced by the Release in OnUnhookDataSelection.
			DashDisplayBlobLoader loader = DashDisplayBlobLoader.Get(dataSelection);
			m_loaders.Add(dataSelection, loader);
			loader.ConfiguredDisplays.IsValidChanged += ConfiguredDisplays_IsValidChanged;

			if (NamesRequested)
			{
				Add(GetNames(loader).ToList());
			}
		}

		protected override void OnUnhookDataSelection(DataSelection dataSelection)
		{
			DashDisplayBlobLoader loader;
			if (m_loaders.TryGetValue(dataSelection, out loader))
			{
				loader.ConfiguredDisplays.IsValidChanged -= ConfiguredDisplays_IsValidChanged;
				m_loaders.Remove(dataSelection);

				// Names another data selection still offers stay listed.
				if (!IsDisposing && NamesRequested)
				{
					Remove(GetNames(loader).Except(m_loaders.Values.SelectMany(GetNames)).ToList());
				}
				loader.Release();
			}
		}

		protected override void OnLoadNames()
		{
			Add(m_loaders.Values.SelectMany(GetNames).Distinct().ToList());
		}

		protected override Icon GetIcon(String key, out bool disposeWhenFinished)
		{
			disposeWhenFinished = false;
			return m_loaders.Values.Any(l => GetNames(l).Contains(key)) ? s_dashIcon : null;
		}

		/// <summary>
		/// Defined when every data selection offers the dash, partly undefined when only some do.
		/// </summary>
		protected override CombinedDataState GetState(String key)
		{
			int count = m_loaders.Values.Count(l => GetNames(l).Contains(key));
			return count == 0 ? CombinedDataState.Undefined : count == m_loaders.Count ? CombinedDataState.Defined : CombinedDataState.PartUndefined;
		}

		protected override String GetDisplayName(String keyName)
		{
			return keyName;
		}

		private static IEnumerable<String> GetNames(DashDisplayBlobLoader loader)
		{
			return loader.ConfiguredDisplays.IsValid ? loader.ConfiguredDisplays.Displays.Select(d => d.DisplayName) : Enumerable.Empty<String>();
		}

		/// <summary>
		/// A configured displays blob was (re)loaded: the names follow what the blobs now hold.
		/// </summary>
		private void ConfiguredDisplays_IsValidChanged(Object sender, EventArgs e)
		{
			if (NamesRequested)
			{
				List<String> names = m_loaders.Values.SelectMany(GetNames).Distinct().ToList();
				Remove(AvailableNames.Except(names).ToList());
				Add(names);
			}
		}
	}
}
