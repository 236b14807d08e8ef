using System.Collections.Generic;

namespace DordaVio.Toolbox.Export
{
    /// <summary>
    /// Specifies that an assembly contains expected toolbox export engine implementations.
    /// A valid ExportEngine implementation must be annotated with the ExportEngineAttribute attribute and
    /// inherit from <see cref="ExportEngine"/>.
    /// <para/>
    /// If no expected <see cref="ExportEngine"/> implementations are found in an assembly that inherits
    /// from DordaVio.Toolbox the assembly will be ignored.
    /// <para/>
    /// <c>[assembly: ContainsExportEngines(
    /// new Type[]
    /// {
    ///     typeof(ExportEngine1),
    ///     typeof(ExportEngine2),
    ///     typeof(ExportEngine3)
    /// })]</c>
    /// <para/>
    /// NOTE - this attribute is used to provide increased efficiency when loading Toolbox export engines.
    /// Normally the loading mechanism is co-recursive and reflection is used to find explicitly
    /// known types, This type excplicitly annotates the export engines in an assembly - hence avoiding 
    /// recursion and the need to use reflectoin to find export engines and hence improves tool loading time.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed class ContainsExportEnginesAttribute : System.Attribute
    {
        /// <summary>
        /// Specifies the types that the assembly should be expected to contain.
        /// </summary>
        /// <param name="types">The collection of Types of export engines expected to be contained in the assembly.</param>
        public ContainsExportEnginesAttribute(System.Type[] types)
        {
            // The array is stored as given, without copying or checking. A null array, or a type
            // that is not an ExportEngine, is accepted here and must be handled by whatever reads
            // Types. AllowMultiple is false, so one attribute has to list every engine in the
            // assembly.
            Types = types;
        }

        /// <summary>
        /// Returns the types of export engines known to be contained in the assembly
        /// </summary>
        public IEnumerable<System.Type> Types { get; }
    }
}
