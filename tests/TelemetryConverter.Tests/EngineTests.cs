using System.Collections.Specialized;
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

        // Every input and output names a WPF control (its View), so none can be created under Mono:
        // the set-up is the empty one, watched as the main window watches it, through InputChanged
        // and the Outputs collection.
        [Fact]
        public void ATruncatedSettingsFileLeavesTheSetUp()
        {
            var filePath = Path.GetTempFileName();
            try
            {
                // Version 1, then the input's name cut off after its first letter.
                File.WriteAllBytes(filePath, new byte[] { 1, 0, 0, 0, 9, (byte)'R' });
                var engine = new Engine();
                var changes = 0;
                engine.InputChanged += (sender, e) => ++changes;
                ((INotifyCollectionChanged)engine.Outputs).CollectionChanged += (sender, e) => ++changes;

                Assert.Throws<EndOfStreamException>(() => engine.Load(filePath));
                Assert.Equal(0, changes);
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
