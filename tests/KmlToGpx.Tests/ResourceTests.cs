using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace KmlToGpx.Tests
{
    // WPF does not run here: the program's compiled pages are read from its .g.resources instead.
    public class ResourceTests
    {
        [Fact]
        public void TheWindowThatAppXamlStartsIsAPageOfTheProgram()
        {
            var assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Qualefen.Toolbox.KMLtoGPXConverter.exe"));
            using (var reader = new ResourceReader(assembly.GetManifestResourceStream("Qualefen.Toolbox.KMLtoGPXConverter.g.resources")))
                // StartupUri="MainWindow.xaml" is looked up, lower-cased, at the root of the resources.
                Assert.Contains("mainwindow.baml", reader.Cast<DictionaryEntry>().Select(e => (string)e.Key));
        }
    }
}
