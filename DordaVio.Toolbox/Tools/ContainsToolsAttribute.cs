using System.Collections.Generic;

namespace DordaVio.Toolbox.Tools
{
    /// <summary>
    /// Specifies that an assembly contains expected toolbox tool implementations.
    /// A valid Tool implementation must be annotated with the ToolAttribute attribute and
    /// inherit from <see cref="Tool"/>.
    /// <para/>
    /// If no expected <see cref="Tool"/> implementations are found in an assembly that inherits
    /// from DordaVio.Toolbox the assembly will be ignored.
    /// <para/>
    /// <b>Assembly Annotation Example</b>
    /// <para/>
    /// [assembly: ContainsTools(
    /// new Type[]
    /// {
    ///     typeof(Tool1),
    ///     typeof(Tool2),
    ///     typeof(Tool3)
    /// })]
    /// 
    /// <para/>
    /// NOTE - this attribute is used to provide increased efficiency when loading Toolbox tools.
    /// Normally the loading mechanism is co-recursive and reflection is used to find explicitly
    /// known types, This type excplicitly annotates the tools in an assembly - hence avoiding 
    /// recursion and the need to use reflectoin to find tools and hence improves tool loading time.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed class ContainsToolsAttribute : System.Attribute
    {
        /// <summary>
        /// Specifies the types that the assembly should be expected to contain.
        /// </summary>
        /// <param name="types">The collection of Types of tools expected to be contained in the assembly.</param>
        public ContainsToolsAttribute(System.Type[] types)
        {
            // The array is stored as given, without copying or checking. A null array, or an entry
            // that is not a Tool subclass, is accepted here and must be handled by whatever reads
            // Types. AllowMultiple is false, so one attribute has to list every tool in the
            // assembly.
            Types = types;
        }

        /// <summary>
        /// Returns the types of tools known to be contained in the assembly
        /// </summary>
        public IEnumerable<System.Type> Types { get; }
    }
}
