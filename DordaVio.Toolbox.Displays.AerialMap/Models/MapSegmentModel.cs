/*
 * Represents one named run of map locations as a selectable segment. It tracks the segment's time
 * region, name, type and selection, and reports each change through both a dedicated event and
 * PropertyChanged. Distances, length and end location are computed from the first and last entries
 * of Locations on every read, and any change to that collection re-announces them and raises
 * LengthChanged. The time region is taken from the locations at construction and refreshed only
 * when UpdateTimeRegion is called. Entries in Locations are cast to MapLocationModel, so the
 * collection must hold only that type.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using Qualefen.Infrastructure;
using Microsoft.Maps.MapControl.WPF;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.Displays.AerialMap.Models
{
    [DebuggerDisplay("{Type}: {Name} ({Locations.Count} points)")]
	public class MapSegmentModel : ISelectable, INotifyPropertyChanged
	{
		public MapSegmentModel(IMapModel map, MapSegmentType type, String name, LocationCollection locations)
		{
            // An empty collection gives a region from 0 to 0, and the region starts not hidden.
            m_region = new TimeRegion
            (
                locations.Any() ? ((MapLocationModel)locations.First()).Time : 0,
                locations.Any() ? ((MapLocationModel)locations.Last()).Time : 0,
                name,
                false
            );
            m_name = name;
            m_type = type;

            Map = map;
            Locations = locations;

            // The subscription lets the derived distance values be re-announced whenever locations
            // are added, removed or replaced.
            Locations.CollectionChanged += Locations_CollectionChanged;
        }
        /// <summary>
        /// Segments start selected.
        /// </summary>
        private bool m_isSelected = true;

        #region MapSegment Members

        public TimeRegion Region
        {
            get { return m_region; }
            // Only UpdateTimeRegion or a derived class can replace the region. An unequal value
            // raises PropertyChanged and then RegionChanged.
            protected set
            {
                if (value != m_region)
                {
                    m_region = value;
                    OnRegionChanged();
                }
            }
        }
        private static readonly PropertyChangedEventArgs s_regionPropertyChangedEventArgs = new PropertyChangedEventArgs("Region");
	    private TimeRegion m_region;

	    public event EventHandler RegionChanged;

	    private void OnRegionChanged()
	    {
	        RaisePropertyChanged(this, s_regionPropertyChangedEventArgs);
	        var handler = RegionChanged;
	        if (handler != null)
	        {
	            handler(this, EventArgs.Empty);
	        }
	    }
	    /// <summary>
	    /// Setting the same value raises nothing. A change raises PropertyChanged before
	    /// IsSelectedChanged, the same order Name and Type use.
	    /// </summary>
	    public bool IsSelected
	    {
	        get { return m_isSelected; }
	        set
	        {
	            if (m_isSelected != value)
	            {
	                m_isSelected = value;
	                OnIsSelectedChanged();
	            }
	        }
        }
        private static readonly PropertyChangedEventArgs s_isSelectedPropertyChangedEventArgs = new PropertyChangedEventArgs("IsSelected");

        public event EventHandler IsSelectedChanged;

        private void OnIsSelectedChanged()
        {
            RaisePropertyChanged(this, s_isSelectedPropertyChangedEventArgs);
            var handler = IsSelectedChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public String Name
        {
            get { return m_name; }
            set
            {
                if (value != m_name)
                {
                    m_name = value;
                    OnNameChanged();
                }
            }
        }
        private static readonly PropertyChangedEventArgs s_namePropertyChangedEventArgs = new PropertyChangedEventArgs("Name");
        private String m_name;

        public event EventHandler NameChanged;

        private void OnNameChanged()
        {
            RaisePropertyChanged(this, s_namePropertyChangedEventArgs);
            var handler = NameChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

	    public MapSegmentType Type
        {
            get { return m_type; }
            set
            {
                if (value != m_type)
                {
                    m_type = value;
                    OnTypeChanged();
                }
            }
        }
        private static readonly PropertyChangedEventArgs s_typePropertyChangedEventArgs = new PropertyChangedEventArgs("Type");
	    private MapSegmentType m_type;

        public event EventHandler TypeChanged;

        private void OnTypeChanged()
	    {
            RaisePropertyChanged(this, s_typePropertyChangedEventArgs);
            var handler = TypeChanged;
	        if (handler != null)
	        {
	            handler(this, EventArgs.Empty);
	        }
	    }

        public IMapModel Map
        {
            get;
            set;
        }

        public LocationCollection Locations
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns a clone of the last location rather than the stored instance, or null when there
        /// are no locations.
        /// </summary>
        public MapLocationModel EndLocation
        {
            get
            {
                var location = Locations.Cast<MapLocationModel>().LastOrDefault();
                return location != null ? location.Clone() : null;
            }
        }
        /// <summary>
        /// These cached argument objects are raised from Locations_CollectionChanged rather than
        /// from setters, because the values they announce are computed.
        /// </summary>
        private static readonly PropertyChangedEventArgs s_endLocationPropertyChangedEventArgs = new PropertyChangedEventArgs("EndLocation");

        public double StartDistance
        {
            get { return Locations.Any() ? ((MapLocationModel)Locations.First()).Distance : 0; }
        }
        private static readonly PropertyChangedEventArgs s_startDistancePropertyChangedEventArgs = new PropertyChangedEventArgs("StartDistance");

        public double EndDistance
        {
            get { return Locations.Any() ? ((MapLocationModel)Locations.Last()).Distance : 0; }
        }
        private static readonly PropertyChangedEventArgs s_endDistancePropertyChangedEventArgs = new PropertyChangedEventArgs("EndDistance");

        /// <summary>
        /// Computed from the first and last locations' distances, so 120 and 480 give 360; an empty
        /// segment gives 0.
        /// </summary>
        public double Length
        {
            get { return EndDistance - StartDistance; }
        }
        private static readonly PropertyChangedEventArgs s_lengthPropertyChangedEventArgs = new PropertyChangedEventArgs("Length");

        public event EventHandler LengthChanged;
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Rebuilds the region from the first and last location times and the current Name, keeping
        /// the existing Hidden flag. With no locations the region is left as it was.
        /// </summary>
        internal void UpdateTimeRegion()
        {
            if (Locations.Any())
            {
                Region = new TimeRegion
                (
                    ((MapLocationModel)Locations.First()).Time,
                    ((MapLocationModel)Locations.Last()).Time,
                    Name,
                    Region.Hidden
                );
            }
        }

        #region Event Handlers

        /// <summary>
        /// Any collection change, including one in the middle or a reset, re-announces all four
        /// derived values and raises LengthChanged, even when the first and last entries did not
        /// change.
        /// </summary>
        private void Locations_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(this, s_startDistancePropertyChangedEventArgs);
            RaisePropertyChanged(this, s_endDistancePropertyChangedEventArgs);
            RaisePropertyChanged(this, s_lengthPropertyChangedEventArgs);
            RaisePropertyChanged(this, s_endLocationPropertyChangedEventArgs);

            var handler = LengthChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Passes this as the sender, whatever is given in sender.
        /// </summary>
        private void RaisePropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
	}
}
