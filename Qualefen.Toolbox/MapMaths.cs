/*
 * Supplies the Map Distance channel. It resolves the shared map data provider and the map settings
 * from the Prism Unity container and clones the provider so the channel holds its own
 * subscriptions. It then builds a MapDistanceChannel from the finished-time, distance, latitude
 * and longitude common channels.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DordaVio.DataAnalysis;
using DordaVio;
using Microsoft.Practices.Unity;

using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    /// <summary>
	/// Provides mathematics channels that can be used to calculate values for map points.
	/// </summary>
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Doesn't need to be broken into smaller classes.")]
	public static class MapMaths
	{
		private const string s_mapDistanceChannelName = "Map Distance";

        [ChannelInfo(s_mapDistanceChannelName, Quantity.Distance)]
		public static Channel MapDistance()
		{
            // Without a container instance there is nothing to resolve from, so this fails early
            // with an exception rather than returning null.
            if (PrismUnityContainer.Instance == null)
            {
                throw new InvalidOperationException("MapDistance requires the IUnityContainer to resolve its dependencies.");
            }

			Channel channel = null;

            var mapDP = PrismUnityContainer.Instance.Resolve<MapDataProvider>();
		    var distSettings = PrismUnityContainer.Instance.Resolve<IMapSettings>();

            // Returns null when either dependency resolves to null.
            if (mapDP != null && distSettings != null)
            {
		        mapDP = mapDP.Clone() as MapDataProvider;

                var finishedTimeChannel = Channel.GetCommonChannel(CommonChannel.FinishedTime);
                var distanceChannel = Channel.GetCommonChannel(CommonChannel.Distance);
                var gpsLatChannel = Channel.GetCommonChannel(CommonChannel.Latitude);
                var gpsLongChannel = Channel.GetCommonChannel(CommonChannel.Longitude);

		        channel = new MapDistanceChannel(finishedTimeChannel, distanceChannel, gpsLatChannel, gpsLongChannel, mapDP, distSettings);
            }

			return channel;
		}
	}
}
