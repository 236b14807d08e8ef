using System;
using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Unity;

namespace Qualefen.Toolbox.Infrastructure
{
    /// <summary>
    /// The program (edition) that the single-instance manager starts and the bootstrapper runs.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Upgrades or repairs the user settings file; false when the program cannot start.
        /// </summary>
        bool VerifyAndUpgradeConfigFile();

        void Run();

        /// <summary>
        /// Brings the running program to the front when it is started again.
        /// </summary>
        void Activate();

        /// <summary>
        /// The main window.
        /// </summary>
        DependencyObject CreateShell();

        /// <summary>
        /// Adds the edition's modules after the core module.
        /// </summary>
        void AddModules(ModuleCatalog catalog);

        /// <summary>
        /// Runs before the modules are initialised.
        /// </summary>
        void Initialize();
    }

    /// <summary>
    /// Objects disposed when the program closes.
    /// </summary>
    public interface IMemoryManager
    {
        void RegisterForDisposal(IDisposable disposable);
    }

    /// <summary>
    /// Where update information and the company web site are found.
    /// </summary>
    public interface IUriProvider
    {
        Uri UpdateInfoFileUri { get; set; }

        Uri TracksUpdateInfoFileUri { get; set; }

        Uri CompanyUri { get; set; }
    }

    /// <summary>
    /// The program's container, for classes that are not built by it.
    /// </summary>
    public static class PrismUnityContainer
    {
        public static IUnityContainer Instance { get; set; }
    }

    /// <summary>
    /// Who may watch an uploaded video.
    /// </summary>
    public enum PrivacySetting
    {
        Private,
        Public,
        Unlisted,
    }
}
