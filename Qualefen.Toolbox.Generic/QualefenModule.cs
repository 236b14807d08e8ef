/*
 * Prism module that starts registry redirecting on construction, through a native RegistryRedirect
 * library under the product name, and stops it on Dispose. Initialize hands the module to
 * IMemoryManager for disposal and gives OutingFactory a single factory ID. It sets the update,
 * track-update and company URIs from application settings and hides official tracks. It then
 * replaces the default channels of the corners page, and the four metric groups of the stats page,
 * with the tables from QualefenChannels and QualefenMetrics. The static ConfigureAliases works
 * without a module instance, taking the global PrismUnityContainer.Instance and adding each
 * channel and metric to its alias resolver.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

using DordaVio;
using DordaVio.Toolbox;

using Qualefen.Toolbox.Generic;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Tracks;
using Qualefen.Toolbox.CarAnalysis.ViewModels;
using Qualefen.UI;

namespace Qualefen.Toolbox.Generic
{
    /// <summary>
    /// The main Prism module for the Toolbox executable.
    /// </summary>
    public sealed class QualefenModule : IModule, IDisposable
    {
        private readonly IUnityContainer m_container;

        /// <summary>
        /// Initializes a new instance of the <see cref="QualefenModule"/> class.
        /// </summary>
        public QualefenModule(IUnityContainer container)
        {
            // The null check runs before StartRedirecting, so a failed construction leaves no
            // redirect started that Dispose would need to stop.
            if (container == null)
                throw new ArgumentNullException("container");

            m_container = container;

            // start registry redirecting
            NativeMethods.StartRedirecting("Qualefen Toolbox");
        }

        #region IDispose implementation

        /// <summary>
        /// Release the managed resources
        /// </summary>
        public void Dispose()
        {
            // Undoes the StartRedirecting call made in the constructor.
            NativeMethods.StopRedirecting();
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Implementation of IModule

        /// <summary>
        /// Notifies the module that it has be initialized.
        /// </summary>
        public void Initialize()
        {
            // keep track of this loaded module
            m_container.Resolve<IMemoryManager>().RegisterForDisposal(this);

            // configure outing factories
            m_container.Resolve<OutingFactory>().ConfigureFactories(GetOutingFactories());

            // provide an app-level context to our Uris
            var uriProvider = m_container.Resolve<IUriProvider>();

            // default our URLs
            uriProvider.UpdateInfoFileUri = new Uri(Properties.Settings.Default.UpdateCheckUrl);
            // new Uri throws UriFormatException for a setting that is not an absolute URI, as on
            // the line above, which ends Initialize before the tracks and pages are set up.
            uriProvider.TracksUpdateInfoFileUri = new Uri(Properties.Settings.Default.TrackUpdateCheckUrl);
            uriProvider.CompanyUri = new Uri(Properties.Settings.Default.CompanyUrl);

            // by default, hide official tracks
            var trackManager = m_container.Resolve<TrackManager>();
            if (trackManager != null) trackManager.HideOfficialTracks = true;
        
            // load default channels
            var cornersPageViewModel = m_container.Resolve<CornersPageViewModel>();
            if (cornersPageViewModel != null)
            {
                // Cleared first so the list ends up as exactly
                // QualefenChannels.CornersPageChannels, in that order, rather than those channels
                // appended to whatever was there.
                cornersPageViewModel.DisplayChannels.Clear();
                foreach (var channel in QualefenChannels.CornersPageChannels) cornersPageViewModel.DisplayChannels.Add(channel);
            }

            // load default metrics
            var statsPageViewModel = m_container.Resolve<StatsPageViewModel>();
            if (statsPageViewModel != null)
            {
                DisplayMetrics(statsPageViewModel.LapMetricAliases, QualefenMetrics.StatsPageLapMetrics);
                DisplayMetrics(statsPageViewModel.TireMetricAliases, QualefenMetrics.StatsPageTireMetrics);
                DisplayMetrics(statsPageViewModel.PerformanceMetricAliases, QualefenMetrics.StatsPagePerformanceMetrics);
                DisplayMetrics(statsPageViewModel.VehicleHealthMetricAliases, QualefenMetrics.StatsPageVehicleHealthMetrics);
            }
        }

        /// <summary>
        /// Replaces the collection's contents with metricAliases in enumeration order; the same
        /// clear-then-add step serves all four stats-page groups.
        /// </summary>
        private static void DisplayMetrics(ObservableStringCollection collection, IEnumerable<string> metricAliases)
        {
            collection.Clear();
            foreach (var groupAlias in metricAliases) collection.Add(groupAlias);
        }

        #region Private Methods

        private static readonly Guid s_pdrOutingFactory = new Guid("{2B60F09A-13D7-47B7-9F0B-D1B711CAA0C6}");

        /// <summary>
        /// An iterator, so nothing runs until ConfigureFactories enumerates it; each enumeration
        /// yields only s_pdrOutingFactory.
        /// </summary>
        private IEnumerable<Guid> GetOutingFactories()
        {
            yield return s_pdrOutingFactory;
        }

        #endregion

        /// <summary>
        /// Automatically configures aliases for you
        /// </summary>
        public static void ConfigureAliases()
        {
            // Static, so it reads the shared PrismUnityContainer.Instance instead of m_container
            // and can run without a module instance.
            var container = PrismUnityContainer.Instance;
            if (container == null)
                throw new InvalidOperationException("Failed to obtain the container instance");

            var channelAliasResolver = container.Resolve<ChannelAliasResolver>();
            if (channelAliasResolver == null)
                throw new InvalidOperationException("The channel alias resolver has not been added to the container");

            var metricAliasResolver = container.Resolve<MetricAliasResolver>();
            if (metricAliasResolver == null)
                throw new InvalidOperationException("The metric alias resolver has not been added to the container");

            // Channels are added before metrics, and both resolvers were checked above, so nothing
            // is added to either unless both resolve.
            foreach (var channel in QualefenChannels.Channels)
                channelAliasResolver.Add(channel.Alias, channel);

            foreach (var metric in QualefenMetrics.Metrics)
                metricAliasResolver.Add(metric.Alias, metric);
        }

        #endregion

        #region NativeMethods

        private static class NativeMethods
        {
            /// <summary>
            /// CharSet.Unicode with LPWStr passes productname as a null-terminated UTF-16 string.
            /// </summary>
            [DllImport("RegistryRedirect", CharSet = CharSet.Unicode)]
            public static extern void StartRedirecting([MarshalAs(UnmanagedType.LPWStr)]string productname);

            [DllImport("RegistryRedirect")]
            public static extern void StopRedirecting();
        }
        #endregion
    }
}
