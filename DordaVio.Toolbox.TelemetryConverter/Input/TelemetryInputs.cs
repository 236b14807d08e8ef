/*
 * Discovers converter types during type initialization by scanning the Converters folder beside
 * the executing assembly for DLLs. Each file is loaded, and the types listed by every
 * TelemetryInputsAttribute on that assembly are collected. A file that fails to load is logged as
 * a warning together with its exception and then skipped. The resulting list is exposed as Values,
 * which RestrictTo can later narrow to one named entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DordaVio.Diagnostics;
using static DordaVio.Diagnostics.Log;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    public static class TelemetryInputs
    {
        private const string s_dllFileFilter = "*.dll";
        private static readonly string s_convertersFolder;
        private const string s_source = "TelemetryInputs";

        static TelemetryInputs()
        {
            s_convertersFolder = "Converters";

            var inputTypes = new List<ConverterType>();
            foreach (var currentInputFile in Directory.EnumerateFiles(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), s_convertersFolder), s_dllFileFilter))
            {
                Assembly assembly = null;
                try
                {
                    assembly = Assembly.LoadFrom(currentInputFile);
                }
                catch (Exception ex)
                {
                    Add(Severity.Warning, s_source, $"Failed to load assembly \"{currentInputFile}\"");
                    Add(s_source, ex);
                }
                // A null assembly here means the load failed, so the loop moves on to the next
                // file.
                if (assembly != null)
                {
                    foreach (var currentAttribute in assembly.GetCustomAttributes<TelemetryInputsAttribute>())
                    {
                        inputTypes.AddRange(currentAttribute.Types);
                    }
                }
            }

            Values = inputTypes;
        }

        public static IEnumerable<ConverterType> Values { get; private set; }

        public static void RestrictTo(string name)
        {
            // SingleOrDefault throws if more than one entry has the name, and gives null if none
            // does.
            var requested = Values.SingleOrDefault(i => i.Name == name);
            // Narrowing works on the current Values, so calls compound: restricting to A and then
            // to B leaves no entries. An unknown name also leaves Values empty.
            Values = requested == null ? Enumerable.Empty<ConverterType>() : new[] { requested };
        }
    }
}
