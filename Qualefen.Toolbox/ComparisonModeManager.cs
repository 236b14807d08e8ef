/*
 * Holds the current comparison mode and raises ComparisonModeChanged with empty event arguments
 * whenever the value actually changes.
 */
using System;

using Qualefen.Toolbox.Infrastructure;

namespace Qualefen.Toolbox
{
    public class ComparisonModeManager
        : IComparisonModeManager
    {
        public event EventHandler ComparisonModeChanged;

        public ComparisonMode ComparisonMode
        {
            get
            {
                return this.m_comparisonMode;
            }
            set
            {
                // Assigning the value already held raises no event, so listeners are not notified
                // for sets that change nothing.
                if (this.m_comparisonMode != value)
                {
                    this.m_comparisonMode = value;
                    this.RaiseComparisonModeChanged();
                }
            }
        }

        protected void RaiseComparisonModeChanged()
        {
            if (this.ComparisonModeChanged != null)
            {
                this.ComparisonModeChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Starts at the default value of ComparisonMode until first set.
        /// </summary>
        ComparisonMode m_comparisonMode;
    }
}
