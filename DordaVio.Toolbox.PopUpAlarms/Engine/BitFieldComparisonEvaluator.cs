using System;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.PopUpAlarms.Definitions;
using DordaVio.Toolbox.PopUpAlarms.Monitoring;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Evaluates a <see cref="BitFieldComparison"/> condition.
    /// </summary>
    internal sealed class BitFieldComparisonEvaluator
        : ComparisonEvaluator
    {
        private readonly BitFieldComparison m_comparison;
        private ChannelDefinition m_definition;
        private uint m_mask;
        private uint m_comparisonValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="BitFieldComparisonEvaluator"/> class.
        /// </summary>
        /// <param name="outing">The parent <see cref="AlarmOuting"/>.</param>
        /// <param name="comparison">The comparison.</param>
        public BitFieldComparisonEvaluator(AlarmOuting outing, BitFieldComparison comparison)
            : base(outing, comparison)
        {
            m_comparison = comparison;
            // SingleOrDefault throws if two channels share the name; a missing channel leaves
            // m_definition null and the mask zero.
            m_definition = (from c in outing.Engine.AdmMonitor.Channels where c.Name == comparison.GetQuantifiedName() select c).SingleOrDefault();
            if (m_definition != null)
            {
                // A definition that appears only later is not picked up, because the lookup
                // happens once at construction.
                m_definition.StatusChannelDefinitionChanged += new EventHandler(m_definition_StatusChannelDefinitionChanged);
            }
            // The mask must be set before Evaluate, or the first evaluation would run against a
            // zero mask.
            UpdateMask();
            Evaluate();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && m_definition != null)
            {
                m_definition.StatusChannelDefinitionChanged -= new EventHandler(m_definition_StatusChannelDefinitionChanged);
                m_definition = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Evaluates the comparison.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <exception cref="System.NotSupportedException">ComparisonOperator</exception>
        /// <exception cref="UnexpectedEnumValueException">m_comparison.Operator</exception>
        protected override void Evaluate(double value)
        {
            bool isMet = false;
            // With a zero mask (unknown bit field or channel) the condition is never met, but it
            // still goes through the guard times.
            if (m_mask != 0)
            {
                // The double is truncated to uint before masking. For example, 13.0 with mask 0x0C
                // gives 12, which matches an entry value of 12.
                uint tvalue = (uint)value & m_mask;
                switch (m_comparison.Operator)
                {
                    // Bit fields only support equality tests; ordering and truth operators are
                    // rejected when evaluated.
                    case ComparisonOperator.True:
                    case ComparisonOperator.False:
                    case ComparisonOperator.GreaterThan:
                    case ComparisonOperator.GreaterThanOrEqual:
                    case ComparisonOperator.LessThan:
                    case ComparisonOperator.LessThanOrEqual:
                        throw new NotSupportedException();
                    case ComparisonOperator.Equal:
                        isMet = tvalue == m_comparisonValue;
                        break;
                    case ComparisonOperator.NotEqual:
                        isMet = tvalue != m_comparisonValue;
                        break;
                    default:
                        throw new UnexpectedEnumValueException("Operator", (int)m_comparison.Operator, typeof(ComparisonOperator));
                }
            }
            ApplyGuardTimes(isMet);
        }

        /// <summary>
        /// Handles the StatusChannelDefinitionChanged event of the ComparisonChannel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_definition_StatusChannelDefinitionChanged(object sender, EventArgs e)
        {
            UpdateMask();
        }

        /// <summary>
        /// Update the bitfield-mask
        /// </summary>
        private void UpdateMask()
        {
            // Both values are reset first, so an entry that has been removed gives mask 0 and a
            // never-met condition.
            m_mask = 0;
            m_comparisonValue = 0;
            BitFieldDefinition entry;
            if (m_definition != null && m_definition.StatusChannelDefinition != null && m_definition.StatusChannelDefinition.TryGetValue(m_comparison.BitField, out entry))
            {
                m_mask = entry.BitMask;
                BitFieldDefinitionEntry bitFieldEntry;
                // A known field with an unknown entry keeps the mask but compares against 0.
                if (entry.TryGetValue(m_comparison.BitFieldEntry, out bitFieldEntry))
                {
                    m_comparisonValue = bitFieldEntry.Value;
                }
            }
            // Re-evaluated straight away so a changed definition takes effect without waiting for
            // the next sample.
            Evaluate();
        }
    }
}
