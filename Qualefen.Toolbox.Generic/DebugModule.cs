using System;

using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.Generic
{
    /// <summary>
    /// The main Prism module for the Toolbox executable.
    /// </summary>
    public sealed class DebugModule : IModule
    {
        private readonly IUnityContainer m_container;

        /// <summary>
        /// Initializes a new instance of the <see cref="DebugModule"/> class.
        /// </summary>
        public DebugModule(IUnityContainer container)
        {
            if (container == null)
                throw new ArgumentNullException("container");

            m_container = container;
        }

        #region Implementation of IModule

        /// <summary>
        /// Notifies the module that it has be initialized.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Automatically configures aliases for you
        /// </summary>
        public static void ConfigureAliases()
        {
            // Unlike QualefenModule.ConfigureAliases, this registers channel aliases only, and no
            // metric resolver is needed.
            var container = PrismUnityContainer.Instance;
            if (container == null)
                throw new InvalidOperationException("Failed to obtain the container instance");

            var channelAliasResolver = container.Resolve<ChannelAliasResolver>();
            if (channelAliasResolver == null)
                throw new InvalidOperationException("The channel alias resolver has not been added to the container");

            // The loop adds nothing while DebugChannels.Channels is empty, but a missing resolver
            // still throws first.
            foreach (var channel in DebugChannels.Channels)
                channelAliasResolver.Add(channel.Alias, channel);
        }

        #endregion
    }
}
