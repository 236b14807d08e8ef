using System;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.PopUpAlarms.Monitoring
{
    /// <summary>
    /// A channel of the monitored ADM, with the display settings of its channel properties and, when
    /// it is a status channel of an outing, the bit fields of its status definition.
    /// </summary>
    public sealed class ChannelDefinition
    {
        private StatusChannelDefinition m_statusChannelDefinition;

        public ChannelDefinition(QuantifiedName name, StatusChannelDefinition statusChannelDefinition)
        {
            Name = name;
            m_statusChannelDefinition = statusChannelDefinition;
        }

        public QuantifiedName Name { get; }

        public Unit Unit { get; internal set; }

        public string UserUnit { get; internal set; } = string.Empty;

        public int DecimalPlaces { get; internal set; }

        public StatusChannelDefinition StatusChannelDefinition
        {
            get { return m_statusChannelDefinition; }
            set
            {
                if (value != m_statusChannelDefinition)
                {
                    m_statusChannelDefinition = value;
                    StatusChannelDefinitionChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler StatusChannelDefinitionChanged;
    }
}
