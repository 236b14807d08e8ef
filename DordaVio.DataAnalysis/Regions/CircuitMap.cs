using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A point of a circuit map, in map coordinates, with its distance along the lap.
	/// </summary>
	public abstract class MapPoint
	{
		public abstract double X { get; }
		public abstract double Y { get; }
		public abstract double Z { get; }
		public abstract double Distance { get; }
	}

	/// <summary>
	/// A map point that also knows its GPS position.
	/// </summary>
	public abstract class GpsMapPoint : MapPoint
	{
		public abstract double Latitude { get; }
		public abstract double Longitude { get; }
		public abstract double Altitude { get; }
		public abstract double Heading { get; }
	}

	/// <summary>
	/// A named stretch of a circuit (a corner or a straight) between two map points.
	/// </summary>
	public class MapSegment
	{
		/// <summary>
		/// The segment cannot change once built, because every property has a private setter that
		/// only this constructor assigns. Changing a segment means building a new one and putting
		/// it in the collection.
		/// </summary>
		public MapSegment(string name, string label, double startDistance, double endDistance, MapSegmentType type, int startPoint, int endPoint)
		{
			Name = name;
			Label = label;
			StartDistance = startDistance;
			EndDistance = endDistance;
			Type = type;
			StartPoint = startPoint;
			EndPoint = endPoint;
		}

		public string Name { get; private set; }
		public string Label { get; private set; }
		public double StartDistance { get; private set; }
		public double EndDistance { get; private set; }
		public MapSegmentType Type { get; private set; }
		public int StartPoint { get; private set; }
		public int EndPoint { get; private set; }
	}

	/// <summary>
	/// A plain Collection: editing it in place raises no event of its own.
	/// </summary>
	public class MapSegments : Collection<MapSegment>
	{
	}

	/// <summary>
	/// The map of a circuit: its points, segments and splits.
	/// </summary>
	public abstract class CircuitMap : IDisposable
	{
		public abstract string Name { get; set; }
		public abstract string Type { get; }
		public abstract float Length { get; set; }
		public abstract float InitialAngle { get; }
		public abstract long TypicalDuration { get; set; }
		public abstract ReadOnlyCollection<MapPoint> Points { get; }
		/// <summary>
		/// Segments can be replaced as a whole, while Points can only be read.
		/// </summary>
		public abstract MapSegments Segments { get; set; }
		public abstract IList<float> Splits { get; }

		public abstract Color GetSegmentTypeColor(MapSegmentType type);

		public abstract void SetSegmentTypeColor(MapSegmentType type, Color color);

		/// <summary>
		/// The map's events use the same accessors as those of a task. Subscribe runs on every add,
		/// and Unsubscribe runs only when a remove took a handler off, so removing a handler that
		/// was never added calls nothing.
		/// </summary>
		private EventHandler m_colorsChanged;
		public event EventHandler ColorsChanged
		{
			add { m_colorsChanged += value; Subscribe(); }
			remove { var before = m_colorsChanged; m_colorsChanged -= value; if (!ReferenceEquals(before, m_colorsChanged)) Unsubscribe(); }
		}
		protected virtual void OnColorsChanged(EventArgs e)
		{
			// Copied into a local so a handler removed on another thread between the check and the
			// call cannot cause a null call.
			EventHandler handler = m_colorsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_initialAngleChanged;
		public event EventHandler InitialAngleChanged
		{
			add { m_initialAngleChanged += value; Subscribe(); }
			remove { var before = m_initialAngleChanged; m_initialAngleChanged -= value; if (!ReferenceEquals(before, m_initialAngleChanged)) Unsubscribe(); }
		}
		protected virtual void OnInitialAngleChanged(EventArgs e)
		{
			EventHandler handler = m_initialAngleChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_lengthChanged;
		public event EventHandler LengthChanged
		{
			add { m_lengthChanged += value; Subscribe(); }
			remove { var before = m_lengthChanged; m_lengthChanged -= value; if (!ReferenceEquals(before, m_lengthChanged)) Unsubscribe(); }
		}
		protected virtual void OnLengthChanged(EventArgs e)
		{
			EventHandler handler = m_lengthChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_nameChanged;
		public event EventHandler NameChanged
		{
			add { m_nameChanged += value; Subscribe(); }
			remove { var before = m_nameChanged; m_nameChanged -= value; if (!ReferenceEquals(before, m_nameChanged)) Unsubscribe(); }
		}
		protected virtual void OnNameChanged(EventArgs e)
		{
			EventHandler handler = m_nameChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_pointsChanged;
		public event EventHandler PointsChanged
		{
			add { m_pointsChanged += value; Subscribe(); }
			remove { var before = m_pointsChanged; m_pointsChanged -= value; if (!ReferenceEquals(before, m_pointsChanged)) Unsubscribe(); }
		}
		protected virtual void OnPointsChanged(EventArgs e)
		{
			EventHandler handler = m_pointsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_segmentsChanged;
		public event EventHandler SegmentsChanged
		{
			add { m_segmentsChanged += value; Subscribe(); }
			remove { var before = m_segmentsChanged; m_segmentsChanged -= value; if (!ReferenceEquals(before, m_segmentsChanged)) Unsubscribe(); }
		}
		protected virtual void OnSegmentsChanged(EventArgs e)
		{
			EventHandler handler = m_segmentsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_splitsChanged;
		public event EventHandler SplitsChanged
		{
			add { m_splitsChanged += value; Subscribe(); }
			remove { var before = m_splitsChanged; m_splitsChanged -= value; if (!ReferenceEquals(before, m_splitsChanged)) Unsubscribe(); }
		}
		protected virtual void OnSplitsChanged(EventArgs e)
		{
			EventHandler handler = m_splitsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_typicalDurationChanged;
		public event EventHandler TypicalDurationChanged
		{
			add { m_typicalDurationChanged += value; Subscribe(); }
			remove { var before = m_typicalDurationChanged; m_typicalDurationChanged -= value; if (!ReferenceEquals(before, m_typicalDurationChanged)) Unsubscribe(); }
		}
		protected virtual void OnTypicalDurationChanged(EventArgs e)
		{
			EventHandler handler = m_typicalDurationChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		/// <summary>
		/// Terminating follows the same pattern, so an implementation counting Subscribe calls sees
		/// it together with the other map events.
		/// </summary>
		private EventHandler m_terminating;
		public event EventHandler Terminating
		{
			add { m_terminating += value; Subscribe(); }
			remove { var before = m_terminating; m_terminating -= value; if (!ReferenceEquals(before, m_terminating)) Unsubscribe(); }
		}
		protected virtual void OnTerminating(EventArgs e)
		{
			EventHandler handler = m_terminating;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Called each time a handler is added to one of this object's events; an implementation
		/// connects to its source's notifications on the first call.
		/// </summary>
		protected virtual void Subscribe()
		{
		}

		/// <summary>
		/// Called each time a handler is taken off an event; balances <see cref="Subscribe"/>.
		/// </summary>
		protected virtual void Unsubscribe()
		{
		}

		public void Dispose()
		{
			Dispose(true);
			// SuppressFinalize keeps a finalizer in a derived class from running again after the
			// map was disposed explicitly.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
