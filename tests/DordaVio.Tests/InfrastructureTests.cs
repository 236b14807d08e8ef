/*
 * Checks three infrastructure helpers. MakeReadOnlyTypeDescriptor wraps a type descriptor and
 * marks named properties read-only. DelegatingPropertyDescriptor writes a child of a struct
 * property back into its owner. PathHelper.GetNextFileName picks a numbered file name in a folder.
 * The nested types are small fixtures for the descriptors.
 */
using System.ComponentModel;
using System.IO;
using Xunit;

namespace DordaVio.Tests
{
    public class InfrastructureTests
    {
        public class Settings
        {
            public int Rate { get; set; } = 5;
            public string Name { get; set; } = "bench";
        }

        public struct Span
        {
            public double Low { get; set; }
            /// <summary>
            /// ResetValue restores High to this DefaultValue of 0.
            /// </summary>
            [DefaultValue(0.0)]
            public double High { get; set; }
        }

        public class Axis
        {
            public Span Range { get; set; }
        }

        [Fact]
        public void ListedPropertiesBecomeReadOnlyForThePropertyGrid()
        {
            Settings settings = new Settings();
            ICustomTypeDescriptor parent = TypeDescriptor.GetProvider(settings).GetTypeDescriptor(settings);
            // Only Rate is listed, so Rate becomes read-only both by flag and by ReadOnlyAttribute
            // while still reading the object's value. Name stays writable.
            PropertyDescriptorCollection properties = new MakeReadOnlyTypeDescriptor(parent, new[] { "Rate" }).GetProperties(null);

            Assert.True(properties["Rate"].IsReadOnly);
            Assert.True(((ReadOnlyAttribute)properties["Rate"].Attributes[typeof(ReadOnlyAttribute)]).IsReadOnly);
            Assert.Equal(5, properties["Rate"].GetValue(settings));
            Assert.False(properties["Name"].IsReadOnly);
        }

        [Fact]
        public void AChildOfAStructPropertyIsWrittenBackToItsOwner()
        {
            Axis axis = new Axis();
            PropertyDescriptor range = TypeDescriptor.GetProperties(axis)["Range"];
            // Span is a struct, so Range returns a copy and setting High on that copy alone would
            // not reach the Axis. The parent Range descriptor lets the changed Span be set back on
            // the owner.
            DelegatingPropertyDescriptor high = new DelegatingPropertyDescriptor(range, range.GetChildProperties()["High"]);

            high.SetValue(axis, 7.5);
            Assert.Equal(7.5, axis.Range.High);
            high.ResetValue(axis);
            Assert.Equal(0.0, axis.Range.High);
        }

        [Fact]
        public void NextFileNameStartsAtZeroWhenTheLatestFileHasNoNumber()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "run.txt"), "");
            // The latest file, run.txt, carries no number, so numbering starts at zero, padded to
            // two digits as run00.txt under a limit of 99.
            Assert.Equal(Path.Combine(folder, "run00.txt"), PathHelper.GetNextFileName(folder, "run", ".txt", 99));
            Directory.Delete(folder, true);
        }
    }
}
