using System.IO;
using DordaVio.Toolbox.TelemetryConverter;
using DordaVio.Toolbox.TelemetryConverter.Input;
using Xunit;

namespace TelemetryConverter.Tests
{
    public class EngineTests
    {
        [Fact]
        public void ASavedSetUpLoadsBack()
        {
            var filePath = Path.GetTempFileName();
            try
            {
                new Engine().Save(filePath);

                var engine = new Engine();
                Assert.True(engine.Load(filePath));
                Assert.Null(engine.Input);
                Assert.Empty(engine.Outputs);
            }
            finally
            {
                File.Delete(filePath);
            }
        }

        [Fact]
        public void ASettingsFileOfANewerVersionIsRefused()
        {
            var filePath = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(filePath, new byte[] { 2, 0, 0, 0, 0, 0, 0, 0, 0 });

                Assert.Throws<PersistenceVersionTooNewException>(() => new Engine().Load(filePath));
            }
            finally
            {
                File.Delete(filePath);
            }
        }
    }
}
