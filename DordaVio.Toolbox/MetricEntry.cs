using System;
using System.Collections.Generic;
using System.Reflection;
using DordaVio.DataAnalysis;

namespace DordaVio.Toolbox
{
    /// <summary>
    /// A single entry - keeps a handle to something that is able to produce an IMathMetric
    /// </summary>
    internal struct MetricEntry
    {
        /// <summary>
        /// Only one way of making a metric is set per entry, chosen by the constructor used; the
        /// other fields stay null.
        /// </summary>
        public readonly Type MetricType;
        public readonly MetricInfoAttribute MetricInfo;
        public readonly Type GroupType;
        public readonly FieldInfo GroupField;
        public readonly MethodInfo MethodInfo;
        /// <summary>
        /// Shared by all entries between StartCreation and EndCreation, so groups are reused across
        /// one creation pass.
        /// </summary>
        private static List<MathMetricGroup> s_groups;

        public MetricEntry(Type type, MetricInfoAttribute metricAttribute)
        {
            MetricType = type;
            MetricInfo = metricAttribute;
            GroupType = null;
            GroupField = null;
            MethodInfo = null;
        }

        public MetricEntry(Type groupType, FieldInfo groupField, MetricInfoAttribute metricAttribute)
        {
            GroupType = groupType;
            GroupField = groupField;
            MetricInfo = metricAttribute;
            MetricType = null;
            MethodInfo = null;
        }

        public MetricEntry(MethodInfo methodInfo, MetricInfoAttribute metricAttribute)
        {
            MetricInfo = metricAttribute;
            MethodInfo = methodInfo;
            MetricType = null;
            GroupType = null;
            GroupField = null;
        }

        public static void StartCreation()
        {
            // Opens a pass in which each group type is built at most once and then reused.
            s_groups = new List<MathMetricGroup>();
        }

        public static void EndCreation()
        {
            // Ends the pass; groups made after this are not cached, so each request builds a new
            // one.
            s_groups = null;
        }

        /// <summary>
        /// Creates an instance of an IMathMetric using this entry to resolve references
        /// </summary>
        /// <param name="dataSelection">Data Selection of interest when creating metrics</param>
        /// <returns>A valid metric to use</returns>
        public MathMetric CreateInstance(DataSelection dataSelection)
        {
            MathMetric result = null;

            if (MetricType != null)
            {
                // simple construction of an IMathMetric object
                // prefer the constructor - as this is a true constructor for the object
                ConstructorInfo constructorInfo = MetricType.GetConstructor(new 
                    Type[] {});

                // Types without a public parameterless constructor give null, not an exception.
                if (constructorInfo != null)
                {
                    // we can attempt to construct this using the default constructor
                    try
                    {
                        // Reflection and constructor failures are swallowed and leave the result
                        // null.
                        result = (MathMetric) constructorInfo.Invoke(new Object[] {});
                    }
                    catch (TargetException)
                    {
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (TargetInvocationException)
                    {
                    }
                    catch (TargetParameterCountException)
                    {
                    }
                    catch (MethodAccessException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    // Only a metric that was actually built gets its data selection.
                    if (result != null)
                    {
                        // initialise the underlying metric
                        result.Initialise(dataSelection);
                    }
                }
            }
            else if (GroupType != null)
            {
                // The group found or made serves as the instance from which the field's metric is
                // read.
                MathMetricGroup group = GetGroup(GroupType, dataSelection);
                if (group != null)
                {
                    // The field is read from the group instance, so the metric returned belongs to
                    // that shared group.
                    result = (MathMetric) GroupField.GetValue(group);
                }
            }
            else if(MethodInfo != null)
            {
                // conversion - operates on a simple scalar, giving back a simple
                //  scalar too - we need to wrap it up
                result = new MathMetric(MetricInfo);

                Scalar providerResult = null;
                try
                {
                    // invoke the method
                    providerResult = (Scalar) MethodInfo.Invoke(null, new Object[] {});

                    // set it's data selection
                    providerResult.DataSelection = dataSelection;
                }
                catch (TargetException)
                {
                }
                catch (ArgumentException)
                {
                }
                catch (TargetInvocationException)
                {
                }
                catch (TargetParameterCountException)
                {
                }
                catch (MethodAccessException)
                {
                }
                catch (InvalidOperationException)
                {
                }

                // push this data into the math metric
                result.Initialise(providerResult);
            }

            // Null when the type could not be built or the group could not be found or made.
            return result;
        }

        /// <summary>
        /// Creates an instance of an IMathMetricGroup
        /// or gets one if it has already been created for this data selection
        /// normally we require all MathMetricGroup's to be unique per data selection
        /// </summary>
        /// <param name="groupType">Type we'd like to instantiate</param>
        /// <param name="dataSelection">Data Selection of interest when creating groups</param>
        /// <returns>A valid instance of a math metric group - of type groupType</returns>
        private static MathMetricGroup GetGroup(Type groupType, DataSelection dataSelection)
        {
            MathMetricGroup result = null;

            // we attempt to identify an existing instance of this group type already created
            if (s_groups != null)
            {
                // The first cached group that is an instance of the requested type wins, derived
                // types included.
                foreach (MathMetricGroup existingGroup in s_groups)
                {
                    // get the type of the object... whilst respecting base type declarations
                    // though these should be rare.  I don't think I expect that people should
                    // derive from math metric group, as it is serializable and actually would
                    // only exist for grouping
                    if (groupType.IsInstanceOfType(existingGroup))
                    {
                        result = existingGroup;
                        break;
                    }
                }
            }

            // if we can't find one then create one using this datatype
            if (result == null)
            {
                // prefer the constructor - as this is a full constructor for the object
                ConstructorInfo constructorInfo = groupType.GetConstructor(new
                    Type[] { });

                if (constructorInfo != null)
                {
                    // we can attempt to construct this using the default constructor
                    try
                    {
                        // Construction failures are swallowed and give null, which the caller
                        // skips.
                        result = (MathMetricGroup)constructorInfo.Invoke(new Object[] { });
                    }
                    catch (TargetException)
                    {
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (TargetInvocationException)
                    {
                    }
                    catch (TargetParameterCountException)
                    {
                    }
                    catch (MethodAccessException)
                    {
                    }
                    catch (InvalidOperationException)
                    {
                    }
                    if (result != null)
                    {
                        // initialise the underlying group
                        result.Initialise();
                        // take a copy to reuse for other data selections that are compatible
                        if (s_groups != null)
                        {
                            // Caching happens only inside a creation pass; outside one each call
                            // makes a new group.
                            s_groups.Add(result);
                        }
                    }
                }
            }

            return result;
        }
    }
}
