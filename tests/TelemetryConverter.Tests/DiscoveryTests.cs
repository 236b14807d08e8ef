/*
 * Converter discovery is expected to find three input types and one output type. The input names
 * are sorted because their discovery order is not asserted.
 */
using System.Linq;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Output;
using Xunit;

namespace TelemetryConverter.Tests
{
    public class DiscoveryTests
    {
        [Fact]
        public void ConvertersAreFoundInTheConvertersFolder()
        {
            Assert.Equal(new[] { "iRacing", "Pi Dataset", "RT-Direct" }, TelemetryInputs.Values.Select(t => t.Name).OrderBy(n => n));
            Assert.Equal(new[] { "RT-Direct" }, TelemetryOutputs.Values.Select(t => t.Name));
        }
    }
}
