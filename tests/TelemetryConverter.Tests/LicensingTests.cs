using DordaVio.Toolbox.TelemetryConverter.Components;
using Xunit;

namespace TelemetryConverter.Tests
{
    public class LicensingTests
    {
        /// <summary>
        /// The Pi Dataset (109) and iRacing (107) inputs need these features; without them their
        /// constructors refuse with "Unlicensed".
        /// </summary>
        [Fact]
        public void TheInputFeaturesAreNotLicensed()
        {
            Assert.Null(ComponentManager.Instance.ObtainFeature(109));
            Assert.Null(ComponentManager.Instance.ObtainFeature(107));
        }
    }
}
