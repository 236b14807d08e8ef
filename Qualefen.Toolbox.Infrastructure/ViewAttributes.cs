using System;

namespace Qualefen.Toolbox.Infrastructure
{
    /// <summary>
    /// Marks an outing details page that shows the selected time regions (laps).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisplaysTimeRegionsAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks an outing details page that keeps the current and datum cursors in step.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SynchronizesDataAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks an outing details page that compares current and datum values.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ComparesDataValuesAttribute : Attribute
    {
    }
}
