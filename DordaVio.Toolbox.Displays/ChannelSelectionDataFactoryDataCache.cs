using System;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays
{
	/// <summary>
	/// A data cache for obtaining channel keys from a data holder
	/// </summary>
	sealed class ChannelSelectionDataFactoryDataCache : SelectionDataFactoryDataCache<QuantifiedName, Channel, IDataBlocks>
	{
		/// <summary>
		/// Null when the current control does not implement IChannelSingleConfigurationFilter.
		/// </summary>
		IChannelSingleConfigurationFilter m_channelFilter;

		/// <summary>
		/// Constructs a new instance using the given selection configuration page
		/// </summary>
		/// <param name="configurationPage">The selection configuration page for which this class serves as data cache</param>
		public ChannelSelectionDataFactoryDataCache(ChannelSelectionConfigurationPage configurationPage) : base(configurationPage)
		{ }

		/// <summary>
		/// Gets the property factory from the given data holder
		/// </summary>
		protected override PropertyFactory<DataAnalysis.QuantifiedName> GetPropertyFactory(ADM adm)
		{
			if (adm == null) throw new ArgumentNullException("adm");
			return adm.ChannelProperties;
		}

		/// <summary>
		/// Gets the display name for the given key name
		/// </summary>
		/// <param name="keyName">The key name for which the display name must be returned</param>
		/// <returns>The display name for the given key</returns>
		/// <remarks>It is assumed that the key name is a valid key name, present in the property factory</remarks>
		protected override string GetDisplayName(QuantifiedName keyName)
		{
			string displayName = null;
			// When the factory is not a ChannelPropertyFactory, the display name is always the
			// key's Name.
			ChannelPropertyFactory channelFactory = PropertyFactory as ChannelPropertyFactory;
			if (channelFactory != null)
			{
				string displayNameProperty = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.DisplayName);
				// channelFactory[keyName] expects the key to exist in the factory, as the remarks
				// say.
				displayName = channelFactory[keyName].GetPropertyValue(displayNameProperty) as string;
			}

			//use name if no display name
			if (string.IsNullOrEmpty(displayName))
			{
				displayName = keyName.Name;
			}

			return displayName;
		}

		/// <summary>
		/// Called if the control for which the configuration page is attempting to obtain the selection has changed
		/// </summary>
		protected override void OnControlChanged()
		{
			base.OnControlChanged();
			// Both the filter and the ordering are looked up again on every control change, so
			// values left from the old control are cleared.
			m_channelFilter = Control as IChannelSingleConfigurationFilter;
			var orderingControl = Control as IChannelOrderingProperties;
			Ordering = orderingControl != null ? orderingControl.ChannelOrdering : null;
		}

		/// <summary>
		/// Checks whether the given name passes the filter
		/// </summary>
		/// <param name="name">The name to check</param>
		/// <returns>True if it passes the filter, otherwise false</returns>
		protected override bool PassesFilter(QuantifiedName name)
		{
			// The channel filter can only narrow the base result further; it can never bring back
			// a name the base rejected.
			bool passesFilter = base.PassesFilter(name);

			if (passesFilter)
			{
				//apply additional filtering if a filter configurator is available
				if (m_channelFilter != null)
				{
					passesFilter = m_channelFilter.PassesFilter(name);
				}
			}

			return passesFilter;
		}
	}
}
