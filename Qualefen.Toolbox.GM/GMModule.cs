using System;

using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

using Qualefen.Toolbox.CarAnalysis.ViewModels;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.GM
{
    /// <summary>
    /// The Prism module of the GM edition: it brings the update and company addresses, the GM
    /// channel display settings and the channels of the corners page, as the Generic edition's
    /// module does with its own settings and tables.
    /// </summary>
    public sealed class GMModule : IModule
    {
        private readonly IUnityContainer m_container;

        public GMModule(IUnityContainer container)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            m_container = container;
        }

        /// <summary>
        /// Sets the update and company addresses from the application settings and replaces the
        /// channels of the corners page with the GM groups.
        /// </summary>
        public void Initialize()
        {
            var uriProvider = m_container.Resolve<IUriProvider>();
            uriProvider.UpdateInfoFileUri = new Uri(Properties.Settings.Default.UpdateCheckUrl);
            uriProvider.TracksUpdateInfoFileUri = new Uri(Properties.Settings.Default.TrackUpdateCheckUrl);
            uriProvider.CompanyUri = new Uri(Properties.Settings.Default.CompanyUrl);

            var cornersPageViewModel = m_container.Resolve<CornersPageViewModel>();
            if (cornersPageViewModel != null)
            {
                cornersPageViewModel.DisplayChannels.Clear();
                foreach (var channel in GMChannels.CornersPageChannels) cornersPageViewModel.DisplayChannels.Add(channel);
            }
        }

        /// <summary>
        /// Adds the GM channel aliases to the container's channel alias resolver.
        /// </summary>
        public static void ConfigureAliases()
        {
            var container = PrismUnityContainer.Instance;
            if (container == null)
                throw new InvalidOperationException("Failed to obtain the container instance");

            var channelAliasResolver = container.Resolve<ChannelAliasResolver>();
            if (channelAliasResolver == null)
                throw new InvalidOperationException("The channel alias resolver has not been added to the container");

            foreach (var channel in GMChannels.Channels)
                channelAliasResolver.Add(channel.Alias, channel);
        }
    }
}
