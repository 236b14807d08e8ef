/*
 * Base for conditions that watch one alarm channel and debounce their result over time. The
 * constructor fetches the channel from the outing and subscribes to its data; each data change
 * calls Evaluate, which hands the current sample to the subclass's Evaluate(double) and then
 * raises Evaluated. Subclasses report their raw result through ApplyGuardTimes, whose state
 * machine sets IsMet only after the condition has held for longer than TrueDelay, or been false
 * for longer than FalseDelay.
 */
using System;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    internal abstract class ComparisonEvaluator : ConditionEvaluator
    {
        private readonly Comparison m_comparison;
        private AlarmChannel m_alarmChannel;
        private ConditionState m_state;
        private long m_timeOfLastStateChange;

        protected abstract void Evaluate(double value);

        protected ComparisonEvaluator(AlarmOuting outing, Comparison comparison)
        {
            if (outing == null)
            {
                throw new ArgumentNullException("outing");
            }
            if (comparison == null)
            {
                throw new ArgumentNullException("comparison");
            }

            m_comparison = comparison;
            // The channel obtained here is owned by this evaluator and is disposed with it.
            m_alarmChannel = outing.GetChannel(comparison.GetQuantifiedName());
            m_alarmChannel.Data.ValueChanged += m_alarmChannel_Data_ValueChanged;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (m_alarmChannel != null))
            {
                m_alarmChannel.Data.ValueChanged -= m_alarmChannel_Data_ValueChanged;
                m_alarmChannel.Dispose();
                m_alarmChannel = null;
            }

            base.Dispose(disposing);
        }

        public long LastTime
        {
            get
            {
                // Falls back to long.MinValue when the channel has no data object.
                return m_alarmChannel.Data?.Time ?? long.MinValue;
            }
        }

        private void m_alarmChannel_Data_ValueChanged(object sender, EventArgs e)
        {
            Evaluate();
        }

        protected void Evaluate()
        {
            // Samples without a value are skipped entirely, so neither the state machine nor
            // Evaluated sees them.
            if (m_alarmChannel.Data.HasValue)
            {
                Evaluate(m_alarmChannel.Data.Value);
                // Raised after every evaluated sample, whether or not IsMet changed.
                OnEvaluated();
            }
        }

        public event EventHandler Evaluated;

        protected virtual void OnEvaluated()
        {
            Evaluated?.Invoke(this, EventArgs.Empty);
        }

        protected void ApplyGuardTimes(bool isMet)
        {
            if (isMet)
            {
                switch (m_state)
                {
                    case ConditionState.NotMet:
                        // A zero or negative TrueDelay triggers on the first met sample; otherwise
                        // that sample's time starts the pre-trigger period.
                        if (m_comparison.TrueDelay > TimeSpan.Zero)
                        {
                            m_timeOfLastStateChange = m_alarmChannel.Data.Time;
                            m_state = ConditionState.PreTrigger;
                        }
                        else
                        {
                            m_state = ConditionState.Triggered;
                            IsMet = true;
                        }
                        break;

                    case ConditionState.PreTrigger:
                        // Data.Time is read as ticks, and the delay is only checked when a new met
                        // sample arrives: with a TrueDelay of 2 s and the first met sample at time
                        // T, a met sample at T+2 s stays in PreTrigger because the test is strict,
                        // while one at T+2.1 s triggers.
                        TimeSpan timeInPreTriggerState = new TimeSpan(m_alarmChannel.Data.Time - m_timeOfLastStateChange);
                        if (timeInPreTriggerState > m_comparison.TrueDelay)
                        {
                            m_state = ConditionState.Triggered;
                            IsMet = true;
                        }
                        break;

                    case ConditionState.Triggered:
                        break;

                    case ConditionState.PostTrigger:
                        // IsMet is still true here, so returning to Triggered cancels the pending
                        // release without any change being reported.
                        m_state = ConditionState.Triggered;
                        break;

                    default:
                        throw new UnexpectedEnumValueException("m_state", (int)m_state, typeof(ConditionState));
                }
            }
            else // i.e. !isMet
            {
                switch (m_state)
                {
                    case ConditionState.NotMet:
                        break;

                    case ConditionState.PreTrigger:
                        // A single not-met sample restarts the true delay; IsMet was never set, so
                        // nothing is reported.
                        m_state = ConditionState.NotMet;
                        break;

                    case ConditionState.Triggered:
                        if (m_comparison.FalseDelay > TimeSpan.Zero)
                        {
                            m_timeOfLastStateChange = m_alarmChannel.Data.Time;
                            m_state = ConditionState.PostTrigger;
                        }
                        else
                        {
                            m_state = ConditionState.NotMet;
                            IsMet = false;
                        }
                        break;

                    case ConditionState.PostTrigger:
                        // Mirrors the pre-trigger case: IsMet drops only once a not-met sample
                        // arrives more than FalseDelay after the not-met sample that started this
                        // period.
                        TimeSpan timeInPostTriggerState = new TimeSpan(m_alarmChannel.Data.Time - m_timeOfLastStateChange);
                        if (timeInPostTriggerState > m_comparison.FalseDelay)
                        {
                            m_state = ConditionState.NotMet;
                            IsMet = false;
                        }
                        break;

                    default:
                        throw new UnexpectedEnumValueException("m_state", (int)m_state, typeof(ConditionState));
                }
            }
        }

        private enum ConditionState
        {
            /// <summary>
            /// NotMet is zero so that the default value of m_state is the starting state.
            /// </summary>
            NotMet = 0,
            PreTrigger,
            Triggered,
            PostTrigger,
        }
    }
}
