using System;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Evaluates a <see cref="ChannelComparison"/> and records the worst outlying value.
    /// </summary>
    internal sealed class WorstBreachChannelComparisonEvaluator
        : ChannelComparisonEvaluator
    {
        private readonly DordaVio.Toolbox.PopUpAlarms.Engine.AlarmEvaluator m_evaluator;
        private readonly DordaVio.Toolbox.PopUpAlarms.Definitions.ChannelComparison m_comparison;
        /// <summary>
        /// Starts at the comparison value and is reset to it each time the alarm clears, so each
        /// raised period records its own worst value.
        /// </summary>
        private double m_worstBreachValue;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WorstBreachChannelComparisonEvaluator"/> class.
        /// </summary>
        /// <param name="evaluator">The evaluator.</param>
        /// <param name="comparison">The configuration data.</param>
        public WorstBreachChannelComparisonEvaluator(DordaVio.Toolbox.PopUpAlarms.Engine.AlarmEvaluator evaluator, DordaVio.Toolbox.PopUpAlarms.Definitions.ChannelComparison comparison)
            : base(evaluator.Outing, comparison)
        {
            m_comparison = comparison;
            m_evaluator = evaluator;
            // This subscription is never removed here, so the evaluator stays reachable from
            // m_evaluator for as long as that object lives.
            m_evaluator.TriggerStateChanged += new System.EventHandler(m_evaluator_TriggerStateChanged);
            m_worstBreachValue = ComparisonValueInSI;
            Evaluate();
        }

        /// <summary>
        /// Gets the worst breach value.
        /// </summary>
        /// <value class="property-description">
        /// The worst breach value if <see cref="P:IsMet"/> is true; otherwise the value is meaningless.
        /// </value>
        public double WorstBreachValue
        {
            get
            {
                return m_worstBreachValue;
            }
            private set
            {
                if (m_worstBreachValue != value)
                {
                    m_worstBreachValue = value;
                    OnWorstBreachValueChanged();
                }
            }
        }

        /// <summary>
        /// Raised when the value of <see cref="P:WorstBreachValue"/> changes.
        /// </summary>
        /// <value class="event-description">The worst breach value if <see cref="P:IsMet"/> is true; otherwise the value is meaningless.</value>
        public event EventHandler WorstBreachValueChanged;

        /// <summary>
        /// Called when the value of <see cref="P:WorstBreachValue"/> changes.
        /// </summary>
        private void OnWorstBreachValueChanged()
        {
            if (WorstBreachValueChanged != null)
            {
                WorstBreachValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Evaluates the comparison.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void Evaluate(double value)
        {
            // The base constructor may call Evaluate before m_comparison is assigned; this guard
            // skips that early call.
            if (m_comparison != null)
            {
                base.Evaluate(value);
                if (IsMet)
                {
                    switch (m_comparison.Operator)
                    {
                        case ComparisonOperator.Equal :
                            // For an equality alarm every breach has the same value, so the worst
                            // is the comparison value itself.
                            WorstBreachValue = ComparisonValueInSI;
                            break;
                        case ComparisonOperator.NotEqual :
                        case ComparisonOperator.True :
                            // Magnitude is tracked, so -8 counts as worse than 5 for not-equal and
                            // truth tests.
                            double absValue = Math.Abs(value);
                            if (absValue > WorstBreachValue)
                            {
                                WorstBreachValue = absValue;
                            }
                            break;
                        case ComparisonOperator.False :
                            WorstBreachValue = 0;
                            break;
                        case ComparisonOperator.GreaterThan :
                        case ComparisonOperator.GreaterThanOrEqual :
                            // For upper limits the worst value is the highest seen. With a limit
                            // of 100, the samples 105 and 103 leave 105.
                            if (value > WorstBreachValue)
                            {
                                WorstBreachValue = value;
                            }
                            break;
                        case ComparisonOperator.LessThan :
                        case ComparisonOperator.LessThanOrEqual :
                            // For lower limits the worst value is the lowest seen. This assumes
                            // the clear-time reset to the limit has already happened.
                            if (value < WorstBreachValue)
                            {
                                WorstBreachValue = value;
                            }
                            break;
                        default :
                            throw new UnexpectedEnumValueException("Operator", (int)m_comparison.Operator, typeof(ComparisonOperator));
                    }
                }
            }
        }

        /// <summary>
        /// Handles the TriggerStateChanged event of the <see cref="AlarmEvaluator"/> instance.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void m_evaluator_TriggerStateChanged(object sender, EventArgs e)
        {
            if (m_evaluator.TriggerState == TriggerState.Healthy)
            {
                // Resetting to the limit starts the next breach from the threshold, so the first
                // breaching sample always counts as worse.
                WorstBreachValue = ComparisonValueInSI;
            }
        }
    }
}
