using System;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Holds a set of data for an alarm qualifier.
    /// </summary>
    public sealed class AlarmQualifierData
    {
        private readonly string m_name;
        private readonly Action<string> m_onFinalRelease;
        /// <summary>
        /// Counts live AlarmQualifier handles. When it reaches zero the evaluator is dropped and
        /// the owner is told through m_onFinalRelease.
        /// </summary>
        private int m_refCount;
        private AlarmQualifierEvaluator m_evaluator;
        private bool m_isMet;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmQualifierData"/> class.
        /// </summary>
        /// <param name="name">The identifying name.</param>
        /// <param name="onFinalRelease">The method to call when the last reference is released.</param>
        internal AlarmQualifierData(string name, Action<string> onFinalRelease)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            if (onFinalRelease == null)
            {
                throw new ArgumentNullException("onFinalRelease");
            }
            m_name = name;
            m_onFinalRelease = onFinalRelease;
        }

        /// <summary>
        /// Adds a reference.
        /// </summary>
        internal void AddRef()
        {
            m_refCount++;
        }

        /// <summary>
        /// Releases a reference.
        /// </summary>
        internal void Release()
        {
            // Releasing more times than AddRef was called is treated as a usage error rather than
            // being ignored.
            if (m_refCount == 0)
            {
                throw new NotSupportedException();
            }
            m_refCount--;
            if (m_refCount == 0)
            {
                // Detaches and disposes the evaluator, then forces IsMet false so listeners see
                // the qualifier drop before the owner forgets it.
                UnHook();
                IsMet = false;
                // The owner receives the name so it can remove this entry; the instance should not
                // be reused afterwards.
                m_onFinalRelease(m_name);
            }
        }

        /// <summary>
        /// Gets whether the qualifer is met.
        /// </summary>
        /// <value class="property-description">A <see cref="Boolean"/> value which, when <c>true</c>, indicates that the qualifier is met.</value>
        public bool IsMet
        {
            get
            {
                return m_isMet;
            }
            private set
            {
                // The event fires only on a real transition, so setting the same value again
                // raises nothing.
                if (m_isMet != value)
                {
                    m_isMet = value;
                    OnIsMetChanged();
                }
            }
        }

        /// <summary>
        /// Raised when <see cref="IsMet"/> changes.
        /// </summary>
        /// <value class="event-description">A <see cref="EventHandler"/> which, when invoked, indicates that <see cref="IsMet"/> has changed.</value>
        public event EventHandler IsMetChanged;

        /// <summary>
        /// Invokes the <see cref="IsMetChanged"/> event.
        /// </summary>
        private void OnIsMetChanged()
        {
            if (IsMetChanged != null)
            {
                IsMetChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Updates the alarm qualifier evaluator.
        /// </summary>
        /// <param name="evaluator">The new evaluator.</param>
        internal void SetEvaluator(AlarmQualifierEvaluator evaluator)
        {
            // The previous evaluator is always detached and disposed first, including when the new
            // one is null.
            UnHook();
            if (evaluator != null)
            {
                m_evaluator = evaluator;
                m_evaluator.IsMetChanged += new EventHandler(m_evaluator_IsMetChanged);
                // Takes the new evaluator's current state straight away, because its IsMetChanged
                // fires only on later changes.
                IsMet = m_evaluator.IsMet;
            }
            else
            {
                IsMet = false;
            }
        }

        /// <summary>
        /// Handles the IsMetChanged event of the <see cref="AlarmQualifierEvaluator"/> instance..
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void m_evaluator_IsMetChanged(object sender, EventArgs e)
        {
            IsMet = m_evaluator.IsMet;
        }

        /// <summary>
        /// Unhooks from the current instance of <see cref="AlarmQualifierEvaluator"/>.
        /// </summary>
        private void UnHook()
        {
            if (m_evaluator != null)
            {
                m_evaluator.IsMetChanged -= new EventHandler(m_evaluator_IsMetChanged);
                m_evaluator.Dispose();
                m_evaluator = null;
            }
        }
    }
}
