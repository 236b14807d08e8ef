/*
 * Prepares the application's core services at startup as a Prism module. The constructor first
 * upgrades the saved user settings, or deletes the settings file if it is corrupt. Prism then
 * calls Initialize, which builds the ADM, the outing factory, the data source and the models
 * around them, and registers them in the Unity container. It then sets the ADM's time display and
 * attaches views to named regions. The ADM, factory and data source are kept in fields so that
 * Dispose can release them, and the module registers itself with the memory manager for disposal.
 */
namespace Qualefen.Toolbox
{
    using System;
    using System.Configuration;
    using System.IO;
    using Microsoft.Practices.Prism.Events;
    using Microsoft.Practices.Prism.Modularity;
    using Microsoft.Practices.Prism.Regions;
    using Microsoft.Practices.Unity;
    using Qualefen.Toolbox.Assets;
    using Qualefen.Toolbox.Infrastructure;
    using Qualefen.Toolbox.Models;
    using DordaVio.DataAnalysis;
    using Qualefen.Toolbox.Tracks;
    using DordaVio.Toolbox.Integration;
    using Qualefen.Toolbox.ViewModels;
    using Qualefen.Toolbox.Views;
    using Settings = Qualefen.Toolbox.Properties.Settings;

    public sealed class CoreModule : IModule, IDisposable
    {
        private readonly IUnityContainer m_container;
        private readonly IRegionManager m_regionManager;
        private readonly IEventAggregator m_eventAggregator;
        /// <summary>
        /// Set only by RegisterInstances and cleared by Dispose, so these three fields stay null
        /// until Initialize has run.
        /// </summary>
        private ADM m_adm;
        private DordaVio.DataAnalysis.OutingFactory m_outingFactory;
        private DataSource m_dataSource;

        public CoreModule(IUnityContainer container, IRegionManager regionManager, IEventAggregator eventAggregator)
        {
            // Only the container is checked; the region manager and event aggregator are stored as
            // given.
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            m_container = container;
            m_regionManager = regionManager;
            m_eventAggregator = eventAggregator;

            // Runs before Initialize so the user settings file is upgraded or removed before any
            // setting, such as IsQualefenLiveEnabled, is read.
            VerifyAndUpgradeConfigFile();
        }

        /// <summary>
        /// Reads the user setting on every call; RegisterViews uses it to decide whether
        /// AccountsView is added.
        /// </summary>
        public static bool IsQualefenLiveEnabled
        {
            get { return Settings.Default.IsQualefenLiveEnabled; }
        }

        public void Dispose()
        {
            // Dispose(true) releases the owned objects; SuppressFinalize follows the standard
            // dispose pattern.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                PrismUnityContainer.Instance = null;

                // Each object is disposed and then nulled, so a second Dispose call skips it.
                if (m_dataSource != null)
                {
                    m_dataSource.Dispose();
                    m_dataSource = null;
                }

                if (m_adm != null)
                {
                    m_adm.Dispose();
                    m_adm = null;
                }

                // The factory is only dropped, not disposed; the container still holds its own
                // registered reference.
                m_outingFactory = null;
            }
        }

        public void Initialize()
        {
            // The module registers itself for disposal before anything is created, so the objects
            // built below can be released later.
            IMemoryManager memoryManager = m_container.Resolve<IMemoryManager>();
            memoryManager.RegisterForDisposal(this);

            // ConfigureAdmProperties depends on m_adm being created in RegisterInstances, so these
            // two calls must stay in this order.
            RegisterInstances();

            ConfigureAdmProperties();

            RegisterViews();
        }

        private void RegisterInstances()
        {
            // The same MapSettings instance is registered here and also passed to both map models
            // below.
            IMapSettings mapSettings = new MapSettings();
            m_container.RegisterInstance<IMapSettings>(mapSettings);

            MapDataProvider mapDataProvider = new MapDataProvider(m_eventAggregator);
            m_container.RegisterInstance<MapDataProvider>(mapDataProvider);

            // The start/finish line extension registers its creator with the task extensions in its
            // static constructor; that must run before the tasks below list their extensions.
            System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(DordaVio.Toolbox.PdrStartFinishLineTaskExtension).TypeHandle);

            // Outings are sorted newest first by their event date and time.
            m_adm = new TbxADM(false)
            {
                OutingSortField = OutingSortField.EventDateTime,
                OutingSortOrder = SortOrder.Descending
            };
            m_container.RegisterInstance<ADM>(m_adm);

            m_outingFactory = new DordaVio.Toolbox.OutingFactory();
            // One factory is registered under both its base type and its own type, so either
            // lookup returns the same instance.
            m_container.RegisterInstance<DordaVio.DataAnalysis.OutingFactory>(m_outingFactory);
            // The edition modules configure the same factory through its own type.
            m_container.RegisterInstance((DordaVio.Toolbox.OutingFactory)m_outingFactory);

            // The result is discarded, so this call matters only because it makes the container
            // create the instance at this point.
            m_container.Resolve<IUnitSchemeManager>();

            // Both alias resolvers are configured with m_adm, so they must come after the ADM is
            // created.
            var channelAliasResolver = m_container.Resolve<ChannelAliasResolver>();
            channelAliasResolver.Configure(m_adm);

            var metricAliasResolver = m_container.Resolve<MetricAliasResolver>();
            metricAliasResolver.Configure(m_adm);

            var distanceModeManager = m_container.Resolve<IDistanceModeManager>();
            var comparisonModeManager = m_container.Resolve<IComparisonModeManager>();

            // The data source needs the ADM, both mode managers and the channel resolver, so it is
            // built only after all of them exist.
            m_dataSource = new DataSource(m_eventAggregator, m_adm, distanceModeManager, comparisonModeManager, channelAliasResolver);

            m_container.RegisterInstance<ISingleTaskSource>(m_dataSource.SingleTaskSource);
            m_container.RegisterInstance<IComparisonTaskSource>(m_dataSource.ComparisonTaskSource);
            m_container.RegisterInstance(new OpenOutingsModel(m_dataSource.ComparisonTaskSource, m_outingFactory, m_eventAggregator));

            var currentTimeRegionsModel = new CurrentTimeRegionsModel(m_dataSource.ComparisonTaskSource.CurrentDataSelection, m_dataSource.ComparisonTaskSource);
            m_container.RegisterInstance<ICurrentTimeRegionsModel>(currentTimeRegionsModel);

            // Each time-regions model is bound to its own selection: the current one to
            // CurrentDataSelection and the datum one to DatumDataSelection.
            var datumTimeRegionsModel = new DatumTimeRegionsModel(m_dataSource.ComparisonTaskSource.DatumDataSelection, m_dataSource.ComparisonTaskSource);
            m_container.RegisterInstance<IDatumTimeRegionsModel>(datumTimeRegionsModel);

            var trackMapModel = new TrackMapModel(m_eventAggregator);
            m_container.RegisterInstance<ITrackMapModel>(trackMapModel);

            var datumMapModel = new DatumMapModel(m_dataSource.ComparisonTaskSource, channelAliasResolver, mapSettings, datumTimeRegionsModel, trackMapModel);
            m_container.RegisterInstance<IDatumMapModel>(datumMapModel);

            // The current map takes the datum map model, so the datum map must be built first.
            var currentMap = new CurrentMapModel(m_dataSource.ComparisonTaskSource, channelAliasResolver, mapSettings, currentTimeRegionsModel, trackMapModel, datumMapModel);
            m_container.RegisterInstance<ICurrentMapModel>(currentMap);

            // Hands the finished map and time-region models back to the data source; this can only
            // happen after all five of them exist.
            m_dataSource.SetMap(trackMapModel, currentMap, datumMapModel, currentTimeRegionsModel, datumTimeRegionsModel);

            // TracksModel and UpdatesViewModel share this one TrackManager.
            var tracksManager = new TrackManager();
            m_container.RegisterInstance<TrackManager>(tracksManager);
            m_container.RegisterInstance<TracksModel>(new TracksModel(m_eventAggregator, tracksManager));
            m_container.RegisterInstance<UpdatesViewModel>(new UpdatesViewModel(m_container, tracksManager));

            // Register view models so we get the same instances for each view.
            m_container.RegisterType<OpenOutingsViewModel>(new ContainerControlledLifetimeManager());
            m_container.RegisterType<SettingsViewModel>(new ContainerControlledLifetimeManager());
            m_container.RegisterType<TracksViewModel>(new ContainerControlledLifetimeManager());

            // UriProvider is registered as a container-wide single instance, like the view models
            // above.
            m_container.RegisterType<IUriProvider, UriProvider>(new ContainerControlledLifetimeManager());
        }

        private void ConfigureAdmProperties()
        {
            // The guard leaves the ADM untouched when RegisterInstances has not created one.
            if (m_adm != null)
            {
                m_adm.TimeFormat = TimeFormat.ToDecimalSeconds;
                m_adm.TimePrecision = ToolboxAssets.TimeSecondsPrecision;
            }
        }

        private void RegisterViews()
        {
            m_regionManager.RegisterViewWithRegion("NavigationRegion", typeof (NavigationView));
            m_regionManager.RegisterViewWithRegion("OutingManagementRegion", typeof (OpenOutingsView));
            m_regionManager.RegisterViewWithRegion("OutingManagementRegion", typeof (TracksView));
            m_regionManager.RegisterViewWithRegion("OutingManagementRegion", typeof(SettingsView));

            // AccountsView is added only when the live setting is on; the other five views in this
            // region are always added.
            if (IsQualefenLiveEnabled)
            {
                m_regionManager.RegisterViewWithRegion("OutingManagementRegion", typeof(AccountsView));
            }

            m_regionManager.RegisterViewWithRegion("OutingManagementRegion", typeof(UpdatesView));
            m_regionManager.RegisterViewWithRegion("OutingManagementRegion", typeof (AboutView));
        }

        private void VerifyAndUpgradeConfigFile()
        {
            Settings defaultSettings = Settings.Default;

            try
            {
                // With .NET application settings, UpgradeRequired defaults to true for a freshly
                // installed version, and Upgrade copies values over from the previous version's
                // file.
                if (defaultSettings.UpgradeRequired)
                {
                    // Work-around for https://connect.microsoft.com/VisualStudio/feedback/details/744115/
                    try
                    {
                        defaultSettings.Upgrade();
                    }
                    catch (ConfigurationException)
                    {
                        // Upgrade failed - the settings keep their current values.
                    }
                    // The flag is cleared and saved even after a failed upgrade, so the upgrade is
                    // attempted only once rather than on every start.
                    defaultSettings.UpgradeRequired = false;
                    defaultSettings.Save();
                }
            }
            catch (ConfigurationException ex)
            {
                // The outer catch covers failures when reading the flag or saving, which happen
                // when the user settings file is unreadable.
                string configFileName = GetConfigFileName(ex);
                if (!string.IsNullOrEmpty(configFileName))
                {
                    // If the file is corrupt, it will be re-created next time we save the user settings, with default values.
                    File.Delete(configFileName);
                }
                else
                {
                    // Without a file name there is nothing to delete, so the original exception
                    // propagates out of the constructor.
                    throw;
                }
            }
        }

        /// <summary>
        /// Walks down the InnerException chain while each link is a ConfigurationException with an
        /// empty Filename. For example, an outer exception with no file name that wraps one naming
        /// a user.config path returns that path. The result is null if the chain ends or meets
        /// another exception type.
        /// </summary>
        private static string GetConfigFileName(ConfigurationException exception)
        {
            string fileName = null;

            if (exception != null)
            {
                fileName = exception.Filename;

                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = GetConfigFileName(exception.InnerException as ConfigurationException);
                }
            }

            return fileName;
        }
    }
}
