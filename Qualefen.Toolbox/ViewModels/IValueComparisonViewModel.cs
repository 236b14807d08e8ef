namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// Describes the public abstraction of a value comparison view model.
    /// </summary>
    /// <remarks>
    /// Used for exposing the bare-minimum of data to a view model.
    /// </remarks>
    public interface IValueComparisonViewModel
    {
        /// <summary>
        /// Identifies the current value.
        /// </summary>
        string CurrentValue { get; }
        /// <summary>
        /// Identifies the datum value.
        /// </summary>
        string DatumValue { get; }
        /// <summary>
        /// Identifies the delta value.
        /// </summary>
        string DeltaValue { get; }
        /// <summary>
        /// True if the datum value has been loaded, false otherwise.
        /// </summary>
        /// <remarks>
        /// Used for stopping the use of loaded track comparison mode from happening when there is
        /// a null datum and no user datum was found.
        /// </remarks>
        bool IsDatumLoaded { get; }
        /// <summary>
        /// The name of the value.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The name and unit of the value.
        /// </summary>
        /// <remarks>
        /// Combines the Name and Unit properties, with analysis-view themes of having the name
        /// pre-formatted as upper-case.
        /// </remarks>
        string NameAndUnit { get; }
    }
}
