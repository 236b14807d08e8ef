/*
 * Finds where a straight line between two latitude and longitude positions crosses a track, and
 * keeps the result only when that crossing is unique. CalculateIntersection hands each consecutive
 * pair of points in every segment to LineIntersectsTrack. That method solves a two-segment
 * intersection in metres and returns how far along the pair the crossing lies. The first hit
 * becomes a new point through CreateCrossingPoint, which interpolates position with wraparound,
 * and heading and distance only when both ends carry them. A second hit anywhere discards the
 * result, so the caller gets null for zero or several crossings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Linq;

namespace Qualefen.Toolbox.Tracks
{
    public sealed class TrackIntersectionPoint : TrackPoint
    {
        // Construction

        TrackIntersectionPoint(TrackSegment segment, int indexOfPointBeforeIntersectionInSegment)
        {
            Segment = segment;
            IndexOfPointBeforeIntersectionInSegment = indexOfPointBeforeIntersectionInSegment;
        }

        // Properties

        public TrackSegment Segment                             { get; private set; }
        /// <summary>
        /// Index in Segment.Points of the point just before the crossing; the crossing lies between
        /// it and the following point.
        /// </summary>
        public int          IndexOfPointBeforeIntersectionInSegment { get; private set; }

        // Methods

        public static TrackIntersectionPoint CalculateIntersection(
            IEnumerable<TrackSegment> segments,
            double leftLatitude,
            double leftLongitude,
            double rightLatitude,
            double rightLongitude)
        {
            var leftPoint  = new TrackPoint { Latitude = leftLatitude, Longitude = leftLongitude };
            var rightPoint = new TrackPoint { Latitude = rightLatitude, Longitude = rightLongitude };

            var intersection = default(TrackIntersectionPoint);

            foreach (var segment in segments)
            {
                var previousPoint          = default(TrackPoint);
                // Starts at -1 and is incremented after each point, so while a pair is tested it
                // equals the index of previousPoint; for points 0 and 1 it is 0.
                var indexOfPreviousInTrack = -1;
                bool foundMultipleIntersection = false;

                foreach (var nextPoint in segment.Points)
                {
                    var fraction = default(double);

                    // The first point of a segment only sets previousPoint, so pairs never span
                    // two segments.
                    if (previousPoint != null && LineIntersectsTrack(leftPoint, rightPoint, previousPoint, nextPoint, out fraction))
                    {
                        if (intersection == null)
                        {
                            intersection = CreateCrossingPoint(segment, indexOfPreviousInTrack, previousPoint, nextPoint, fraction);
                        }
                        else
                        {
                            // intersection is shared across segments, so a second crossing in any
                            // segment clears it, and the flag also stops the outer loop.
                            intersection = null;
                            foundMultipleIntersection = true;
                            break;
                        }
                    }

                    previousPoint = nextPoint;
                    ++indexOfPreviousInTrack;
                }

                if (foundMultipleIntersection)
                {
                    break;
                }
            }

            return intersection;
        }

        // Implementation

        static bool LineIntersectsTrack(TrackPoint left, TrackPoint right, TrackPoint previous, TrackPoint next, out double fraction)
        {
            bool retval = false;
            fraction = 0.0;

            // Convert GPS locations into a local co-ordinate system of metres

            var leftVector  = left.GetRelativePoint(previous);
            // Each vector comes from GetRelativePoint called on that point with previous as the
            // argument, while previous itself is fixed at the origin.
            var rightVector = right.GetRelativePoint(previous);

            var previousVector = new Point(0.0, 0.0);
            var nextVector  = next.GetRelativePoint(previous);

            // Calcaulte the ratios of the intersections relative to the distance between each point

            double d = ((nextVector.Y - previousVector.Y)*(rightVector.X - leftVector.X) -
                        (nextVector.X - previousVector.X)*(rightVector.Y - leftVector.Y));

            // n_a over d gives the position along left to right and n_b over d the position along
            // previous to next, each 0 at the start and 1 at the end. For previous (0,0), next
            // (10,0), left (5,-5) and right (5,5), d is -100 and n_a and n_b are -50, so both
            // positions are 0.5.
            double n_a = ((nextVector.X - previousVector.X)*(leftVector.Y - previousVector.Y) -
                          (nextVector.Y - previousVector.Y) * (leftVector.X - previousVector.X));

            double n_b = ((rightVector.X - leftVector.X)*(leftVector.Y - previousVector.Y) -
                          (rightVector.Y - leftVector.Y) * (leftVector.X - previousVector.X));

            // Results

            if (Math.Abs(d) < Double.Epsilon)
            {
                // Double.Epsilon is the smallest positive double, so this tests for a zero
                // denominator; collinear lines report the midpoint of the pair.
                if (Math.Abs(n_a) < Double.Epsilon && Math.Abs(n_b) < Double.Epsilon)
                {
                    // The two lines overlap in a way we don't handle
                    fraction = 0.5;
                    retval   = true;
                }
                else
                {
                    // The two lines are parallel
                    fraction = 0.0;
                    retval   = false;
                }
            }
            else
            {
                // The normal intersection
                double ua = n_a / d;
                double ub = n_b / d;

                // Touching an end of either segment counts as a crossing; only ub, the position
                // along the track pair, is returned.
                if (ua < 0.0 || ua > 1.0 || ub < 0.0 || ub > 1.0)
                {
                    // No intersection
                    fraction = 0.0;
                    retval   = false;
                }
                else
                {
                    // There is an intersection
                    fraction = ub;
                    retval   = true;
                }
            }

            return retval;
        }

        static TrackIntersectionPoint CreateCrossingPoint(
          TrackSegment segment, 
          int indexOfPreviousPoint, 
          TrackPoint previousPoint, 
          TrackPoint nextPoint, 
          double fraction)
        {
            // Name and Altitude are left unset on the new point.
            return new TrackIntersectionPoint(segment, indexOfPreviousPoint)
            {
                Latitude  = InterpolateAngle(previousPoint.Latitude, nextPoint.Latitude, fraction, s_minLatitude, s_maxLatitude),
                Longitude = InterpolateAngle(previousPoint.Longitude, nextPoint.Longitude, fraction, s_minLongitude, s_maxLongitude),
                Heading   = InterpolateHeading(previousPoint.Heading, nextPoint.Heading, fraction),
                Distance  = InterpolateDistance(previousPoint.Distance, nextPoint.Distance, fraction)
            };
        }

        static double InterpolateAngle(double previous, double next, double fraction, double min, double max)
        {
            double value;
            double diff = max - min;
            
            // Both ends are first brought into the interval above min up to max, so longitude -190
            // becomes 170 and heading 0 becomes 360.
            while (previous <= min)
            {
                previous += diff;
            }

            while (previous > max)
            {
                previous -= diff;   
            }

            while (next <= min)
            {
                next += diff;
            }

            while (next > max)
            {
                next -= diff;   
            }

            // A gap above half the range means the short way crosses the seam, so the larger end
            // is moved down by the range. For longitude 170 to -170 at 0.5, previous becomes -190,
            // value is -180, and the check below lifts it to 180.
            if (Math.Abs(previous - next) > diff / 2)
            {
                // Deal with the wraparound

                if (previous < next)
                {
                    next -= diff;
                }
                else
                {
                    previous -= diff;
                }

                value = previous + (next - previous) * fraction;

                // For heading, min is 0, so 0 is kept and only negatives are lifted: 350 to 10 at
                // 0.25 gives -5 and then 355.
                if (min == 0.0)
                {
                    if (value < min)
                    {
	                    value += diff;
	                }
	            }
	            else if (value <= min)
	            {
	                value += diff;
	            }
            }
            else
            {
                value = previous + (next - previous) * fraction;
            }
            
            return value;
        }

        static double? InterpolateHeading(double? last, double? next, double fraction)
        {
            // Without a heading at both ends the crossing gets no heading.
            double? value = null;

            if (last.HasValue && next.HasValue)
            {
                value = InterpolateAngle(last.Value, next.Value, fraction, s_minHeading, s_maxHeading);
            }

            return value;
        }

        static double? InterpolateDistance(double? last, double? next, double fraction)
        {
            double? value = null;

            if (last.HasValue && next.HasValue)
            {
                // Plain linear interpolation with no wraparound, so 100 and 200 at 0.3 give 130;
                // the result is null if either end lacks a distance.
                value = last.Value + (next.Value - last.Value) * fraction;
            }

            return value;
        }

        // Constants

        const double s_minLatitude  =  -90.0;
        const double s_maxLatitude  =   90.0;
        const double s_minLongitude = -180.0;
        const double s_maxLongitude =  180.0;
        const double s_minHeading   =    0.0;
        const double s_maxHeading   =  360.0;
    }
}
