using System;
using System.Configuration;
using System.IO;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// What the Generic and GM editions share: the settings-file check, the run of the
    /// bootstrapper over the edition's WPF application, and activation on a second start.
    /// </summary>
    public abstract class EditionApplication : IApplication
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
            Application app = CreateApplication();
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

        /// <summary>
        /// The edition's WPF application, with the resources of its App.xaml loaded.
        /// </summary>
        protected abstract Application CreateApplication();

        public abstract DependencyObject CreateShell();

        public abstract void AddModules(ModuleCatalog catalog);

        public abstract void Initialize();
    }
}
