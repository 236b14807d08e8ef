using Microsoft.Practices.Unity;
using Qualefen.Toolbox;
using Qualefen.Toolbox.Infrastructure;
using Xunit;

// The program's container and user settings are process-wide, so the test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Toolbox.App.Tests
{
    /// <summary>
    /// An interface registered onto a class with a container-controlled lifetime, as the
    /// bootstrapper registers IMainViewNavigation onto MainViewModel (whose WPF fields cannot load
    /// under Mono) and CoreModule IUriProvider onto UriProvider: both names give one object.
    /// </summary>
    public class ContainerTests
    {
        [Fact]
        public void TheInterfaceAndTheClassItIsMappedToResolveToOneObject()
        {
            var container = new UnityContainer();
            container.RegisterType<IUriProvider, UriProvider>(new ContainerControlledLifetimeManager());

            // The class first, as the bootstrapper resolves MainViewModel before the navigation.
            Assert.Same(container.Resolve<UriProvider>(), container.Resolve<IUriProvider>());
        }
    }
}
