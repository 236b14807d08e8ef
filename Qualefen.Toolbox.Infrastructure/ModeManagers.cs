using System;

namespace Qualefen.Toolbox.Infrastructure
{
    /// <summary>
    /// Whether laps are compared by distance rather than by time.
    /// </summary>
    public interface IDistanceModeManager
    {
        bool IsDistanceMode { get; set; }

        event EventHandler IsDistanceModeChanged;
    }

    /// <summary>
    /// What the current lap is compared against.
    /// </summary>
    public interface IComparisonModeManager
    {
        ComparisonMode ComparisonMode { get; set; }

        event EventHandler ComparisonModeChanged;
    }

    /// <summary>
    /// The unit scheme values are shown in.
    /// </summary>
    public interface IUnitSchemeManager
    {
        UnitScheme UnitScheme { get; set; }

        event EventHandler UnitSchemeChanged;

        UnitScheme DetectedUnitScheme { get; }
    }
}
