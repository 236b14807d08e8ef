/*
 * Turns each sample of one channel into a met or not-met decision for a single channel comparison.
 * The threshold is converted to SI units once at construction, each new sample is tested against
 * it with the chosen operator, and the raw result goes to the base class guard-time logic, which
 * decides when IsMet actually changes.
 */
using System;
using System.Text;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    internal class ChannelComparisonEvaluator : ComparisonEvaluator
    {
        private readonly ChannelComparison m_comparison;

        public ChannelComparisonEvaluator(AlarmOuting outing, ChannelComparison comparison)
            : base(outing, comparison)
        {
            m_comparison = comparison;
            // The threshold must be set before the Evaluate call below reads it; samples are
            // compared with it as they arrive, without any conversion.
            ComparisonValueInSI = UnitsDatabase.Instance.Convert(comparison.ComparisonValue.Contents, comparison.ComparisonValue.Quantity, comparison.ComparisonValue.Unit, Unit.SI);
            Evaluate();
        }

        protected double ComparisonValueInSI
        {
            get;
            private set;
        }

        protected override void Evaluate(double value)
        {
            bool isMet;

            switch (m_comparison.Operator)
            {
                case ComparisonOperator.True:
                    // True and False ignore the threshold: any non-zero sample, including a
                    // negative one, counts as true.
                    isMet = !(value == 0d);
                    break;

                case ComparisonOperator.False:
                    isMet = (value == 0d);
                    break;

                case ComparisonOperator.GreaterThan:
                    isMet = value > ComparisonValueInSI;
                    break;

                case ComparisonOperator.GreaterThanOrEqual:
                    isMet = value >= ComparisonValueInSI;
                    break;

                case ComparisonOperator.LessThan:
                    isMet = value < ComparisonValueInSI;
                    break;

                case ComparisonOperator.LessThanOrEqual:
                    isMet = value <= ComparisonValueInSI;
                    break;

                case ComparisonOperator.Equal:
                    // Exact double equality: with a threshold of 5, a sample of 4.9999999 is not
                    // met.
                    isMet = value == ComparisonValueInSI;
                    break;

                case ComparisonOperator.NotEqual:
                    isMet = value != ComparisonValueInSI;
                    break;

                default:
                    throw new UnexpectedEnumValueException("Operator", (int)m_comparison.Operator, typeof(ComparisonOperator));
            }

            ApplyGuardTimes(isMet);
        }
    }
}
