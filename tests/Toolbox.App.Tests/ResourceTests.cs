using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace Toolbox.App.Tests
{
    // WPF does not run here: the libraries' compiled dictionaries are read from their .g.resources instead.
    public class ResourceTests
    {
        // WPF looks up the default styles of a library whose ThemeInfo names the source assembly at
        // themes/generic.baml only; without them ModernWindow and the app's controls have no template.
        [Theory]
        [InlineData("Qualefen.UI")]
        [InlineData("Qualefen.Toolbox")]
        public void AControlLibraryHoldsItsDefaultStylesWhereWpfLooksThemUp(string name)
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name + ".dll"));
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream(name + ".g.resources")))
                Assert.Contains("themes/generic.baml", reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
        }
    }
}
