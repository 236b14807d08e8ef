using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Provides a mechanism for comparing the attributes of two <see cref="Alarm"/> instances that are relevant to their evaluation.
    /// </summary>
    public sealed class AlarmEvaluationEqualityComparer : IEqualityComparer<Alarm>
    {
        private static readonly AlarmEvaluationEqualityComparer s_instance = new AlarmEvaluationEqualityComparer();

        private AlarmEvaluationEqualityComparer()
        {
            // Prevent instantiation other than by using the Instance property
        }

        public bool Equals(Alarm x, Alarm y)
        {
            // Two nulls compare as unequal, so a null alarm is never equal even to itself.
            // Qualifiers are compared in order, so the same qualifiers in a different order make
            // the alarms unequal.
            return ((x != null) && (y != null) && x.Condition.Equals(y.Condition) && (x.IsEnabled == y.IsEnabled) && (x.GuardTime == y.GuardTime) && (x.ReTriggerGuardTime == y.ReTriggerGuardTime) && x.Qualifiers.SequenceEqual(y.Qualifiers));
        }

        public int GetHashCode(Alarm obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Only the qualifier names feed the hash and XOR ignores their order; this stays
            // consistent with Equals as long as qualifiers that are equal by their own Equals have
            // equal names.
            int hashCode = obj.Condition.GetHashCode() ^ obj.IsEnabled.GetHashCode() ^ obj.GuardTime.GetHashCode() ^ obj.ReTriggerGuardTime.GetHashCode();
            // With no qualifiers the hash comes from the condition, enabled flag and guard times
            // alone.
            foreach (string qualifierName in obj.Qualifiers.Select(q => q.Name))
            {
                hashCode ^= qualifierName.GetHashCode();
            }

            return hashCode;
        }

        /// <summary>
        /// Gets the sole instance of the <see cref="AlarmEvaluationEqualityComparer"/> class.
        /// </summary>
        public static AlarmEvaluationEqualityComparer Instance
        {
            get
            {
                return s_instance;
            }
        }
    }
}
