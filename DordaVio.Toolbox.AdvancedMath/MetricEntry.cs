/*
 * Describes one metric that can be built on demand in one of three ways, chosen by which
 * constructor made the entry: from a metric type with a parameterless constructor, from a field of
 * a metric group, or from a static method returning a Scalar. CreateInstance picks the way by
 * checking the type, then the group, then the method. Group-backed entries share group objects
 * through a static list that exists only between StartCreation and EndCreation. The reflection
 * exceptions listed in each try are caught, leaving the metric or group null instead of
 * propagating.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox.AdvancedMath
{
    internal struct MetricEntry
    {
        public readonly Type MetricType;
        public readonly MetricInfoAttribute MetricInfo;
        public readonly MetricDisplayPropertiesAttribute MetricDisplayProperties;
        public readonly MetricValidRangeAttribute MetricValidRange;
        public readonly Type GroupType;
        public readonly FieldInfo GroupField;
        public readonly MethodInfo MethodInfo;

        /// <summary>
        /// Shared by all entries; holds the groups built during one creation pass so that each
        /// group type is constructed and initialised at most once per pass.
        /// </summary>
        private static List<MathMetricGroup> m_groups;

        /// <summary>
        /// Entry built from a concrete metric type; the group and method fields are left null so
        /// CreateInstance takes its first branch.
        /// </summary>
        public MetricEntry(Type type, MetricInfoAttribute metricInfo, MetricDisplayPropertiesAttribute metricDisplayProperties,
            MetricValidRangeAttribute metricValidRange)
        {
            MetricType = type;
            MetricInfo = metricInfo;
            MetricDisplayProperties = metricDisplayProperties;
            MetricValidRange = metricValidRange;
            GroupType = null;
            GroupField = null;
            MethodInfo = null;
        }

        /// <summary>
        /// Entry for a metric held in a field of a group; MetricType stays null so CreateInstance
        /// reads the field from the shared group.
        /// </summary>
        public MetricEntry(Type groupType, FieldInfo groupField, MetricInfoAttribute metricInfo, MetricDisplayPropertiesAttribute metricDisplayProperties, 
            MetricValidRangeAttribute metricValidRange)
        {
            GroupType = groupType;
            GroupField = groupField;
            MetricInfo = metricInfo;
            MetricDisplayProperties = metricDisplayProperties;
            MetricValidRange = metricValidRange;
            MetricType = null;
            MethodInfo = null;
        }

        /// <summary>
        /// Entry for a static method with no parameters that returns a Scalar; the metric is built
        /// from MetricInfo and wraps that scalar.
        /// </summary>
        public MetricEntry(MethodInfo methodInfo, MetricInfoAttribute metricInfo, MetricDisplayPropertiesAttribute metricDisplayProperties, 
            MetricValidRangeAttribute metricValidRange)
        {
            MetricInfo = metricInfo;
            MethodInfo = methodInfo;
            MetricDisplayProperties = metricDisplayProperties;
            MetricValidRange = metricValidRange;
            MetricType = null;
            GroupType = null;
            GroupField = null;
        }

        /// <summary>
        /// Must be called before creating any group-backed metric, because GetGroup walks this list
        /// without checking it for null.
        /// </summary>
        public static void StartCreation()
        {
            m_groups = new List<MathMetricGroup>();
        }

        public static void EndCreation()
        {
            // Releases the cached groups, so the next pass after another StartCreation builds
            // fresh ones.
            m_groups = null;
        }

        public MathMetric CreateInstance(DataSelection dataSelection)
        {
            MathMetric metric = null;
            if (MetricType != null)
            {
                ConstructorInfo constructor = MetricType.GetConstructor(new Type[0]);
                if (constructor != null)
                {
                    try
                    {
                        // If the constructor throws one of the exceptions caught below, metric
                        // stays null, Initialise is skipped and null is returned.
                        metric = (MathMetric)constructor.Invoke(new object[0]);
                    }
                    catch (TargetException) { }
                    catch (ArgumentException) { }
                    catch (TargetInvocationException) { }
                    catch (TargetParameterCountException) { }
                    catch (MethodAccessException) { }
                    catch (InvalidOperationException) { }

                    if (metric != null)
                    {
                        metric.Initialise(dataSelection);
                    }
                }
            }
            else if (GroupType != null)
            {
                MathMetricGroup group = GetGroup(GroupType, dataSelection);
                if (group != null)
                {
                    // The field is read from the shared group instance, so entries of one group
                    // return metrics held by the same group object.
                    metric = (MathMetric)GroupField.GetValue(group);
                }
            }
            else if (MethodInfo != null)
            {
                metric = new MathMetric(MetricInfo);
                Scalar scalar = null;
                try
                {
                    // The method is invoked as static with no arguments, and its scalar is tied to
                    // the data selection before being wrapped.
                    scalar = (Scalar)MethodInfo.Invoke(null, new object[0]);
                    scalar.DataSelection = dataSelection;
                }
                catch (TargetException) { }
                catch (ArgumentException) { }
                catch (TargetInvocationException) { }
                catch (TargetParameterCountException) { }
                catch (MethodAccessException) { }
                catch (InvalidOperationException) { }

                // If the invocation throws one of the caught exceptions, the metric is still
                // returned but initialised with a null scalar.
                metric.Initialise(scalar);
            }

            return metric;
        }

        private static MathMetricGroup GetGroup(Type groupType, DataSelection dataSelection)
        {
            MathMetricGroup group = null;

            foreach (MathMetricGroup mathGroup in m_groups)
            {
                // IsInstanceOfType also matches a cached group of a derived type, so the first
                // compatible group in the list is reused.
                if (groupType.IsInstanceOfType(mathGroup))
                {
                    group = mathGroup;
                    break;
                }
            }

            // Only when no cached group matches is a new one constructed, initialised once and
            // added to the list for later entries.
            if (group == null)
            {
                ConstructorInfo constructor = groupType.GetConstructor(new Type[0]);
                if (constructor != null)
                {
                    try
                    {
                        group = (MathMetricGroup)constructor.Invoke(new object[0]);
                    }
                    catch (TargetException) { }
                    catch (ArgumentException) { }
                    catch (TargetInvocationException) { }
                    catch (TargetParameterCountException) { }
                    catch (MethodAccessException) { }
                    catch (InvalidOperationException) { }

                    if (group != null)
                    {
                        group.Initialise();

                        if (m_groups != null)
                        {
                            m_groups.Add(group);
                        }
                    }
                }
            }

            return group;
        }
    }
}
