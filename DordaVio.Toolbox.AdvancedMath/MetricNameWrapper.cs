using System;
using System.Text;

using DordaVio.DataAnalysis;
using System.Windows.Forms;

namespace DordaVio.Toolbox.AdvancedMath
{
    /// <summary>
    /// This class allows us to wrap a Metric with another name.
    /// </summary>
    class MetricNameWrapper : DataAnalysis.Metric
    {
        private QuantifiedName m_name;
        private Metric m_wrapped;
        
        /// <summary>
        /// This wrapper keeps its own subscriber lists so that handlers receive the wrapper, not
        /// the wrapped metric, as sender.
        /// </summary>
        private event EventHandler<DataChangedEventArgs> m_DataChanged;
        private event EventHandler m_availabilityChanged;
        private event EventHandler m_Terminating;
        private event EventHandler<StateChangedEventArgs> m_StateChanged;
        private event EventHandler m_InternalStateChanging;
        /// <summary>
        /// Each flag records whether the matching forwarder is attached to m_wrapped. This keeps it
        /// attached at most once and detached only when it was attached.
        /// </summary>
        private bool m_connectedToDataChangedEvent;
        private bool m_connectedToAvailabilityChangedEvent;
        private bool m_connectedToStateChangedEvent;
        private bool m_connectedToInternalStateChangedEvent;
        private bool m_connectedToTerminatingEvent;

        /// <summary>
        /// Initializes a new instance of the MetricNameWrapper class.
        /// </summary>
        /// <param name="wrapped">The class that we wrap around.</param>
        /// <param name="name">The new name to use.</param>
        internal MetricNameWrapper(Metric wrapped, QuantifiedName name)
        {
            // Both arguments are required. A null name or a null wrapped metric throws
            // ArgumentNullException.
            if (name == null)
            {
                throw new ArgumentNullException("name", "Cannot create a metric without a name");
            }

            if (wrapped == null )
            {
                throw new ArgumentNullException("wrapped", "Cannot create a wrapper without something to wrap");
            }

            m_wrapped = wrapped;
            m_name = name;
        }

        /// <summary>
        /// Returns a copy of the Metric
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // The copy wraps a clone of the wrapped metric and reuses the same name object.
            // Subscribers are not copied, so the new wrapper starts with no forwarders attached.
            return new MetricNameWrapper((Metric)m_wrapped.Clone(), m_name);
        }

        private void wrappedAvailabilityChanged(object sender, EventArgs e)
        {
            if (m_availabilityChanged != null)
            {
                // Re-raised with this as sender so listeners see the renamed metric. The event
                // arguments pass through unchanged.
                m_availabilityChanged(this, e);
            }
        }

        private void wrappedDataChanged(object sender, DataChangedEventArgs e)
        {
            if (m_DataChanged != null)
            {
                m_DataChanged(this, e);
            }
        }

        private void wrappedTerminating(object sender, EventArgs e)
        {
            if (m_Terminating != null)
            {
                m_Terminating(this, e);
            }
        }

        private void wrappedInternalStateChanging(object sender, EventArgs e)
        {
            if (m_InternalStateChanging != null)
            {
                m_InternalStateChanging(this, e);
            }
        }

        private void wrappedStateChanged(object sender, StateChangedEventArgs e)
        {
            if (m_StateChanged != null)
            {
                m_StateChanged(this, e);
            }
        }

        /// <summary>
        /// Override for the Dispose method.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Detach every forwarder still attached so the wrapped metric's events no longer
            // reference this wrapper. This wrapper's own subscriber lists are left as they are.
            base.Dispose(disposing);
            if (disposing)
            {
                if (m_connectedToDataChangedEvent)
                {
                    m_wrapped.DataChanged -= wrappedDataChanged;
                    m_connectedToDataChangedEvent = false;
                }

                if (m_connectedToAvailabilityChangedEvent)
                {
                    m_wrapped.AvailabilityChanged -= wrappedAvailabilityChanged;
                    m_connectedToAvailabilityChangedEvent = false;
                }

                if (m_connectedToStateChangedEvent)
                {
                    m_wrapped.StateChanged -= wrappedStateChanged;
                    m_connectedToStateChangedEvent = false;
                }

                if (m_connectedToInternalStateChangedEvent)
                {
                    m_wrapped.InternalStateChanging -= wrappedInternalStateChanging;
                    m_connectedToInternalStateChangedEvent = false;
                }

                if (m_connectedToTerminatingEvent)
                {
                    m_wrapped.Terminating -= wrappedTerminating;
                    m_connectedToTerminatingEvent = false;
                }

                // Cleared only after the detaching above, which needs m_wrapped.
                m_wrapped = null;
            }
        }

        /// <summary>
        /// Notifies you when the availability of a Data Provider changes.
        /// </summary>
        public override event EventHandler AvailabilityChanged
        {
            add
            {
                // The forwarder is attached on the first subscriber only, so a wrapper nobody
                // listens to adds no handler to the wrapped metric.
                m_availabilityChanged += value;
                if (!m_connectedToAvailabilityChangedEvent)
                {
                    m_wrapped.AvailabilityChanged += wrappedAvailabilityChanged;
                    m_connectedToAvailabilityChangedEvent = true;
                }
            }
            remove
            {
                m_availabilityChanged -= value;
                // Detach only once the last subscriber is gone. Removing a handler that was never
                // added leaves the list non-null and keeps the forwarder.
                if (m_availabilityChanged == null && m_connectedToAvailabilityChangedEvent)
                {
                    m_wrapped.AvailabilityChanged -= wrappedAvailabilityChanged;
                    m_connectedToAvailabilityChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Notifies you when the state of a Data Provider changes.
        /// </summary>
        public override event System.EventHandler<StateChangedEventArgs> StateChanged
        {
            add
            {
                // Same attach-on-first, detach-on-last rule as AvailabilityChanged.
                m_StateChanged += value;
                if (!m_connectedToStateChangedEvent)
                {
                    m_wrapped.StateChanged += wrappedStateChanged;
                    m_connectedToStateChangedEvent = true;
                }
            }
            remove
            {
                m_StateChanged -= value;
                if (m_StateChanged == null && m_connectedToStateChangedEvent)
                {
                    m_wrapped.StateChanged -= wrappedStateChanged;
                    m_connectedToStateChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Notifies you when the underlying data (and therefore this value) has changed.
        /// </summary>
        public override event System.EventHandler<DataChangedEventArgs> DataChanged
        {
            add
            {
                // Same attach-on-first, detach-on-last rule as AvailabilityChanged.
                m_DataChanged += value;
                if (!m_connectedToDataChangedEvent)
                {
                    m_wrapped.DataChanged += wrappedDataChanged;
                    m_connectedToDataChangedEvent = true;
                }
            }
            remove
            {
                m_DataChanged -= value;
                if (m_DataChanged == null && m_connectedToDataChangedEvent)
                {
                    m_wrapped.DataChanged -= wrappedDataChanged;
                    m_connectedToDataChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Notifies you that a Data Provider has performed an internal change to its data.
        /// </summary>
        public override event System.EventHandler InternalStateChanging
        {
            add
            {
                // Same attach-on-first, detach-on-last rule as AvailabilityChanged.
                m_InternalStateChanging += value;
                if (!m_connectedToInternalStateChangedEvent)
                {
                    m_wrapped.InternalStateChanging += wrappedInternalStateChanging;
                    m_connectedToInternalStateChangedEvent = true;
                }
            }
            remove
            {
                m_InternalStateChanging -= value;
                if (m_InternalStateChanging == null && m_connectedToInternalStateChangedEvent)
                {
                    m_wrapped.InternalStateChanging -= wrappedInternalStateChanging;
                    m_connectedToInternalStateChangedEvent = false;
                }
            }
        }

        /// <summary>
        /// Notifies you that a Data Provider is being disposed.
        /// </summary>
        public override event System.EventHandler Terminating
        {
            add
            {
                // Same attach-on-first, detach-on-last rule as AvailabilityChanged.
                m_Terminating += value;
                if (!m_connectedToTerminatingEvent)
                {
                    m_wrapped.Terminating += wrappedTerminating;
                    m_connectedToTerminatingEvent = true;
                }
            }
            remove
            {
                m_Terminating -= value;
                if (m_Terminating == null && m_connectedToTerminatingEvent)
                {
                    m_wrapped.Terminating -= wrappedTerminating;
                    m_connectedToTerminatingEvent = false;
                }
            }
        }

        /// <summary>
        /// Gets the Name of this Metric.
        /// </summary>
        public override QuantifiedName Name
        {
            // Only the name is overridden; label, description, units and values all come from the
            // wrapped metric.
            get { return m_name; }
        }

        /// <summary>
        /// Gets the Label for this Metric.
        /// </summary>
        public override string Label
        {
            get { return m_wrapped.Label; }
        }

        /// <summary>
        /// Gets the Description for this Metric.
        /// </summary>
        public override string Description
        {
            get { return m_wrapped.Description; }
        }

        /// <summary>
        /// Gets the Quantity reported by this metric.
        /// </summary>
        public override Quantity Quantity
        {
            get { return m_wrapped.Quantity; }
        }

        /// <summary>
        /// Gets the DecimalPlaces for this Scalar.
        /// </summary>
        public override int DecimalPlaces
        {
            get { return m_wrapped.DecimalPlaces; }
        }

        /// <summary>
        /// Gets the display value for a given data value in this metric.
        /// </summary>
        /// <param name="scalar">The value for which to get a display value.</param>
        /// <returns>The display value.</returns>
        public override double GetDisplayValue(Scalar scalar)
        {
            return m_wrapped.GetDisplayValue(scalar);
        }

        /// <summary>
        /// Gets the current Unit of this Metric.
        /// </summary>
        public override Unit Unit
        {
            get { return m_wrapped.Unit; }
        }

        /// <summary>
        /// Gets a unit string that is suitable for displaying this metric.
        /// </summary>
        public override string UnitString
        {
            get { return m_wrapped.UnitString; }
        }

        /// <summary>
        /// Gets a format string that is suitable for formatting this metric for display.
        /// </summary>
        public override string FormatString
        {
            get { return m_wrapped.FormatString; }
        }

        /// <summary>
        /// Gets the Availability of this Metric.
        /// </summary>
        public override DataAvailability Availability
        {
            get { return m_wrapped.Availability; }
        }

        /// <summary>
        /// Gets the State of this Metric.
        /// </summary>
        public override DataState State
        {
            get { return m_wrapped.State; }
        }

        /// <summary>
        /// Converts a Metric to an alternative unit.
        /// </summary>
        /// <param name="unitTo">The new unit for the Metric.</param>
        /// <returns>A Metric that is a conversion of the original metric, into a new unit.</returns>
        public override Metric Convert(Unit unitTo)
        {
            // The converted metric is wrapped again so it carries m_name.
            Metric converted = m_wrapped.Convert(unitTo);
            return converted == null ? null : new MetricNameWrapper(converted, m_name);
        }

        /// <summary>
        /// Converts the scalar to a string representation.
        /// </summary>
        /// <returns>A string representation of the scalar.</returns>
        public override string ToString()
        {
            // This text comes from the wrapped metric, not from m_name.
            return m_wrapped.ToString();
        }

        /// <summary>
        /// Gets or sets the data that to be used in the calculation, e.g. the Experiment or Drag.
        /// </summary>
        public override DataSelection DataSelection
        {
            get
            {
                return m_wrapped.DataSelection;
            }
            set
            {
                // Writes through, so the selection also changes for every other user of the
                // wrapped metric.
                m_wrapped.DataSelection = value;
            }
        }

        /// <summary>
        /// Access the raw Data for this Scalar
        /// </summary>
        public override DataAnalysis.Scalar Data
        {
            get { return m_wrapped.Data; }
        }

        /// <summary>
        /// Initialise the metric with the data set that we need to get data for (if appropriate).
        /// </summary>
        /// <param name="dataSelection">The datat that this metric should use.</param>
        public void Initialise(DataSelection dataSelection)
        {
            // Goes through the DataSelection property, so the wrapped metric receives the
            // selection.
            DataSelection = dataSelection;
        }
    }
}
