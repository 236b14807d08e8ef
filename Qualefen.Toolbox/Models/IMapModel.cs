/*
 * Declares a map route model made of selectable segments, markers, locations with a start and a
 * finish, and a cursor position. Most collections and selections come with their own change
 * events, and the model also raises PropertyChanged, so views can refresh on either. It also
 * converts between two distance scales.
 */
using Qualefen.Infrastructure;
using Microsoft.Maps.MapControl.WPF;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System;

namespace Qualefen.Toolbox.Models
{
    #region Interfaces

    public interface IMapModel
        : ISelectableCollection<MapSegmentModel>, INotifyPropertyChanged
    {
        bool IsClosed { get; }

        double Length { get; }

        MapDirection Direction { get; }

        MapCursorPositionModel CursorPosition { get; }

        ObservableCollection<MapMarkerModel> Markers { get; }

        event EventHandler MarkersChanged;

        ObservableCollection<MapSegmentModel> Segments { get; }

        event EventHandler SegmentsChanged;

        IEnumerable<MapSegmentModel> SelectedSegments { get; }

        event EventHandler SelectedSegmentsChanged;

        IEnumerable<MapLocationModel> Locations { get; }

        MapLocationModel StartLocation { get; }

        MapLocationModel FinishLocation { get; }

        IEnumerable<MapLocationModel> SelectedLocations { get; }

        event EventHandler<SelectedLocationsChangedEventArgs> SelectedLocationsChanged;

        MapLocationModel HitTest(Location location, double radius);

        /// <summary>
        /// Both conversions take a nullable distance but return a plain double, so each
        /// implementation decides what null becomes.
        /// </summary>
        double DistanceToGpsMapDistance(double? distance);

        double GpsMapDistanceToDistance(double? distance);
    }

    #endregion
}
