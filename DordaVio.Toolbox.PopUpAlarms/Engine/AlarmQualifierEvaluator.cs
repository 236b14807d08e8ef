using System;
using DordaVio.Toolbox.Controls.Utility;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Provides functionality to check whether a <see cref="Qualifier"/> has been met.
    /// </summary>
    public sealed class AlarmQualifierEvaluator : DisposableNotifyPropertyChangedBase
    {
        private bool m_isMet;
        private readonly AlarmOuting m_outing;
        private readonly Qualifier m_qualifier;
        private GroupConditionEvaluator m_conditionEvaluator;

        internal AlarmQualifierEvaluator(AlarmOuting outing, Qualifier qualifier)
        {
            m_outing = outing;
            m_qualifier = qualifier;

            // The evaluator is owned by this instance and is released in Dispose.
            m_conditionEvaluator = new GroupConditionEvaluator(outing, qualifier.Condition);
            m_conditionEvaluator.IsMetChanged += m_conditionEvaluator_IsMetChanged;
            // Takes the condition's current state straight away so IsMet is correct before any
            // channel value changes.
            IsMet = m_conditionEvaluator.IsMet;
        }

        protected override void Dispose(bool disposing)
        {
            // Clearing the field makes a second Dispose call do nothing.
            if (disposing && (m_conditionEvaluator != null))
            {
                // Unhooking before disposing stops a late IsMetChanged from reaching this instance
                // after it has been released.
                m_conditionEvaluator.IsMetChanged -= m_conditionEvaluator_IsMetChanged;
                m_conditionEvaluator.Dispose();
                m_conditionEvaluator = null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the evaluator has met the set of conditions defined as part of the qualifier.
        /// </summary>
        public bool IsMet
        {
            get
            {
                return m_isMet;
            }
            private set
            {
                // Listeners are told only about real transitions, so repeated identical results
                // raise no events.
                if (m_isMet != value)
                {
                    m_isMet = value;
                    OnIsMetChanged();
                }
            }
        }

        /// <summary>
        /// Fired when the value of the <see cref="IsMet"/> property changes.
        /// </summary>
        public event EventHandler IsMetChanged;

        private void OnIsMetChanged()
        {
            // IsMetChanged is raised before the property notification.
            IsMetChanged?.Invoke(this, EventArgs.Empty);
            OnPropertyChanged("IsMet");
        }

        private void m_conditionEvaluator_IsMetChanged(object sender, EventArgs e)
        {
            IsMet = m_conditionEvaluator.IsMet;
        }
    }
}
