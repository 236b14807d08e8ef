using Qualefen.UI.Converters;

namespace Qualefen.Toolbox.ViewModels
{
    /// <summary>
    /// The ways that tracks are ordered in the track database.
    /// </summary>
    [EnumResourceManagerForLabels(typeof(Properties.Resources))]
    public enum TrackSortOrder
    {
        /// <summary>
        /// Prioritise by the distance from the file-datum outing location and each track.
        /// </summary>
        DistanceFromRecordingAscending,
        /// <summary>
        /// Prioritise by track name, ascending.
        /// </summary>
        NameAscending,
        /// <summary>
        /// Prioritise by track name, descending.
        /// </summary>
        NameDescending
    }
}
