using System;
using System.Configuration;
using System.IO;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// What every edition does alike: it repairs the user settings file and brings the main
    /// window to the front. An edition runs its own application, and names its main window and
    /// the modules it adds on the core module. No member's signature names a WPF application
    /// type, so an edition's modules can be listed where WPF does not load.
    /// </summary>
    public abstract class ToolboxApplication : IApplication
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

        /// <summary>
        /// Creates the edition's application with its resources and runs the bootstrapper; returns
        /// when the main window has closed, after the account settings are saved.
        /// </summary>
        public abstract void Run();

        public abstract DependencyObject CreateShell();

        public abstract void AddModules(ModuleCatalog catalog);

        public abstract void Initialize();
    }
}
