using System.Collections.Generic;
using System.Linq;
using DordaVio;
using DordaVio.DataAnalysis;


namespace Qualefen.Toolbox.Analysis
{
    /// <summary>
    /// Calculates the fastest sequence between a target marker and where the trace last had a zero speed.
    /// </summary>
    public class FastestSequence : Statistic
    {
        private EventSet m_markers;
        private readonly SiValue m_target;
        private readonly bool m_includeHalt;

        /// <summary>
        /// Initializes a new instance of the <see cref="FastestSequence"/> class.
        /// </summary>
        /// <param name="markers">The markers.</param>
        /// <param name="target">The target.</param>
        /// <param name="includeHalt">To signify include halt or not.</param>
        public FastestSequence(EventSet markers, SiValue target, bool includeHalt)
            : base(markers)
        {
            this.m_markers = markers;
            this.m_target = target;
            this.m_includeHalt = includeHalt;
        }

        #region Dispose
        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">
        /// True if called from user code and false if called from a finalizer.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_markers = null;
            }

            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Clones this object.
        /// </summary>
        /// <returns>
        /// A copy of this object.
        /// </returns>
        public override object Clone()
        {
            return new FastestSequence(m_markers.Clone() as EventSet, m_target, m_includeHalt);
        }

        /// <summary>
        /// Evaluates the statistic based on the current settings.
        /// </summary>
        /// <returns>
        /// The result of the evaluation.
        /// </returns>
        protected override double Evaluate()
        {
            // Each launch-to-target (or launch-to-halt) duration is collected and the smallest one
            // wins.
            var times = new List<long>();

            if (m_markers != null && m_markers.Count > 0 && m_markers.Data != null)
            {
                bool containsTargetMarker = false;
                long startTime = long.MaxValue;

                foreach (var event0 in m_markers.Data)
                {
                    // Set a Launch
                    if (event0.Message == PerformanceMarkers.MessageForLaunch)
                    {
                        containsTargetMarker = false;
                        startTime = event0.Time;
                    }

                    // Set a Target
                    else if (event0.Message == m_target.TextWithUnit && startTime != long.MaxValue)
                    {
                        containsTargetMarker = true;

                        // Without halt, the time runs from launch to the target marker; with halt,
                        // to the first halt after the target.
                        if (!m_includeHalt)
                        {
                            var time = event0.Time - startTime;
                            times.Add(time);
                        }
                    }

                    // Stop a Launch
                    else if (event0.Message == PerformanceMarkers.MessageForHalt)
                    {
                        // A halt without a preceding target in the same run adds nothing.
                        if (containsTargetMarker && m_includeHalt)
                        {
                            var time = event0.Time - startTime;
                            times.Add(time);
                        }
                    }
                }
            }

            if (!times.Any())
            {
                // NaN means no run reached the target.
                return double.NaN;
            }

            return Time.ToSeconds(times.Min());
        }
    }
}
