using System;

namespace DordaVio.Toolbox.Export
{
    /// <summary>
    /// Specifies that a type is expected to be a Toolbox export engine implementation. All ExportEngines
    /// must also implement <see cref="ExportEngine"/> else the type will be ignored.
    /// </summary>
    [AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ExportEngineAttribute : Attribute
    {
        public ExportEngineAttribute(string name)
        {
            // A null, empty or whitespace-only name throws ArgumentNullException. The name is
            // shown in the Export submenu, so it must have visible text.
            if (string.IsNullOrWhiteSpace(name))
                throw new System.ArgumentNullException(nameof(name));

            Name = name;
        }

        /// <summary>
        /// Gets the name provided in the attribute for the export engine. This name
        /// appears in the Toolbox menu bar in the Export submenu.
        /// </summary>
        public string Name { get; }
    }
}
