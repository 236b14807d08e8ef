using System;
using System.Configuration;
using System.IO;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Qualefen.Toolbox.CarAnalysis;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox.GM
{
    /// <summary>
    /// The GM edition: the car analysis pages and the GM channels on the core module.
    /// </summary>
    public sealed class GMApplication : IApplication
    {
        /// <summary>
        /// A user settings file that cannot be read is deleted, so the settings start again from
        /// their defaults; false when the file cannot be named or deleted.
        /// </summary>
        public bool VerifyAndUpgradeConfigFile()
        {
            try
            {
                ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
                return true;
            }
            catch (ConfigurationException ex)
            {
                if (string.IsNullOrEmpty(ex.Filename))
                    return false;
                try
                {
                    File.Delete(ex.Filename);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
                catch (UnauthorizedAccessException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates the application with its resources and runs the bootstrapper; returns when the
        /// main window has closed, after the account settings are saved.
        /// </summary>
        public void Run()
        {
            App app = new App();
            app.InitializeComponent();
            using (Bootstrapper bootstrapper = new Bootstrapper(this))
            {
                bootstrapper.Run();
                app.Run();
            }
        }

        public void Activate()
        {
            Application app = Application.Current;
            if (app != null)
            {
                app.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Window window = app.MainWindow;
                    if (window != null)
                    {
                        if (window.WindowState == WindowState.Minimized)
                            window.WindowState = WindowState.Normal;
                        window.Activate();
                    }
                }));
            }
        }

        public DependencyObject CreateShell()
        {
            return new Shell();
        }

        public void AddModules(ModuleCatalog catalog)
        {
            catalog.AddModule(typeof(CarAnalysisModule));
            catalog.AddModule(typeof(GMModule));
        }

        /// <summary>
        /// The GM aliases are added before the core module configures the resolvers on the
        /// ADM.
        /// </summary>
        public void Initialize()
        {
            GMModule.ConfigureAliases();
        }
    }
}
