/*
 * Sets up a Prism application on a Unity container. It builds the shell through the supplied
 * IApplication and registers shared managers and view models as single instances. It restores
 * account settings from a binary file under the user's application-data folder and shows the main
 * window. UnityBootstrapper's run sequence calls the overrides here: ConfigureModuleCatalog, then
 * CreateShell, InitializeShell and InitializeModules, with IApplication adding and initializing
 * its own modules. Disposing writes the account settings back to disk and disposes the account and
 * memory managers.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using Qualefen.Toolbox.Accounts;
using Qualefen.Toolbox.Infrastructure;
using Qualefen.Toolbox.Properties;
using Qualefen.Toolbox.ViewModels;
using Qualefen.UI;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.UnityExtensions;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox
{
    public class Bootstrapper:UnityBootstrapper, IDisposable
    {
        /// <summary>
        /// The settings path is built from the executing assembly's company and product attributes.
        /// Nothing is created on disk here; the folder is only created when settings are first
        /// saved.
        /// </summary>
        public Bootstrapper(IApplication app)
        {
            if(app == null)
            {
                throw new ArgumentNullException("app");
            }

            m_app = app;

            var assem = Assembly.GetExecutingAssembly();
            var comp = assem.GetCustomAttribute<AssemblyCompanyAttribute>();
            var product = assem.GetCustomAttribute<AssemblyProductAttribute>();

            // For example, company "C" and product "P" give the folder "<ApplicationData>\C\P",
            // holding "AccountSettings.bin".
            m_appDataPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                Path.Combine(comp.Company,product.Product));

            m_accountSettingsPath = Path.Combine(m_appDataPath, "AccountSettings.bin");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_disposed makes repeated calls do nothing. Managed cleanup runs only when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!m_disposed)
            {
                if(disposing)
                {
                    // Saving has to come before disposing the account manager, because Save reads
                    // from that manager.
                    SaveAccountSettings();
                    m_accountManager.Dispose();
                    ((IDisposable)m_memoryManager).Dispose();
                }

                m_disposed = true;
            }
        }

        protected override DependencyObject CreateShell()
        {
            // Create memory manager before shell, as user controls created in shell constructor
            // may rely on memory manager being initialized before them.
            m_memoryManager = new MemoryManager();
            return m_app.CreateShell();
        }

        protected override void InitializeShell()
        {
            IUnityContainer container = Container;
            // ContainerControlledLifetimeManager makes the container hand out one shared
            // MessageBoxService for every resolution of IMessageService.
            container.RegisterType<IMessageService, MessageBoxService>(new ContainerControlledLifetimeManager());
            base.InitializeShell();

            container.RegisterInstance(m_memoryManager);

            // Loading happens before registration, so anything that resolves the account manager
            // sees the restored accounts.
            LoadAccountSettings();

            container.RegisterInstance(m_accountManager);

            container.RegisterInstance(m_channelAliasResolver);
            container.RegisterInstance(m_eventAliasResolver);
            container.RegisterInstance(m_metricAliasResolver);

            IDistanceModeManager distanceModeManager = new DistanceModeManager();
            container.RegisterInstance(distanceModeManager);

            IComparisonModeManager comparisonModeManager = new ComparisonModeManager();
            container.RegisterInstance(comparisonModeManager);

            IUnitSchemeManager unitSchemeManager = new UnitSchemeManager();
            container.RegisterInstance(unitSchemeManager);
            // The unit scheme is restored from user settings. The same manager instance is then
            // given to the channel and metric resolvers, so they and the container share one
            // scheme.
            unitSchemeManager.UnitScheme = Settings.Default.UnitScheme;
            m_channelAliasResolver.UnitSchemeManager = unitSchemeManager;
            m_metricAliasResolver.UnitSchemeManager = unitSchemeManager;

            // The container is published through this static holder only after the registrations
            // above, so code reading it finds them in place.
            PrismUnityContainer.Instance = container;

            container.RegisterInstance(new ConfirmationDialogViewModel());
            container.RegisterInstance(new ErrorDialogViewModel());
            container.RegisterType<IMainViewNavigation,MainViewModel>(new ContainerControlledLifetimeManager());

            // The shell returned by m_app.CreateShell is cast to Window here.
            Application.Current.MainWindow = Shell as Window;
            Application.Current.MainWindow.DataContext = container.Resolve<MainViewModel>();
            Application.Current.MainWindow.Show();
        }

        protected override void ConfigureModuleCatalog()
        {
            base.ConfigureModuleCatalog();

            var catalog = ModuleCatalog as ModuleCatalog;
            catalog.AddModule(typeof(CoreModule));
            m_app.AddModules(catalog);
        }

        protected override void InitializeModules()
        {
            // Application-level initialization runs before Prism initializes the catalogued
            // modules.
            m_app.Initialize();
            base.InitializeModules();
        }

        private void LoadAccountSettings()
        {
            // With no file yet, the account manager keeps its freshly constructed state.
            if (File.Exists(m_accountSettingsPath) == false)
            {
                return;
            }

            // Read failures of these two exception types are swallowed, so startup continues
            // without the saved accounts.
            try
            {
                using(BinaryReader reader = new BinaryReader(File.OpenRead(m_accountSettingsPath)))
                {
                    m_accountManager.Load(reader);
                }
            }
            catch(IOException)
            {
            }
            catch(InvalidOperationException)
            {
            }
        }

        private void SaveAccountSettings()
        {
            try
            {
                // File.Create overwrites any previous settings file. IOException is ignored so
                // that disposal continues.
                if (!Directory.Exists(m_appDataPath))
                {
                    Directory.CreateDirectory(m_appDataPath);
                }

                using(BinaryWriter writer = new BinaryWriter(File.Create(m_accountSettingsPath)))
                {
                    m_accountManager.Save(writer);
                }
            }
            catch(IOException)
            {
            }
        }

        private readonly IApplication m_app;
        private IMemoryManager m_memoryManager;
        /// <summary>
        /// The account manager and the alias resolvers are created with the bootstrapper. They
        /// therefore exist before InitializeShell registers them and before Dispose uses them.
        /// </summary>
        private AccountManager m_accountManager = new AccountManager();
        private ChannelAliasResolver m_channelAliasResolver = new ChannelAliasResolver();
        private EventAliasResolver m_eventAliasResolver = new EventAliasResolver();
        private MetricAliasResolver m_metricAliasResolver = new MetricAliasResolver();
        private bool m_disposed = false;
        private readonly string m_appDataPath;
        private readonly string m_accountSettingsPath;
    }
}
