using Qualefen.Infrastructure;
using Qualefen.Toolbox.Tracks;
using System;
using System.ComponentModel;

namespace Qualefen.Toolbox.Models
{
    /// <summary>
    /// A map with an underlying track.
    /// </summary>
    /// <remarks>
    /// Identifies that the map is a track map with track block capabilities.
    /// </remarks>
    public interface ITrackMapModel : IMapModel, ISelectableCollection<MapSegmentModel>, INotifyPropertyChanged
    {
        /// <summary>
        /// The track this model represents.
        /// </summary>
        Track Track { get; }
        /// <summary>
        /// Raised when the track changes.
        /// </summary>
        event EventHandler TrackChanged;
        /// <summary>
        /// Update the specific segment with a new end.
        /// </summary>
        /// <param name="Segment">The segment to be updated.</param>
        /// <param name="end">The end location to update the segment with.</param>
        /// <returns>The new pin location model.</returns>
        /// <remarks>
        /// Updates the end of a segment when a Pin is dragged.
        /// </remarks>
        MapLocationModel UpdateSegmentEnd(MapSegmentModel Segment, MapLocationModel end);
    }
}
