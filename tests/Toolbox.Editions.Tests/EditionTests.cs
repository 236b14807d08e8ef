using Microsoft.Practices.Prism.Modularity;
using Qualefen.Toolbox.CarAnalysis;
using Qualefen.Toolbox.Generic;
using Qualefen.Toolbox.GM;
using Xunit;

namespace Toolbox.Editions.Tests
{
    /// <summary>
    /// The start of the Generic and GM programs as far as it runs without WPF: the modules each
    /// edition adds after the core module.
    /// </summary>
    public class EditionTests
    {
        [Fact]
        public void EachEditionAddsTheCarAnalysisPagesAndItsOwnModule()
        {
            var generic = new ModuleCatalog();
            new GenericApplication().AddModules(generic);
            var gm = new ModuleCatalog();
            new GMApplication().AddModules(gm);

            Assert.Equal(new[] { typeof(CarAnalysisModule), typeof(QualefenModule) }, generic.Modules);
            Assert.Equal(new[] { typeof(CarAnalysisModule), typeof(GMModule) }, gm.Modules);
        }
    }
}
