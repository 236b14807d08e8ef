using System.Collections.Generic;
using DordaVio;
using DordaVio.DataAnalysis;


namespace Qualefen.Toolbox.Analysis
{
    /// <summary>
    /// Marks a velocity and distance trace for 0 mph/kph, x mph/kph, y m/miles, z mph.
    /// Where x is the moving threshold as defined by the property "MovingThresholdMph". 
    /// Where y and z are all multiple of 100m/.1miles up to the "DistanceLimit"(exclusive).
    /// </summary>
    public class PerformanceMarkers : CalculatedEventSet
    {
        public const string MessageForLaunch = "Launch";
        public const string MessageForHalt = "Halt";

        #region Fields
        private readonly string m_eventName;
        private Channel m_speed;
        private Channel m_distance;
        private readonly IList<SiValue> m_speedThresholds;
        private readonly IList<SiValue> m_distanceThresholds;
        private readonly SiValue m_movingThreshold;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PerformanceMarkers"/> class.
        /// </summary>
        /// <param name="eventName">Name of the events set produced.</param>
        /// <param name="speed">The channel for speed.</param>
        /// <param name="distance">The channel for distance.</param>
        /// <param name="movingThreshold">The minimum speed to considered moving and have started a launch.</param>
        /// <param name="speedThresholds">The speed thresholds.</param>
        /// <param name="distanceThresholds">The distance thresholds.</param>
        public PerformanceMarkers(string eventName, Channel speed, Channel distance, SiValue movingThreshold, IList<SiValue> speedThresholds, IList<SiValue> distanceThresholds)
            : base(speed, distance)
        {
            this.m_eventName = eventName;
            this.m_speed = speed;
            this.m_distance = distance;
            this.m_movingThreshold = movingThreshold;
            this.m_speedThresholds = speedThresholds;
            this.m_distanceThresholds = distanceThresholds;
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
                m_speed = null;
                m_distance = null;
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
            return new PerformanceMarkers(this.m_eventName, this.m_speed.Clone() as Channel, this.m_distance.Clone() as Channel, this.m_movingThreshold, this.m_speedThresholds, this.m_distanceThresholds);
        }

        /// <summary>
        /// Calculates the events.
        /// </summary>
        protected override void CalculateEvents()
        {
            if (this.m_speed != null && this.m_distance != null)
            {
                long time = long.MinValue;
                long previousTime = long.MinValue;
                double speed = double.NaN;
                double previousSpeed = double.NaN;
                double distance = double.NaN;
                double previousDistance = double.NaN;
                bool startFlaggedAtMovingThreshold = false;
                // Held until the first milestone of a run, so a Launch is only added for runs that
                // reach at least one threshold.
                long START_TIME = long.MinValue;
                // NaN until the first launch, so distances before any launch stay NaN and cannot
                // fire distance milestones.
                double DistanceAtStart = double.NaN;
                int speedThresholdCounter = 0;
                int distanceThresholdCounter = 0;
                bool containsEvent = false;

                // Speed drives the loop; distance is sampled at each speed time.
                while (this.m_speed.GetNextValue(ref time, ref speed))
                {
                    // Speed and Distance should be in phase, so if we have a matching speed data point, we want it's matching distance item.
                    if (this.m_distance.GetValueAtTime(time, ref distance))
                    {
                        // Distance is measured from where the current launch crossed the moving
                        // threshold.
                        distance = distance - DistanceAtStart;
                    }

                    // Only process if we have both previous and current states
                    if (!double.IsNaN(speed) && !double.IsNaN(previousSpeed))
                    {
                        // Check for a HALT
                        if (speed <= this.m_movingThreshold)
                        {
                            // A Halt is only added when the run produced a milestone, which keeps
                            // empty launches out of the output.
                            if (containsEvent)
                            {
                                // Record the fact that we stoepping and we've done it at the movingThreshold
                                long haltTime = InterpolateTime(time, previousTime, speed, previousSpeed, this.m_movingThreshold);
                                AddEvent(haltTime, this.m_eventName, MessageForHalt);
                                containsEvent = false;
                            }

                            // Reset counters
                            speedThresholdCounter = 0;
                            distanceThresholdCounter = 0;

                            // We have halted so we should reset the START_TIME capture
                            startFlaggedAtMovingThreshold = false;
                        }

                        // Are we moving? If so and we don't have a start set, then set he start at the moving threshold.
                        if (!startFlaggedAtMovingThreshold && speed > this.m_movingThreshold)
                        {
                            // We have a launch so record the Interpolated value where we crossed the movingThreshold
                            long startTime = InterpolateTime(time, previousTime, speed, previousSpeed, this.m_movingThreshold);

                            startFlaggedAtMovingThreshold = true;
                            START_TIME = startTime;

                            // Distance at the interpolated launch time becomes the zero for
                            // distance milestones.
                            this.m_distance.GetValueAtTime(startTime, ref DistanceAtStart);
                        }

                        // Check for speed milestone
                        while (speedThresholdCounter < this.m_speedThresholds.Count)
                        {
                            SiValue speedThreshold = this.m_speedThresholds[speedThresholdCounter];

                            if (previousSpeed < speedThreshold && speed >= speedThreshold)
                            {
                                long thresholdTime = InterpolateTime(time, previousTime, speed, previousSpeed, speedThreshold);
                                AddEvent(thresholdTime, this.m_eventName, speedThreshold.TextWithUnit);
                                containsEvent = true;

                                ++speedThresholdCounter;
                            }
                            else
                            {
                                break;
                            }
                        }

                        // Check for distance milestone
                        if (distanceThresholdCounter < this.m_distanceThresholds.Count)
                        {
                            SiValue distanceThreshold = this.m_distanceThresholds[distanceThresholdCounter];

                            if (!double.IsNaN(distance) && !double.IsNaN(previousDistance) && previousDistance < distanceThreshold && distance >= distanceThreshold)
                            {
                                long thresholdTime = InterpolateTime(time, previousTime, distance, previousDistance, distanceThreshold);
                                AddEvent(thresholdTime, this.m_eventName, distanceThreshold.TextWithUnit);
                                containsEvent = true;

                                ++distanceThresholdCounter;
                            }
                        }

                        // After adding all events, if we have moved then put a Launch flag, but only put one.
                        if (containsEvent && START_TIME != long.MinValue)
                        {
                            // Launch is added after the milestone events but carries the earlier
                            // launch time; clearing START_TIME keeps it to one per run.
                            AddEvent(START_TIME, this.m_eventName, MessageForLaunch);
                            START_TIME = long.MinValue;
                        }
                    }

                    // Record the values as the previous values
                    previousTime = time;
                    previousSpeed = speed;
                    previousDistance = distance;
                }
            }
        }

        /// <summary>
        /// Interpolates the time.
        /// </summary>
        /// <param name="sampleTime">Sample time.</param>
        /// <param name="lastSampleTime">Last sample time.</param>
        /// <param name="currentValue">Current value.</param>
        /// <param name="lastValue">Last value.</param>
        /// <param name="threshold">The threshold to calculate the interpolation to.</param>
        /// <returns>The interpolated time.</returns>
        private static long InterpolateTime(long sampleTime, long lastSampleTime, double currentValue, double lastValue, double threshold)
        {
            // Find the time that the previous value was pretty, when the speed was x
            // Calc time delta and diff values
            double timeDelta = Time.ToSeconds(sampleTime - lastSampleTime);
            double valueDelta = System.Math.Abs(currentValue - lastValue);

            long interpolatedTime;
            if (valueDelta > 0)
            {
                // Based on the proportion of speed, time delta produce an interpolated time
                double thresholdDelta = System.Math.Abs(threshold - lastValue);
                double proportion = thresholdDelta / valueDelta;

                interpolatedTime = lastSampleTime + Time.FromSeconds(proportion * timeDelta);
            }
            else
            {
                // With equal values the crossing point is undefined, so the earlier sample time is
                // used.
                interpolatedTime = lastSampleTime;
            }

            return interpolatedTime;
        }
    }
}
