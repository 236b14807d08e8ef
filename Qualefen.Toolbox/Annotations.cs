using System;

namespace Qualefen.Toolbox
{
    /// <summary>
    /// Code annotation: the parameter is never null. A marker for code analysis only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Method)]
    internal sealed class NotNullAttribute : Attribute
    {
    }

    /// <summary>
    /// Code annotation: the method raises property notifications of its own, so a property
    /// notification weaver is not to warn about it. A marker only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class SuppressPropertyChangedWarningsAttribute : Attribute
    {
    }
}
