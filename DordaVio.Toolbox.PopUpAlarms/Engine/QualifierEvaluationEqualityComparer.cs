using System;
using System.Collections.Generic;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Provides a mechanism for comparing the attributes of two <see cref="Qualifier"/> instances that are relevant to their evaluation.
    /// </summary>
    public sealed class QualifierEvaluationEqualityComparer : IEqualityComparer<Qualifier>
    {
        private static readonly QualifierEvaluationEqualityComparer s_instance = new QualifierEvaluationEqualityComparer();

        private QualifierEvaluationEqualityComparer()
        {
            // Prevent instantiation other than by using the Instance property
        }

        public bool Equals(Qualifier x, Qualifier y)
        {
            // Only the condition matters for evaluation, so qualifiers that differ in other
            // properties, such as Name, still compare equal. A null on either side is never equal.
            return ((x != null) && (y != null) && x.Condition.Equals(y.Condition));
        }

        public int GetHashCode(Qualifier obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            // Hashing the condition alone matches Equals, so qualifiers that are equal always give
            // equal hashes.
            return obj.Condition.GetHashCode();
        }

        /// <summary>
        /// Gets the sole instance of the <see cref="QualifierEvaluationEqualityComparer"/> class.
        /// </summary>
        public static QualifierEvaluationEqualityComparer Instance
        {
            get
            {
                return s_instance;
            }
        }
    }
}
