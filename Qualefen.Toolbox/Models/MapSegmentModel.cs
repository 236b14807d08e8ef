/*
 * Models one named, typed segment of a map route as a time region whose bounds come from the first
 * and last items of its location collection. Every item in Locations is cast to MapLocationModel,
 * so the collection must hold only that type or the cast throws. The constructor builds the
 * initial region from those end items' times. Edits to the collection raise change notifications
 * for the distance-based properties and LengthChanged, but the region's times are refreshed only
 * when UpdateTimeRegion is called.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Qualefen.Toolbox.Infrastructure;

using Microsoft.Maps.MapControl.WPF;

using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.Models
{
  [DebuggerDisplay("{Type}: {Name}")]
  public class MapSegmentModel
    : TimeRegionModel, IMapSegmentModel
  {
    #region Public constructors

    /// <summary>
    /// An empty collection gives a region from 0 to 0, and the region starts with its hidden flag
    /// false. The handler attached here is what keeps StartDistance, EndDistance, Length and
    /// EndLocation notifications in step with later edits to the collection.
    /// </summary>
    public MapSegmentModel([NotNull] IMapModel map, MapSegmentType type, string name, [NotNull] LocationCollection locations)
      : base(new TimeRegion(locations.Any() ? locations.Cast<MapLocationModel>().First().Time : 0,
                            locations.Any() ? locations.Cast<MapLocationModel>().Last().Time : 0,
                            name,
                            false),
             true,
             false,
             true)
    {
      m_name = name;
      m_type = type;
      Map = map;
      Locations = locations;
      Locations.CollectionChanged += Locations_CollectionChanged;
    }

    #endregion

    #region Public properties

    public string Name
    {
      get
      {
        return m_name;
      }

      // Notifications fire only when the value actually changes, so assigning the same name twice
      // raises nothing. The region built earlier keeps the old name until UpdateTimeRegion runs.
      set
      {
        if (value != m_name)
        {
          m_name = value;
          OnNameChanged();
        }
      }
    }

    public event EventHandler NameChanged;

    public MapSegmentType Type
    {
      get
      {
        return m_type;
      }

      set
      {
        if (value != m_type)
        {
          m_type = value;
          OnTypeChanged();
        }
      }
    }

    public event EventHandler TypeChanged;

    public IMapModel Map { get; set; }

    public LocationCollection Locations { get; private set; }

    /// <summary>
    /// Returns the result of Clone on the last location rather than the stored item, or null when
    /// the collection is empty.
    /// </summary>
    public MapLocationModel EndLocation
    {
      get
      {
        var res = Locations.Cast<MapLocationModel>().LastOrDefault();
        return res == null ? null : res.Clone();
      }
    }

    public double StartDistance
    {
      get
      {
        return Locations.Any()
               ? Locations.Cast<MapLocationModel>().First().Distance
               : 0.0;
      }
    }

    public double EndDistance
    {
      get
      {
        return Locations.Any()
               ? Locations.Cast<MapLocationModel>().Last().Distance
               : 0.0;
      }
    }

    /// <summary>
    /// The difference between the distances of the last and first locations, for example 450.5 -
    /// 120.0 = 330.5; with no locations both ends read 0.0 and the length is 0.
    /// </summary>
    public double Length
    {
      get
      {
        return EndDistance - StartDistance;
      }
    }

    public event EventHandler LengthChanged;

    #endregion

    #region Internal methods

    /// <summary>
    /// Rebuilds the region from the current first and last location times, the current Name and the
    /// existing hidden flag. With an empty collection the previous region is left unchanged.
    /// </summary>
    [SuppressPropertyChangedWarnings]
    internal void UpdateTimeRegion()
    {
      // The caller is responible for calling UpdateTimeRegion if he wishes the time in the Region....
      if (Locations.Any())
      {
        Region = new TimeRegion(Locations.Cast<MapLocationModel>().First().Time,
                                Locations.Cast<MapLocationModel>().Last().Time,
                                Name,
                                Region.Hidden);
      }
    }

    #endregion

    #region Private methods

    private void OnNameChanged()
    {
      RaisePropertyChanged(this, s_namePropertyChangedEventArgs);

      if (NameChanged != null)
      {
        NameChanged(this, EventArgs.Empty);
      }
    }

    private void OnTypeChanged()
    {
      RaisePropertyChanged(this, s_typePropertyChangedEventArgs);

      if (TypeChanged != null)
      {
        TypeChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// Runs for any add, remove, replace or reset and raises the notifications unconditionally,
    /// whether or not the end items changed. It does not touch Region.
    /// </summary>
    [SuppressPropertyChangedWarnings]
    private void Locations_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
      // We know that the collection that triggered this call may have been the Locations collection, which has a distance that determines the timestamp and impacts the
      // start and end distances.

      RaisePropertyChanged(this, s_startDistancePropertyChangedEventArgs);
      RaisePropertyChanged(this, s_endDistancePropertyChangedEventArgs);
      RaisePropertyChanged(this, s_lengthPropertyChangedEventArgs);
      RaisePropertyChanged(this, s_endLocationPropertyChangedEventArgs);

      if (LengthChanged != null)
      {
        LengthChanged(this, EventArgs.Empty);
      }
    }

    #endregion

    #region Private fields

    /// <summary>
    /// Cached once per type and reused for every notification, so no event-args object is allocated
    /// per change.
    /// </summary>
    private static readonly PropertyChangedEventArgs s_namePropertyChangedEventArgs = new PropertyChangedEventArgs("Name");
    private static readonly PropertyChangedEventArgs s_typePropertyChangedEventArgs = new PropertyChangedEventArgs("Type");
    private static readonly PropertyChangedEventArgs s_startDistancePropertyChangedEventArgs = new PropertyChangedEventArgs("StartDistance");
    private static readonly PropertyChangedEventArgs s_endDistancePropertyChangedEventArgs = new PropertyChangedEventArgs("EndDistance");
    private static readonly PropertyChangedEventArgs s_lengthPropertyChangedEventArgs = new PropertyChangedEventArgs("Length");
    private static readonly PropertyChangedEventArgs s_endLocationPropertyChangedEventArgs = new PropertyChangedEventArgs("EndLocation");
    private string m_name;
    private MapSegmentType m_type;

    #endregion
  }
}
