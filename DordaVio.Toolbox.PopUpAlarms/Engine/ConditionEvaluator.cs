using System;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Base class for condition evaluators.
    /// </summary>
    internal abstract class ConditionEvaluator
        : IDisposable
    {
        /// <summary>
        /// Starts false, so a derived class that sets IsMet false in its constructor raises no
        /// event.
        /// </summary>
        private bool m_isMet;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionEvaluator"/> class.
        /// </summary>
        protected ConditionEvaluator()
        {
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Gets a value indicating whether the condition is met.
        /// </summary>
        /// <value class="property-description">A <see cref="Boolean"/> value which is <code>true</code> to indicate that the condition is met.</value>
        public bool IsMet
        {
            get
            {
                return m_isMet;
            }
            protected set
            {
                // Subclasses may set IsMet on every sample; listeners are called only when the
                // value actually flips.
                if (m_isMet != value)
                {
                    m_isMet = value;
                    OnIsMetChanged();
                }
            }
        }

        /// <summary>
        /// Occurs when <see cref="P:IsMet"/> changes.
        /// </summary>
        /// <value class="event-description">A <see cref="EventHandler"/> which, when invoked, indicates that <see cref="P:IsMet"/> has changed.</value>
        public event EventHandler IsMetChanged;

        /// <summary>
        /// Invokes the <see cref="IsMetChanged"/> event.
        /// </summary>
        protected virtual void OnIsMetChanged()
        {
            // Virtual so subclasses can act on a transition; an override should call the base
            // method or listeners are not notified.
            if (IsMetChanged != null)
            {
                IsMetChanged(this, EventArgs.Empty);
            }
        }
    }
}
