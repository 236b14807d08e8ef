using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DordaVio.DataAnalysis
{
	/// <summary>
	/// A named value of a data selection with its display settings; its value is a
	/// <see cref="Scalar"/>.
	/// </summary>
	public abstract class Metric : IData<QuantifiedName, Scalar>, ICloneable
	{
		private DataSelection m_dataSelection;

		public abstract QuantifiedName Name { get; }
		public abstract string Label { get; }
		public abstract string Description { get; }
		public abstract Quantity Quantity { get; }
		public abstract Unit Unit { get; }
		public abstract string UnitString { get; }
		public abstract int DecimalPlaces { get; }
		public abstract string FormatString { get; }
		public abstract Scalar Data { get; }
		public abstract DataState State { get; }
		public abstract DataAvailability Availability { get; }

		public virtual DataSelection DataSelection
		{
			get { return m_dataSelection; }
			set { m_dataSelection = value; }
		}

		/// <summary>
		/// The scalar's value in the metric's unit.
		/// </summary>
		public abstract double GetDisplayValue(Scalar scalar);

		public abstract Metric Convert(Unit unitTo);

		public abstract object Clone();

		public override string ToString()
		{
			return Label;
		}

		private EventHandler<DataChangedEventArgs> m_dataChanged;
		public virtual event EventHandler<DataChangedEventArgs> DataChanged
		{
			add { m_dataChanged += value; Subscribe(); }
			remove { var before = m_dataChanged; m_dataChanged -= value; if (!ReferenceEquals(before, m_dataChanged)) Unsubscribe(); }
		}
		protected virtual void OnDataChanged(DataChangedEventArgs e)
		{
			EventHandler<DataChangedEventArgs> handler = m_dataChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<StateChangedEventArgs> m_stateChanged;
		public virtual event EventHandler<StateChangedEventArgs> StateChanged
		{
			add { m_stateChanged += value; Subscribe(); }
			remove { var before = m_stateChanged; m_stateChanged -= value; if (!ReferenceEquals(before, m_stateChanged)) Unsubscribe(); }
		}
		protected virtual void OnStateChanged(StateChangedEventArgs e)
		{
			EventHandler<StateChangedEventArgs> handler = m_stateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_availabilityChanged;
		public virtual event EventHandler AvailabilityChanged
		{
			add { m_availabilityChanged += value; Subscribe(); }
			remove { var before = m_availabilityChanged; m_availabilityChanged -= value; if (!ReferenceEquals(before, m_availabilityChanged)) Unsubscribe(); }
		}
		protected virtual void OnAvailabilityChanged(EventArgs e)
		{
			EventHandler handler = m_availabilityChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_internalStateChanging;
		public virtual event EventHandler InternalStateChanging
		{
			add { m_internalStateChanging += value; Subscribe(); }
			remove { var before = m_internalStateChanging; m_internalStateChanging -= value; if (!ReferenceEquals(before, m_internalStateChanging)) Unsubscribe(); }
		}
		protected virtual void OnInternalStateChanging(EventArgs e)
		{
			EventHandler handler = m_internalStateChanging;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_terminating;
		public virtual event EventHandler Terminating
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
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// What a math metric is: its key, description, unit and display precision.
	/// </summary>
	public class MathMetricInformation
	{
		public MathMetricInformation()
		{
		}

		public MathMetricInformation(QuantifiedName name, string description, Unit unit, string userUnits, int decimalPlaces)
		{
			Name = name;
			Quantity = name.Quantity;
			Description = description;
			Unit = unit;
			UserUnits = userUnits;
			DecimalPlaces = decimalPlaces;
		}

		public QuantifiedName Name { get; set; }
		public Quantity Quantity { get; set; }
		public string Description { get; set; }
		public Unit Unit { get; set; }
		public string UserUnits { get; set; }
		public int DecimalPlaces { get; set; }
	}

	/// <summary>
	/// A metric whose value a script or tool works out; scripts may derive from it and set the value
	/// in <see cref="Initialise(DataSelection)"/>.
	/// </summary>
	public class MathMetric : Metric
	{
		private readonly MathMetricInformation m_information;
		private Scalar m_scalar;

		public MathMetric()
			: this(new MathMetricInformation())
		{
		}

		public MathMetric(MetricInfoAttribute info)
			: this(new MathMetricInformation(new QuantifiedName(info.Name, info.Quantity), info.Description, info.Unit, info.UserUnits, info.DecimalPlaces))
		{
		}

		public MathMetric(MathMetricInformation information)
		{
			if (information == null)
			{
				throw new ArgumentNullException("information");
			}
			m_information = information;
		}

		/// <summary>
		/// Sets the data selection the metric works on.
		/// </summary>
		public virtual void Initialise(DataSelection dataSelection)
		{
			DataSelection = dataSelection;
		}

		/// <summary>
		/// Sets the scalar that gives the metric's value.
		/// </summary>
		public void Initialise(Scalar scalar)
		{
			if (m_scalar != null)
			{
				m_scalar.DataChanged -= ScalarDataChanged;
				m_scalar.StateChanged -= ScalarStateChanged;
			}
			m_scalar = scalar;
			if (m_scalar != null)
			{
				m_scalar.DataChanged += ScalarDataChanged;
				m_scalar.StateChanged += ScalarStateChanged;
			}
		}

		private void ScalarDataChanged(object sender, DataChangedEventArgs e)
		{
			OnDataChanged(new DataChangedEventArgs(this, e.Region));
		}

		private void ScalarStateChanged(object sender, StateChangedEventArgs e)
		{
			OnInternalStateChanging(EventArgs.Empty);
			OnStateChanged(new StateChangedEventArgs(this));
		}

		public override DataSelection DataSelection
		{
			get { return base.DataSelection; }
			set
			{
				base.DataSelection = value;
				if (m_scalar != null)
				{
					m_scalar.DataSelection = value;
				}
			}
		}

		public override QuantifiedName Name
		{
			get { return m_information.Name; }
		}

		public override string Label
		{
			get { return m_information.Name == null ? string.Empty : m_information.Name.Name; }
		}

		public override string Description
		{
			get { return m_information.Description; }
		}

		public override Quantity Quantity
		{
			get { return m_information.Quantity; }
		}

		public override Unit Unit
		{
			get { return m_information.Unit; }
		}

		public override string UnitString
		{
			get { return m_information.UserUnits ?? string.Empty; }
		}

		public override int DecimalPlaces
		{
			get { return m_information.DecimalPlaces; }
		}

		public override string FormatString
		{
			get { return "F" + m_information.DecimalPlaces; }
		}

		/// <summary>
		/// A scalar of its own for each read, over the metric's data selection: callers set its
		/// region and dispose it.
		/// </summary>
		public override Scalar Data
		{
			get
			{
				if (m_scalar == null)
				{
					return null;
				}
				Scalar data = (Scalar)m_scalar.Clone();
				data.DataSelection = m_scalar.DataSelection;
				return data;
			}
		}

		public override DataState State
		{
			get { return m_scalar == null ? DataState.NoData : m_scalar.State; }
		}

		public override DataAvailability Availability
		{
			get { return m_scalar == null ? DataAvailability.NotAvailable : m_scalar.Availability; }
		}

		/// <summary>
		/// The scalar's value, held in the quantity's base unit, in the metric's unit.
		/// </summary>
		public override double GetDisplayValue(Scalar scalar)
		{
			double value = double.NaN;
			if (scalar == null || !scalar.GetValue(ref value))
			{
				return double.NaN;
			}
			return UnitsDatabase.Instance.Convert(value, Quantity, Unit.SI, Unit);
		}

		public override Metric Convert(Unit unitTo)
		{
			MathMetricInformation information = new MathMetricInformation(m_information.Name, m_information.Description, unitTo, m_information.UserUnits, m_information.DecimalPlaces);
			information.Quantity = m_information.Quantity;
			MathMetric converted = new MathMetric(information);
			converted.Initialise(m_scalar);
			converted.DataSelection = DataSelection;
			return converted;
		}

		public override object Clone()
		{
			MathMetric clone = new MathMetric(m_information);
			clone.Initialise(m_scalar == null ? null : (Scalar)m_scalar.Clone());
			clone.DataSelection = DataSelection;
			return clone;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Initialise((Scalar)null);
				OnTerminating(EventArgs.Empty);
			}
			base.Dispose(disposing);
		}
	}

	/// <summary>
	/// A script class whose public <see cref="Metric"/> fields are metrics worked out together.
	/// </summary>
	public abstract class MathMetricGroup
	{
		/// <summary>
		/// Creates the group's metrics.
		/// </summary>
		public virtual void Initialise()
		{
		}
	}

	/// <summary>
	/// A script class whose public static methods marked with <see cref="MetricInfoAttribute"/> create metrics.
	/// </summary>
	public abstract class MetricCreators
	{
	}

	/// <summary>
	/// A script class whose public static methods marked with <see cref="ChannelInfoAttribute"/> create channels.
	/// </summary>
	public abstract class ChannelCreators
	{
	}

	/// <summary>
	/// A script class whose public static methods marked with <see cref="EventSetInfoAttribute"/> create event sets.
	/// </summary>
	public abstract class EventSetCreators
	{
	}

	/// <summary>
	/// A constant value of an outing or of the ADM.
	/// </summary>
	public abstract class Constant : Scalar, IData<string, double>
	{
		protected Constant(params DataProvider[] sources)
			: base(sources)
		{
		}

		public abstract string Name { get; }

		public abstract double Data { get; }

		/// <summary>
		/// A shallow copy: it shares the source of the value.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}

		/// <summary>
		/// The constant of the data selection it is given, outing constants first.
		/// </summary>
		public static Constant GetConstant(string name)
		{
			return new NamedConstant(name, (s, n) => s.GetConstant(n));
		}

		public static Constant GetGlobalConstant(string name)
		{
			return new NamedConstant(name, (s, n) => s.GetGlobalConstant(n));
		}

		public static Constant GetLocalConstant(string name)
		{
			return new NamedConstant(name, (s, n) => s.GetLocalConstant(n));
		}
	}

	internal sealed class NamedConstant : Constant
	{
		private readonly string m_name;
		private readonly Func<DataSelection, string, Constant> m_find;
		private Constant m_constant;

		public NamedConstant(string name, Func<DataSelection, string, Constant> find)
		{
			m_name = name;
			m_find = find;
		}

		public override string Name { get { return m_name; } }

		public override double Data { get { return m_constant == null ? double.NaN : m_constant.Data; } }

		public override DataState State
		{
			get { return m_constant == null ? DataState.NoData : m_constant.State; }
		}

		public override bool GetValueAtTime(long time, ref double value)
		{
			return m_constant != null && m_constant.GetValueAtTime(time, ref value);
		}

		protected override void DataSelectionChanged(DataSelection newDataSelection)
		{
			m_constant = newDataSelection == null ? null : m_find(newDataSelection, m_name);
			base.DataSelectionChanged(newDataSelection);
		}

		public override object Clone()
		{
			return new NamedConstant(m_name, m_find);
		}
	}

	/// <summary>
	/// A named binary record of an outing.
	/// </summary>
	public abstract class Blob : IData<string, byte[]>
	{
		public abstract string Name { get; }
		public abstract string Guid { get; }
		public abstract byte[] Data { get; }
		public abstract DataSelection DataSelection { get; set; }
		public abstract DataState State { get; }
		public abstract DataAvailability Availability { get; }

		private EventHandler<DataChangedEventArgs> m_dataChanged;
		public event EventHandler<DataChangedEventArgs> DataChanged
		{
			add { m_dataChanged += value; Subscribe(); }
			remove { var before = m_dataChanged; m_dataChanged -= value; if (!ReferenceEquals(before, m_dataChanged)) Unsubscribe(); }
		}
		protected virtual void OnDataChanged(DataChangedEventArgs e)
		{
			EventHandler<DataChangedEventArgs> handler = m_dataChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler<StateChangedEventArgs> m_stateChanged;
		public event EventHandler<StateChangedEventArgs> StateChanged
		{
			add { m_stateChanged += value; Subscribe(); }
			remove { var before = m_stateChanged; m_stateChanged -= value; if (!ReferenceEquals(before, m_stateChanged)) Unsubscribe(); }
		}
		protected virtual void OnStateChanged(StateChangedEventArgs e)
		{
			EventHandler<StateChangedEventArgs> handler = m_stateChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_availabilityChanged;
		public event EventHandler AvailabilityChanged
		{
			add { m_availabilityChanged += value; Subscribe(); }
			remove { var before = m_availabilityChanged; m_availabilityChanged -= value; if (!ReferenceEquals(before, m_availabilityChanged)) Unsubscribe(); }
		}
		protected virtual void OnAvailabilityChanged(EventArgs e)
		{
			EventHandler handler = m_availabilityChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
		private EventHandler m_internalStateChanging;
		public event EventHandler InternalStateChanging
		{
			add { m_internalStateChanging += value; Subscribe(); }
			remove { var before = m_internalStateChanging; m_internalStateChanging -= value; if (!ReferenceEquals(before, m_internalStateChanging)) Unsubscribe(); }
		}
		protected virtual void OnInternalStateChanging(EventArgs e)
		{
			EventHandler handler = m_internalStateChanging;
			if (handler != null)
			{
				handler(this, e);
			}
		}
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
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	/// <summary>
	/// The video of an outing.
	/// </summary>
	public abstract class MediaChannel : DataProvider, IData<string, ClipManager>
	{
		protected MediaChannel(params DataProvider[] sources)
			: base(sources)
		{
		}

		public abstract string Name { get; }

		public abstract ClipManager Data { get; }

		public abstract string GetDiagnosticMessage(bool distanceMode);
	}

	/// <summary>
	/// A stretch of a lap that lies in one segment of the circuit map.
	/// </summary>
	public sealed class Segment
	{
		internal Segment(MapSegment mapSegment, TimeRegion timeRegion)
		{
			MapSegment = mapSegment;
			TimeRegion = timeRegion;
		}

		public MapSegment MapSegment { get; private set; }

		public TimeRegion TimeRegion { get; private set; }
	}

	public sealed class Segments : ReadOnlyCollection<Segment>
	{
		internal Segments(IList<Segment> segments)
			: base(segments)
		{
		}
	}

	/// <summary>
	/// Finds where a data selection's laps pass through the segments of the circuit map, from a
	/// map distance channel.
	/// </summary>
	public sealed class SegmentFinder : IDisposable
	{
		private readonly Channel m_distance;
		private DataSelection m_dataSelection;
		private Segments m_segments;

		public SegmentFinder(string mapDistanceChannelName)
		{
			m_distance = Channel.GetChannel(mapDistanceChannelName);
			m_distance.DataChanged += SourceChanged;
		}

		public DataSelection DataSelection
		{
			get { return m_dataSelection; }
			set
			{
				if (m_dataSelection != null)
				{
					m_dataSelection.Terminating -= DataSelectionTerminating;
					m_dataSelection.TimeRegionsChanged -= SourceChanged;
				}
				m_dataSelection = value;
				if (m_dataSelection != null)
				{
					m_dataSelection.Terminating += DataSelectionTerminating;
					m_dataSelection.TimeRegionsChanged += SourceChanged;
				}
				m_distance.DataSelection = value;
				m_segments = null;
				OnChanged();
			}
		}

		/// <summary>
		/// Each run of samples whose map distance lies inside a map segment, in time order.
		/// </summary>
		public Segments Segments
		{
			get
			{
				if (m_segments == null)
				{
					m_segments = new Segments(Find());
				}
				return m_segments;
			}
		}

		private List<Segment> Find()
		{
			List<Segment> found = new List<Segment>();
			if (m_dataSelection == null || m_dataSelection.ADM == null || m_dataSelection.ADM.CircuitMap == null || m_dataSelection.ADM.CircuitMap.Segments == null)
			{
				return found;
			}
			List<KeyValuePair<long, double>> samples = new List<KeyValuePair<long, double>>(Statistics.Samples(m_distance, TimeRegion.EntireOuting));
			foreach (MapSegment mapSegment in m_dataSelection.ADM.CircuitMap.Segments)
			{
				int start = -1;
				for (int i = 0; i <= samples.Count; i++)
				{
					bool inside = i < samples.Count && samples[i].Value >= mapSegment.StartDistance && samples[i].Value <= mapSegment.EndDistance;
					if (inside && start < 0)
					{
						start = i;
					}
					else if (!inside && start >= 0)
					{
						found.Add(new Segment(mapSegment, new TimeRegion(samples[start].Key, samples[i - 1].Key, mapSegment.Label, false)));
						start = -1;
					}
				}
			}
			found.Sort((a, b) => a.TimeRegion.Start.CompareTo(b.TimeRegion.Start));
			return found;
		}

		private void SourceChanged(object sender, EventArgs e)
		{
			m_segments = null;
			OnChanged();
		}

		private void DataSelectionTerminating(object sender, EventArgs e)
		{
			DataSelection = null;
		}

		public event EventHandler Changed;

		public event EventHandler Terminating;

		private void OnChanged()
		{
			EventHandler handler = Changed;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		public void Dispose()
		{
			EventHandler handler = Terminating;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
			DataSelection = null;
			m_distance.DataChanged -= SourceChanged;
			m_distance.Dispose();
		}
	}
}
