using System;
using Qualefen.Infrastructure;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Infrastructure
{
    /// <summary>
    /// A time region (a lap) that can be selected.
    /// </summary>
    public interface ITimeRegion : ISelectable
    {
        TimeRegion Region { get; }

        event EventHandler RegionChanged;

        /// <summary>
        /// Whether this is the fastest of its laps.
        /// </summary>
        bool IsFastest { get; }

        /// <summary>
        /// Whether the lap takes part in finding the fastest.
        /// </summary>
        bool IncludeInPerformanceRanking { get; }

        TimeSpan Duration { get; }

        /// <summary>
        /// The duration as minutes and seconds.
        /// </summary>
        string DurationString { get; }
    }
}
