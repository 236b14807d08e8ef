/*
 * Computes, from a marker event set, the shortest time in seconds from a Launch marker to a chosen
 * target marker. If includeHalt is set, it measures to the next Halt marker after that target
 * instead. Evaluate walks the markers in order, collects one delta per match and returns their
 * minimum, or NaN when nothing matched. Target markers are recognised by the SiValue's
 * TextWithUnit, the same text PerformanceMarkers writes as the message of a threshold event.
 */
using System.Collections.Generic;
using System.Linq;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.AnalysisTool
{
    internal class FastestSequence : Statistic
    {
        private EventSet m_markers;
        private readonly SiValue m_target;
        private readonly bool m_includeHalt;

        public FastestSequence(EventSet markers, SiValue target, bool includeHalt) : base(markers)
        {
            m_markers = markers;
            m_target = target;
            m_includeHalt = includeHalt;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_markers = null;
            }

            base.Dispose(disposing);
        }

        public override object Clone()
        {
            return new FastestSequence(m_markers.Clone() as EventSet, m_target, m_includeHalt);
        }

        /// <summary>
        /// Example: Launch at 2.0 s and the target at 6.5 s gives 4.5 s. With includeHalt and a
        /// Halt at 9.0 s, it gives 7.0 s instead.
        /// </summary>
        protected override double Evaluate()
        {
            var foundTargetValues = new List<long>();

            if (m_markers != null && m_markers.Count > 0 && m_markers.Data != null)
            {
                var goodState = false;
                var launchTime = long.MaxValue;

                foreach (var marker in m_markers.Data)
                {
                    if (marker.Message == PerformanceMarkers.MessageForLaunch)
                    {
                        // A new Launch clears any earlier target match, so a Halt only counts for
                        // a target reached after the latest Launch.
                        goodState = false;
                        launchTime = marker.Time;
                    }
                    else if (marker.Message == m_target.TextWithUnit && launchTime != long.MaxValue)
                    {
                        goodState = true;
                        if (m_includeHalt == false)
                        {
                            var delta = marker.Time - launchTime;
                            foundTargetValues.Add(delta);
                        }
                    }
                    else if (marker.Message == PerformanceMarkers.MessageForHalt)
                    {
                        if (goodState && m_includeHalt)
                        {
                            var delta = marker.Time - launchTime;
                            foundTargetValues.Add(delta);
                        }
                    }
                }
            }

            if (!foundTargetValues.Any())
            {
                return double.NaN;
            }

            return Time.ToSeconds(foundTargetValues.Min());
        }
    }
}
