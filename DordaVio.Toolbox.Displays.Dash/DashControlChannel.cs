using System;
using DordaVio.Icd.Controls;

namespace DordaVio.Toolbox.Displays.Dash
{
    /// <summary>
    /// Encapsulates an <see cref="IChannel"/>, which emits control data produced by the display.
    /// </summary>
    internal class DashControlChannel : DashChannel
    {
        private IChannel m_icdChannel;

        /// <summary>
        /// Initializes a new <see cref="DashControlChannel"/> instance using the specified <see cref="IChannel"/>
        /// object.
        /// </summary>
        /// <param name="icdChannel">The <see cref="IChannel"/> to consume.</param>
        public DashControlChannel(IChannel icdChannel)
            : base(icdChannel.SourceName)
        {
            // The ICD channel's SourceName is the name this object consumes.
            this.IcdChannel = icdChannel;
            if (IcdChannel.Quantity != Quantity.Unknown)
            {
                // Tried as an abbreviation first, then as a description. If both fail, the unit
                // stays Unit.Default and values are not converted.
                Unit displayUnit;
                if (!UnitsDatabase.Instance.UnitFromUnitAbbr(icdChannel.UserUnit, out displayUnit) &&
                    !UnitsDatabase.Instance.UnitFromUnitDesc(icdChannel.UserUnit, out displayUnit))
                    displayUnit = Unit.Default;

                this.Quantity = icdChannel.Quantity;
                DisplayUnit = displayUnit;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Must run before IcdChannel is cleared: setting Channel to null calls OnValueChanged,
            // which reads IcdChannel.
            base.Dispose(disposing);
            if (disposing)
            {
                IcdChannel = null;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="IChannel"/> to consume.
        /// </summary>
        public IChannel IcdChannel
        {
            get { return m_icdChannel; }
            private set
            {
                if (value != m_icdChannel)
                {
                    if (m_icdChannel != null)
                    {
                        m_icdChannel.IsConsumedChanged -= new EventHandler(m_icdChannel_IsConsumedChanged);
                    }
                    m_icdChannel = value;
                    if (m_icdChannel != null)
                    {
                        m_icdChannel.IsConsumedChanged += new EventHandler(m_icdChannel_IsConsumedChanged);
                    }
                }
            }
        }

        protected override void OnValueChanged()
        {
            // If the source IChannel is consumed (ie a downlink is processing it), then send it values from the Value property.
            if (IcdChannel.IsConsumed)
            {
                IcdChannel.Value = Value;
            }
        }

        private void m_icdChannel_IsConsumedChanged(object sender, EventArgs e)
        {
            if (IcdChannel.IsConsumed)
            {
                // If a downlink connects, we need to send one message via the control channel: this
                // event provides an appropriate trigger.
                IcdChannel.Value = Value;
            }
        }
    }
}
