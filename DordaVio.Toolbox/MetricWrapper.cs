/*
 * Wraps another Metric so that it reports a caller-chosen QuantifiedName, while every other
 * property, Clone, Convert, ToString and GetDisplayValue forward to the wrapped instance. Each
 * public event keeps its own private subscriber list. A relay handler is attached to the matching
 * event on the wrapped metric only when the first subscriber arrives, and it is removed once the
 * last one leaves. The relay re-raises the event with this wrapper as sender. One flag per event
 * records whether its relay is attached, so the remove accessors and Dispose detach it exactly
 * once. Dispose raises Terminating, detaches any remaining relays and drops the wrapped reference.
 */
using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// Class for taking a basic metric instance and allowing us to wrap it up with a particular name
    /// which we might actually want to use
    /// </summary>
    public class MetricWrapper : Metric
    {
        /// <summary>
        /// The only identity the wrapper adds. Clone and Convert pass this same instance on to the
        /// wrappers they create.
        /// </summary>
        private readonly QuantifiedName m_name;
        private Metric m_wrapped;
        /// <summary>
        /// Each flag is true while its relay handler is attached to m_wrapped. The add accessors
        /// check it so a relay is never attached twice, and the remove accessors and Dispose check
        /// it so a relay is only detached when it is attached.
        /// </summary>
        private bool m_connectedToDataChangedEvent;
        private bool m_connectedToAvailabilityChangedEvent;
        private bool m_connectedToStateChangedEvent;
        private bool m_connectedToInternalStateChangingEvent;
        private bool m_connectedToTerminatingEvent;

        public MetricWrapper(Metric wrapped, QuantifiedName name)
        {
            // Both arguments are checked before anything is assigned, so a constructed wrapper
            // always has a non-null name and target.
            if (name == null)
            {
                throw new ArgumentNullException("name", "Cannot create a metric without a name");
            }

            if (wrapped == null)
            {
                throw new ArgumentNullException("wrapped", "Cannot create a wrapper without something to wrap");
            }

            m_wrapped = wrapped;
            m_name = name;
        }

        protected override void Dispose(bool disposing)
        {
            // The base cleanup runs first. After that, Terminating subscribers are notified with
            // this wrapper as sender, and only then are the relays unhooked.
            base.Dispose(disposing);
            if (disposing)
            {
                // The wrapped metric is only unhooked here, not disposed, so whoever created it
                // still owns it.
                if (m_terminating != null)
                {
                    m_terminating(this, EventArgs.Empty);
                }

                if (m_connectedToDataChangedEvent)
                {
                    m_wrapped.DataChanged -= m_wrapped_DataChanged;
                    m_connectedToDataChangedEvent = false;
                }

                if (m_connectedToAvailabilityChangedEvent)
                {
                    m_wrapped.AvailabilityChanged -= m_wrapped_AvailabilityChanged;
                    m_connectedToAvailabilityChangedEvent = false;
                }

                if (m_connectedToStateChangedEvent)
                {
                    m_wrapped.StateChanged -= m_wrapped_StateChanged;
                    m_connectedToStateChangedEvent = false;
                }

                if (m_connectedToInternalStateChangingEvent)
                {
                    m_wrapped.InternalStateChanging -= m_wrapped_InternalStateChanging;
                    m_connectedToInternalStateChangingEvent = false;
                }

                if (m_connectedToTerminatingEvent)
                {
                    m_wrapped.Terminating -= m_wrapped_Terminating;
                    m_connectedToTerminatingEvent = false;
                }

                // After this, any member that forwards to m_wrapped can no longer be used.
                m_wrapped = null;
            }
        }

        /// <summary>
        /// The only value not taken from m_wrapped, so one underlying metric can be exposed under a
        /// different quantified name.
        /// </summary>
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

        /// <summary>
        /// Both accessors forward, so the wrapper keeps no selection of its own; Initialise relies
        /// on this setter.
        /// </summary>
        public override DataSelection DataSelection
        {
            get { return m_wrapped.DataSelection; }
            set { m_wrapped.DataSelection = value; }
        }

        public override Scalar Data
        {
            get { return m_wrapped.Data; }
        }

        /// <summary>
        /// Adding stores the handler locally and hooks m_wrapped only on the first add. With two
        /// subscribers, the relay is attached once. The first remove leaves it attached because one
        /// handler remains, and the second remove empties the list and detaches it.
        /// </summary>
        public override event EventHandler AvailabilityChanged
        {
            add
            {
                m_availabilityChanged += value;
                if (!m_connectedToAvailabilityChangedEvent)
                {
                    m_wrapped.AvailabilityChanged += m_wrapped_AvailabilityChanged;
                    m_connectedToAvailabilityChangedEvent = true;
                }
            }
            remove
            {
                m_availabilityChanged -= value;
                if (m_availabilityChanged == null && m_connectedToAvailabilityChangedEvent)
                {
                    m_wrapped.AvailabilityChanged -= m_wrapped_AvailabilityChanged;
                    m_connectedToAvailabilityChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Uses the same first-add attach and last-remove detach pattern as AvailabilityChanged,
        /// passing StateChangedEventArgs through.
        /// </summary>
        public override event EventHandler<StateChangedEventArgs> StateChanged
        {
            add
            {
                m_stateChanged += value;
                if (!m_connectedToStateChangedEvent)
                {
                    m_wrapped.StateChanged += m_wrapped_StateChanged;
                    m_connectedToStateChangedEvent = true;
                }
            }
            remove
            {
                m_stateChanged -= value;
                if (m_stateChanged == null && m_connectedToStateChangedEvent)
                {
                    m_wrapped.StateChanged -= m_wrapped_StateChanged;
                    m_connectedToStateChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Same pattern as the other events; DataChangedEventArgs from the wrapped metric reach
        /// subscribers unchanged.
        /// </summary>
        public override event EventHandler<DataChangedEventArgs> DataChanged
        {
            add
            {
                m_dataChanged += value;
                if (!m_connectedToDataChangedEvent)
                {
                    m_wrapped.DataChanged += m_wrapped_DataChanged;
                    m_connectedToDataChangedEvent = true;
                }
            }
            remove
            {
                m_dataChanged -= value;
                if (m_dataChanged == null && m_connectedToDataChangedEvent)
                {
                    m_wrapped.DataChanged -= m_wrapped_DataChanged;
                    m_connectedToDataChangedEvent = false;
                }
            }
        }

        public override event EventHandler InternalStateChanging
        {
            add
            {
                m_internalStateChanging += value;
                if (!m_connectedToInternalStateChangingEvent)
                {
                    m_wrapped.InternalStateChanging += m_wrapped_InternalStateChanging;
                    m_connectedToInternalStateChangingEvent = true;
                }
            }
            remove
            {
                m_internalStateChanging -= value;
                if (m_internalStateChanging == null && m_connectedToInternalStateChangingEvent)
                {
                    m_wrapped.InternalStateChanging -= m_wrapped_InternalStateChanging;
                    m_connectedToInternalStateChangingEvent = false;
                }
            }
        }

        /// <summary>
        /// Subscribers here are also called directly by Dispose, besides being relayed from the
        /// wrapped metric's own Terminating event.
        /// </summary>
        public override event EventHandler Terminating
        {
            add
            {
                m_terminating += value;
                if (!m_connectedToTerminatingEvent)
                {
                    m_wrapped.Terminating += m_wrapped_Terminating;
                    m_connectedToTerminatingEvent = true;
                }
            }
            remove
            {
                m_terminating -= value;
                if (m_terminating == null && m_connectedToTerminatingEvent)
                {
                    m_wrapped.Terminating -= m_wrapped_Terminating;
                    m_connectedToTerminatingEvent = false;
                }
            }
        }

        /// <summary>
        /// Each backing delegate is null when nobody is subscribed. The remove accessors test for
        /// that null to decide whether to detach from m_wrapped.
        /// </summary>
        private event EventHandler<DataChangedEventArgs> m_dataChanged;
        private event EventHandler m_availabilityChanged;
        private event EventHandler m_terminating;
        private event EventHandler<StateChangedEventArgs> m_stateChanged;
        private event EventHandler m_internalStateChanging;

        /// <summary>
        /// The wrapped metric is cloned and rewrapped under the same name. The new wrapper starts
        /// with no subscribers, so none of its relays are attached yet.
        /// </summary>
        public override object Clone()
        {
            return new MetricWrapper((Metric) m_wrapped.Clone(), m_name);
        }

        public override double GetDisplayValue(Scalar scalar)
        {
            return m_wrapped.GetDisplayValue(scalar);
        }

        /// <summary>
        /// The converted metric is wrapped again, so it carries m_name.
        /// </summary>
        public override Metric Convert(Unit unitTo)
        {
            // A null result from the wrapped conversion is returned as null rather than being
            // wrapped.
            Metric converted = m_wrapped.Convert(unitTo);
            return converted == null ? null : new MetricWrapper(converted, m_name);
        }

        public override string ToString()
        {
            return m_wrapped.ToString();
        }

        /// <summary>
        /// Goes through the DataSelection setter, so the selection is stored on the wrapped metric.
        /// </summary>
        public void Initialise(DataSelection dataSelection)
        {
            DataSelection = dataSelection;
        }

        /// <summary>
        /// Each relay substitutes this wrapper as the sender, so subscribers never see the wrapped
        /// metric directly. The event arguments are passed through unchanged.
        /// </summary>
        private void m_wrapped_AvailabilityChanged(object sender, EventArgs e)
        {
            if (m_availabilityChanged != null)
            {
                m_availabilityChanged(this, e);
            }
        }

        private void m_wrapped_DataChanged(object sender, DataChangedEventArgs e)
        {
            if (m_dataChanged != null)
            {
                m_dataChanged(this, e);
            }
        }

        /// <summary>
        /// Also runs when the wrapped metric terminates on its own, so subscribers can hear of
        /// termination from either source.
        /// </summary>
        private void m_wrapped_Terminating(object sender, EventArgs e)
        {
            if (m_terminating != null)
            {
                m_terminating(this, e);
            }
        }

        private void m_wrapped_InternalStateChanging(object sender, EventArgs e)
        {
            if (m_internalStateChanging != null)
            {
                m_internalStateChanging(this, e);
            }
        }

        private void m_wrapped_StateChanged(object sender, StateChangedEventArgs e)
        {
            if (m_stateChanged != null)
            {
                m_stateChanged(this, e);
            }
        }
    }
}
