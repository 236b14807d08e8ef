using System.Windows;
using Microsoft.Practices.Prism.Modularity;
using Qualefen.Toolbox.CarAnalysis;

namespace Qualefen.Toolbox.GM
{
    /// <summary>
    /// The GM edition: the car analysis pages and the GM channels on the core module.
    /// </summary>
    public sealed class GMApplication : ToolboxApplication
    {
        public override void Run()
        {
            App app = new App();
            app.InitializeComponent();
            using (Bootstrapper bootstrapper = new Bootstrapper(this))
            {
                bootstrapper.Run();
                app.Run();
            }
        }

        public override DependencyObject CreateShell()
        {
            return new Shell();
        }

        public override void AddModules(ModuleCatalog catalog)
        {
            catalog.AddModule(typeof(CarAnalysisModule));
            catalog.AddModule(typeof(GMModule));
        }

        /// <summary>
        /// The GM aliases are added before the core module configures the resolvers on the
        /// ADM.
        /// </summary>
        public override void Initialize()
        {
            GMModule.ConfigureAliases();
        }
    }
}
