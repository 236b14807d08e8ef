/*
 * Exposes the latest sample of a named channel for display while its parent alarm is triggered or
 * latched. It listens both to the channel's data and to the parent's trigger state, and on either
 * event copies the channel's value only when the alarm is not healthy, so the shown value freezes
 * at its last captured reading once the alarm returns to healthy. Nothing is copied at
 * construction: HasValue stays false and Value zero until the first event.
 */
using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Provides access to a channel for use in an alarm popup.
    /// </summary>
    public sealed class DisplayChannel : IDisposable
    {
        private readonly AlarmEvaluator m_parent;
        private AlarmChannel m_displayChannel;
        private double m_value;

        internal DisplayChannel(AlarmEvaluator parent, QuantifiedName name)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            m_parent = parent;
            m_parent.TriggerStateChanged += m_parent_TriggerStateChanged;
            // The channel is owned by this instance and disposed in Dispose.
            m_displayChannel = m_parent.Outing.GetChannel(name);
            m_displayChannel.Data.ValueChanged += m_displayChannel_ChannelData_ValueChanged;
        }

        /// <summary>
        /// Releases any resources owned by the instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The null check makes a second Dispose call do nothing.
            if (disposing && (m_displayChannel != null))
            {
                m_parent.TriggerStateChanged -= m_parent_TriggerStateChanged;
                m_displayChannel.Data.ValueChanged -= m_displayChannel_ChannelData_ValueChanged;
                m_displayChannel.Dispose();
                m_displayChannel = null;
            }
        }

        /// <summary>
        /// Gets the value of the <see cref="DisplayChannel"/>.
        /// </summary>
        public double Value
        {
            get
            {
                return m_value;
            }
            private set
            {
                // ValueChanged is raised only when the copied value differs from the previous one.
                if (value != m_value)
                {
                    m_value = value;
                    OnValueChanged();
                }
            }
        }

        /// <summary>
        /// Fired when the value of the <see cref="Value"/> property changes.
        /// </summary>
        public event EventHandler ValueChanged;

        private void OnValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="Value"/> property has been given a valid value.
        /// </summary>
        public bool HasValue
        {
            get;
            private set;
        }

        private void m_displayChannel_ChannelData_ValueChanged(object sender, EventArgs e)
        {
            UpdateValue();
        }

        private void m_parent_TriggerStateChanged(object sender, EventArgs e)
        {
            // Reacting to trigger state changes captures the current sample the moment the alarm
            // triggers, without waiting for the next data change.
            UpdateValue();
        }

        private void UpdateValue()
        {
            switch (m_parent.TriggerState)
            {
                case TriggerState.Healthy:
                    break;

                case TriggerState.Latched:
                case TriggerState.Triggered:
                    // HasValue is set before Value so that ValueChanged handlers already see the
                    // matching HasValue; Value is copied even when the data has none.
                    HasValue = m_displayChannel.Data.HasValue;
                    Value = m_displayChannel.Data.Value;
                    break;

                default:
                    throw new UnexpectedEnumValueException("TriggerState", (int)m_parent.TriggerState, typeof(TriggerState));
            }
        }
    }
}
