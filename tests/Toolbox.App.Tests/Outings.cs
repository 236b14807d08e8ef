using System;
using System.IO;
using AnalysisHost.Model;
using DordaVio.DataAnalysis;

namespace Toolbox.App.Tests
{
    /// <summary>
    /// Outings of the analysis host stand-in's text format, written to temporary files.
    /// </summary>
    internal static class Outings
    {
        public static string Write(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// An outing of the given rows, each "seconds value value ..." for the given header.
        /// </summary>
        public static Outing Load(string header, params string[] rows)
        {
            return new HostOutingFactory().GetOuting(Write("time " + header + Environment.NewLine + string.Join(Environment.NewLine, rows) + Environment.NewLine));
        }
    }
}
