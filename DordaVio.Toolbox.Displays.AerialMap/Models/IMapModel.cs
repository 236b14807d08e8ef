/*
 * Contract for a map built from selectable segments. It exposes the segments, the markers, the
 * flattened and the selected locations, display state flags, and a change event for each. It also
 * provides hit testing against locations and conversion between track distances and map distances
 * in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;
using Qualefen.Infrastructure;
using Microsoft.Maps.MapControl.WPF;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Displays.AerialMap.Tracks;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    public interface IMapModel : ISelectableCollection<MapSegmentModel>, INotifyPropertyChanged, IDisposable
	{
        #region ISelectable Members

        DataSelection DataSelection { get; }

        Channel CorrectedDistance { get; }

        Boolean IsHidden { get; }

        event EventHandler IsHiddenChanged;

        Boolean IsRealTime { get; }

        event EventHandler IsRealtimeChanged;

        #endregion

        #region IMapModel Members

        Boolean IsClosed { get; }

        Double Length { get; }

        MapDirection Direction { get; }

        Brush Brush { get; }

        MapLocationModel CursorPosition { get; set; }

        ObservableCollection<MapMarkerModel> Markers { get; }

        event EventHandler MarkersChanged;

        ObservableCollection<MapSegmentModel> Segments { get; }

        event EventHandler SegmentsChanged;

        IEnumerable<MapLocationModel> Locations { get; }

        IEnumerable<MapLocationModel> SelectedLocations { get; }

        /// <summary>
        /// The event args tell handlers whether the change came from a task cursor change.
        /// </summary>
        event EventHandler<SelectedLocationsChangedEventArgs> SelectedLocationsChanged;

        MapLocationModel HitTest(Location location, Double radius);

        Double DistanceToGpsMapDistance(Double? distance);

        Double GpsMapDistanceToDistance(Double? distance);

        #endregion
    }
}
