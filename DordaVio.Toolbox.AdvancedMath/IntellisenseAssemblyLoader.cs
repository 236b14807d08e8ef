using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Syncfusion.Windows.Edit;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// Builds the script editor's intellisense list from assemblies: one item per public type,
    /// whose nested items are the type's public members.
    /// </summary>
    internal static class IntellisenseAssemblyLoader
    {
        /// <summary>
        /// The path of a framework assembly, e.g. "System.Xml", in the runtime's directory.
        /// </summary>
        internal static string GetAssemblyStringsForSpecifiedAssemblies(string assemblyName)
        {
            return Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), assemblyName + ".dll");
        }

        /// <summary>
        /// The items of every assembly at the paths, sorted by name. A path that does not exist or
        /// cannot be loaded adds nothing; of an assembly whose types cannot all be loaded, the types
        /// that loaded are listed.
        /// </summary>
        internal static List<CustomIntellisenseItem> LoadIntellisenseItems(List<string> assemblyPaths)
        {
            var items = new List<CustomIntellisenseItem>();
            foreach (string path in assemblyPaths)
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(path).GetExportedTypes();
                }
                catch (ReflectionTypeLoadException exception)
                {
                    types = exception.Types.Where(t => t != null && t.IsPublic).ToArray();
                }
                catch (Exception exception) when (exception is IOException || exception is BadImageFormatException || exception is ArgumentException || exception is NotSupportedException)
                {
                    continue;
                }

                foreach (Type type in types)
                {
                    items.Add(new CustomIntellisenseItem
                    {
                        Text = type.Name,
                        Tooltip = type.FullName,
                        NestedItems = type.GetMembers(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                            .Where(m => !(m is MethodInfo method && method.IsSpecialName) && !(m is ConstructorInfo))
                            .Select(m => m.Name)
                            .Distinct()
                            .OrderBy(n => n, StringComparer.OrdinalIgnoreCase)
                            .Select(n => (IIntellisenseItem)new CustomIntellisenseItem { Text = n, Tooltip = type.FullName + "." + n })
                            .ToList()
                    });
                }
            }
            return items.OrderBy(i => i.Text, StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
