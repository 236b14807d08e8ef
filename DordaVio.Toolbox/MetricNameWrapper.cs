/*
 * Presents an existing metric under a different name. Name returns the name given at construction,
 * while every other property, GetDisplayValue, ToString and the DataSelection setter go straight
 * to the wrapped metric. Each of the five public events is backed by a private event. The wrapper
 * attaches one forwarding handler to the matching event of the wrapped metric when its first
 * subscriber arrives and detaches it when the last one leaves, and these handlers re-raise the
 * event with the wrapper as sender. Dispose detaches whatever is still attached and drops the
 * wrapped metric, and Convert and Clone return new wrappers that keep the name.
 */
using System;
using System.Text;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Integration;

namespace DordaVio.Toolbox
{
	/// <summary>
	/// This class wraps metrics to change their name.
	/// </summary>
	internal class MetricNameWrapper : Metric
	{
		/// <summary>
		/// Creates a new wrapper.
		/// </summary>
		/// <param name="wrapped">This metric will be wrapped.</param>
		/// <param name="name">This is the new name.</param>
		internal MetricNameWrapper(Metric wrapped, QuantifiedName name)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name", "Cannot create a metric without a name");
			}
			if (null == wrapped)
			{
				throw new ArgumentNullException("wrapped", "Cannot create a wrapper without something to wrap");
			}
			// The wrapped metric is held only in this field and is not passed to the base
			// constructor, so all forwarding below goes through m_wrapped.
			m_wrapped = wrapped;
			m_name = name;
		}

		/// <summary>
		/// Re-raises with this wrapper as sender and the original arguments, so subscribers see the
		/// renamed metric rather than the inner one; it does nothing when no one is subscribed.
		/// </summary>
		private void m_wrapped_AvailabilityChanged(object sender, EventArgs e)
		{
			if (AvailabilityChangedEvent != null)
			{
				AvailabilityChangedEvent(this, e);
			}
		}

		private void m_wrapped_DataChanged(object sender, DataChangedEventArgs e)
		{
			if (DataChangedEvent != null)
			{
				DataChangedEvent(this, e);
			}
		}

		private void m_wrapped_Terminating(object sender, EventArgs e)
		{
			if (TerminatingEvent != null)
			{
				TerminatingEvent(this, e);
			}
		}

		private void m_wrapped_InternalStateChanging(object sender, EventArgs e)
		{
			if (InternalStateChangingEvent != null)
			{
				InternalStateChangingEvent(this, e);
			}
		}

		private void m_wrapped_StateChanged(object sender, StateChangedEventArgs e)
		{
			if (StateChangedEvent != null)
			{
				StateChangedEvent(this, e);
			}
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Handlers are detached from the wrapped metric, then it is cleared after base
				// disposal; most members used afterwards throw NullReferenceException.
				if (AvailabilityChangedEvent != null)
				{
					// A handler is attached to the wrapped metric only while the matching private
					// event has subscribers, so only those pairs are detached here; the newly
					// created delegate matches the attached one because delegates compare by
					// target and method.
					m_wrapped.AvailabilityChanged -= new EventHandler(m_wrapped_AvailabilityChanged);
				}
				if (StateChangedEvent != null)
				{
					m_wrapped.StateChanged -= new EventHandler<StateChangedEventArgs>(m_wrapped_StateChanged);
				}
				if (DataChangedEvent != null)
				{
					m_wrapped.DataChanged -= new EventHandler<DataChangedEventArgs>(m_wrapped_DataChanged);
				}
				if (InternalStateChangingEvent != null)
				{
					m_wrapped.InternalStateChanging -= new EventHandler(m_wrapped_InternalStateChanging);
				}
				if (TerminatingEvent != null)
				{
					m_wrapped.Terminating -= new EventHandler(m_wrapped_Terminating);
				}
				AvailabilityChangedEvent = null;
				StateChangedEvent = null;
				DataChangedEvent = null;
				InternalStateChangingEvent = null;
				TerminatingEvent = null;
				m_wrapped = null;
			}
		}

		/// <summary>
		/// These private backing events hold the wrapper's own subscribers; a null value means no
		/// forwarding handler is attached to the wrapped metric for that event.
		/// </summary>
		private event EventHandler<DataChangedEventArgs> DataChangedEvent;
		private event EventHandler AvailabilityChangedEvent;
		private event EventHandler TerminatingEvent;
		private event EventHandler<StateChangedEventArgs> StateChangedEvent;
		private event EventHandler InternalStateChangingEvent;

		public override event EventHandler AvailabilityChanged
		{
			add
			{
				// The inner subscription is made only on the null to non-null transition, so one
				// forwarding handler is attached however many subscribers arrive. Example: adding
				// A then B attaches one handler, removing B leaves it, and removing A detaches it.
				if (AvailabilityChangedEvent == null)
				{
					m_wrapped.AvailabilityChanged += new EventHandler(m_wrapped_AvailabilityChanged);
				}
				AvailabilityChangedEvent += value;
			}
			remove
			{
				AvailabilityChangedEvent -= value;
				// The null check on m_wrapped lets subscribers unsubscribe after Dispose has
				// cleared it without an exception.
				if (AvailabilityChangedEvent == null && m_wrapped != null)
				{
					m_wrapped.AvailabilityChanged -= new EventHandler(m_wrapped_AvailabilityChanged);
				}
			}
		}

		public override event EventHandler<StateChangedEventArgs> StateChanged
		{
			add
			{
				if (StateChangedEvent == null)
				{
					m_wrapped.StateChanged += new EventHandler<StateChangedEventArgs>(m_wrapped_StateChanged);
				}
				StateChangedEvent += value;
			}
			remove
			{
				StateChangedEvent -= value;
				if (StateChangedEvent == null && m_wrapped != null)
				{
					m_wrapped.StateChanged -= new EventHandler<StateChangedEventArgs>(m_wrapped_StateChanged);
				}
			}
		}

		public override event EventHandler<DataChangedEventArgs> DataChanged
		{
			add
			{
				if (DataChangedEvent == null)
				{
					m_wrapped.DataChanged += new EventHandler<DataChangedEventArgs>(m_wrapped_DataChanged);
				}
				DataChangedEvent += value;
			}
			remove
			{
				DataChangedEvent -= value;
				if (DataChangedEvent == null && m_wrapped != null)
				{
					m_wrapped.DataChanged -= new EventHandler<DataChangedEventArgs>(m_wrapped_DataChanged);
				}
			}
		}

		public override event EventHandler InternalStateChanging
		{
			add
			{
				if (InternalStateChangingEvent == null)
				{
					m_wrapped.InternalStateChanging += new EventHandler(m_wrapped_InternalStateChanging);
				}
				InternalStateChangingEvent += value;
			}
			remove
			{
				InternalStateChangingEvent -= value;
				if (InternalStateChangingEvent == null && m_wrapped != null)
				{
					m_wrapped.InternalStateChanging -= new EventHandler(m_wrapped_InternalStateChanging);
				}
			}
		}

		public override event EventHandler Terminating
		{
			add
			{
				if (TerminatingEvent == null)
				{
					m_wrapped.Terminating += new EventHandler(m_wrapped_Terminating);
				}
				TerminatingEvent += value;
			}
			remove
			{
				TerminatingEvent -= value;
				if (TerminatingEvent == null && m_wrapped != null)
				{
					m_wrapped.Terminating -= new EventHandler(m_wrapped_Terminating);
				}
			}
		}

		public override QuantifiedName Name
		{
			get { return m_name; }
		}

		public override string Label
		{
			get { return m_wrapped.Label; }
		}

		public override string Description
		{
			get { return m_wrapped.Description; }
		}

		public override Quantity Quantity
		{
			get { return m_wrapped.Quantity; }
		}

		public override int DecimalPlaces
		{
			get { return m_wrapped.DecimalPlaces; }
		}

		public override double GetDisplayValue(Scalar scalar)
		{
			return m_wrapped.GetDisplayValue(scalar);
		}

		public override Unit Unit
		{
			get { return m_wrapped.Unit; }
		}

		public override string UnitString
		{
			get { return m_wrapped.UnitString; }
		}

		public override string FormatString
		{
			get { return m_wrapped.FormatString; }
		}

		public override DataAvailability Availability
		{
			get { return m_wrapped.Availability; }
		}

		public override DataState State
		{
			get { return m_wrapped.State; }
		}

		public override Metric Convert(Unit unitTo)
		{
			// Returns the converted wrapped metric, wrapped again so it carries the new name.
			Metric converted = m_wrapped.Convert(unitTo);
			// A null result from the wrapped metric is passed on as null rather than wrapped.
			return converted == null ? null : new MetricNameWrapper(converted, m_name);
		}

		public override string ToString()
		{
			return m_wrapped.ToString();
		}

		public override DataSelection DataSelection
		{
			get
			{
				return m_wrapped.DataSelection;
			}
			set
			{
				// Setting DataSelection changes the wrapped metric itself, which is visible to
				// anything else that holds it.
				m_wrapped.DataSelection = value;
			}
		}

		public override Scalar Data
		{
			get { return m_wrapped.Data; }
		}

		public override object Clone()
		{
			// The clone wraps the same metric instance rather than a copy of it, so both wrappers
			// forward to and change the same inner metric, for example through DataSelection.
			return new MetricNameWrapper(m_wrapped, m_name);
		}

		private QuantifiedName m_name;
		private Metric m_wrapped;
	}
}
