/*
 * Turns a speed channel and a distance channel into named events marking a run. Events are added
 * at each rising crossing of a speed or distance threshold, a Halt when speed falls back to the
 * moving threshold after such a crossing, and a Launch at the time speed first rose above the
 * moving threshold. CalculateEvents walks the speed samples once and keeps the previous sample to
 * detect crossings. Crossing times are placed between samples by linear interpolation. Threshold
 * events use the threshold's TextWithUnit as their message, which FastestSequence later matches
 * against.
 */
using System;
using System.Collections.Generic;
using DordaVio.DataAnalysis;

namespace Qualefen.Toolbox.AnalysisTool
{
    internal class PerformanceMarkers : CalculatedEventSet
    {
        public const string MessageForLaunch = "Launch";
        public const string MessageForHalt = "Halt";
        private readonly string m_eventName;

        private Channel m_speed;
        private Channel m_distance;
        private readonly IList<SiValue> m_speedThresholds;
        private readonly IList<SiValue> m_distanceThresholds;
        private readonly SiValue m_movingThreshold;

        public PerformanceMarkers(string eventName, Channel speed, Channel distance, SiValue movingThreshold, IList<SiValue> speedThresholds, IList<SiValue> distanceThresholds) : base(speed, distance)
        {
            m_eventName = eventName;
            m_speed = speed;
            m_distance = distance;
            m_movingThreshold = movingThreshold;
            m_speedThresholds = speedThresholds;
            m_distanceThresholds = distanceThresholds;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_speed = null;
                m_distance = null;
            }

            base.Dispose(disposing);
        }

        public override object Clone()
        {
            // The channels are cloned, but the threshold lists are shared with the clone.
            return new PerformanceMarkers(m_eventName, m_speed.Clone() as Channel, m_distance.Clone() as Channel, m_movingThreshold, m_speedThresholds, m_distanceThresholds);
        }

        /// <summary>
        /// Thresholds compare by their SI value through the implicit conversion, so the speed and
        /// distance samples are compared as raw numbers against SI values.
        /// </summary>
        protected override void CalculateEvents()
        {
            if (m_speed != null && m_distance != null)
            {
                long sampleTime = long.MinValue;
                long lastSampleTime = long.MinValue;
                double sample = double.NaN;
                double lastSample = double.NaN;

                double distance = double.NaN;
                double lastDistance = double.NaN;

                var wasMoving = false;
                var launchTime = long.MinValue;
                double distanceAtLaunch = double.NaN;

                var speedThresholdIndex = 0;
                var distanceThresholdIndex = 0;
                var addedEvent = false;

                while (m_speed.GetNextValue(ref sampleTime, ref sample))
                {
                    // distanceAtLaunch is NaN until the first launch, so distance stays NaN before
                    // then and no distance threshold can fire. If the read fails, distance keeps
                    // its previous value.
                    if (m_distance.GetValueAtTime(sampleTime, ref distance))
                    {
                        // Make launch zero
                        distance -= distanceAtLaunch;
                    }

                    // Only samples with a valid previous sample are evaluated.
                    if (!double.IsNaN(sample) && !double.IsNaN(lastSample))
                    {
                        // Reaching the moving threshold ends the run: all threshold indices reset,
                        // so the next run can cross every threshold again.
                        if (sample <= m_movingThreshold)
                        {
                            // A Halt is written only for runs that produced at least one threshold
                            // event.
                            if (addedEvent)
                            {
                                // Used to detect the Halt (shift+drag left)
                                // Time is interpolated to be in meaningful place
                                var interpolatedTime = InterpolateTime(sampleTime, lastSampleTime, sample, lastSample, m_movingThreshold);
                                AddEvent(interpolatedTime, m_eventName, MessageForHalt);
                                addedEvent = false;
                            }

                            speedThresholdIndex = 0;
                            distanceThresholdIndex = 0;
                            wasMoving = false;
                        }

                        // Because wasMoving starts false, the first evaluated sample above the
                        // moving threshold also counts as a launch, even if the previous sample
                        // was already above it.
                        if (wasMoving == false && sample > m_movingThreshold)
                        {
                            // Used to detect the Launch (shift+click)
                            var interpolatedTime = InterpolateTime(sampleTime, lastSampleTime, sample, lastSample, m_movingThreshold);
                            wasMoving = true;
                            launchTime = interpolatedTime;

                            // Distances from here on are measured from this point, so distance
                            // thresholds count from the launch.
                            m_distance.GetValueAtTime(interpolatedTime, ref distanceAtLaunch);
                        }

                        // Crossing speed threshold
                        while (speedThresholdIndex < m_speedThresholds.Count)
                        {
                            var threshold = m_speedThresholds[speedThresholdIndex];
                            // A crossing needs the previous sample below and the current one at or
                            // above the threshold; a step may cross several speed thresholds.
                            if (lastSample < threshold && sample >= threshold)
                            {
                                var interpolatedTime = InterpolateTime(sampleTime, lastSampleTime, sample, lastSample, threshold);
                                AddEvent(interpolatedTime, m_eventName, threshold.TextWithUnit);
                                addedEvent = true;
                                speedThresholdIndex++;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Crossing distance threshold
                        if (distanceThresholdIndex < m_distanceThresholds.Count)
                        {
                            var threshold = m_distanceThresholds[distanceThresholdIndex];
                            if (!double.IsNaN(distance) && !double.IsNaN(lastDistance) && lastDistance < threshold && distance >= threshold)
                            {
                                var interpolatedTime = InterpolateTime(sampleTime, lastSampleTime, distance, lastDistance, threshold);
                                AddEvent(interpolatedTime, m_eventName, threshold.TextWithUnit);
                                addedEvent = true;
                                distanceThresholdIndex++;
                            }
                        }

                        if (addedEvent && launchTime != long.MinValue)
                        {
                            // Add the "Launch" event after a speed or distance threshold crossing (will show first in lap indicator in Pi Toolbox)
                            AddEvent(launchTime, m_eventName, MessageForLaunch);
                            launchTime = long.MinValue;
                        }
                    }

                    lastSampleTime = sampleTime;
                    lastSample = sample;
                    lastDistance = distance;
                }
            }
        }

        /// <summary>
        /// Linear interpolation. With 10 at 1.0 s, 20 at 1.1 s and a threshold of 12.5, the factor
        /// is 2.5 / 10 = 0.25, giving 1.025 s. Equal values return lastSampleTime.
        /// </summary>
        private static long InterpolateTime(long sampleTime, long lastSampleTime, double currentValue, double lastValue, double threshold)
        {
            double timeDelta = Time.ToSeconds(sampleTime - lastSampleTime);
            double valueDelta = Math.Abs(currentValue - lastValue);

            if (valueDelta > 0)
            {
                double distanceToThreshold = Math.Abs(threshold - lastValue);
                double factor = distanceToThreshold / valueDelta;

                return lastSampleTime + Time.FromSeconds(factor * timeDelta);
            }

            return lastSampleTime;
        }
    }
}
