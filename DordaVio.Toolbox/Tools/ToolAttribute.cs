namespace DordaVio.Toolbox.Tools
{
    /// <summary>
    /// Specifies that a type is expected to be a Toolbox tool implementation. All Tools
    /// must also implement <see cref="Tool"/> else the type will be ignored.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ToolAttribute : System.Attribute
    {
        public ToolAttribute(string name)
        {
            // A null, empty or whitespace-only name throws ArgumentNullException, so every tool
            // carries a usable name.
            if (string.IsNullOrWhiteSpace(name))
                throw new System.ArgumentNullException(nameof(name));

            Name = name;
        }

        /// <summary>
        /// Gets the name provided in the attribute
        /// </summary>
        public string Name { get; }
    }
}
