using System;
using System.Collections.Generic;
using System.Linq;
using DordaVio.Toolbox.PopUpAlarms.Definitions;

namespace DordaVio.Toolbox.PopUpAlarms.Engine
{
    /// <summary>
    /// Evaluates group conditions.
    /// </summary>
    internal sealed class GroupConditionEvaluator
         : ConditionEvaluator
    {
        /// <summary>
        /// Chosen once at construction; changing the group type means building a new evaluator.
        /// </summary>
        private readonly GroupConditionType m_conditionType;
        private readonly List<ConditionEvaluator> m_children = new List<ConditionEvaluator>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GroupConditionEvaluator"/> class.
        /// </summary>
        /// <param name="outing">The parent <see cref="AlarmOuting"/>.</param>
        /// <param name="condition">The condition.</param>
        /// <exception cref="ArgumentNullException">
        /// outing
        /// or
        /// condition
        /// </exception>
        /// <exception cref="UnexpectedEnumValueException">
        /// condition.ConditionType
        /// or
        /// comparison.ComparisonType
        /// </exception>
        public GroupConditionEvaluator(AlarmOuting outing, DordaVio.Toolbox.PopUpAlarms.Definitions.GroupCondition condition)
        {
            if (outing == null)
            {
                throw new ArgumentNullException("outing");
            }
            if (condition == null)
            {
                throw new ArgumentNullException("condition");
            }
            m_conditionType = condition.GroupType;
            // Children are built recursively, so nested groups become a tree of evaluators owned
            // by this one.
            foreach (var child in condition.Conditions)
            {
                ConditionEvaluator childEvaluator;
                switch (child.ConditionType)
                {
                    case ConditionType.Group:
                        childEvaluator = new GroupConditionEvaluator(outing, (GroupCondition)child);
                        break;
                    case ConditionType.Comparison:
                        var comparison = (ComparisonCondition)child;
                        switch (comparison.ComparisonType)
                        {
                            case ComparisonType.BitFieldComparison:
                                childEvaluator = new BitFieldComparisonEvaluator(outing, (BitFieldComparison)comparison.Comparison);
                                break;
                            case ComparisonType.ChannelComparison:
                                childEvaluator = new ChannelComparisonEvaluator(outing, (ChannelComparison)comparison.Comparison);
                                break;
                            default:
                                throw new UnexpectedEnumValueException("ComparisonType", (int)comparison.ComparisonType, typeof(ComparisonType));
                        }
                        break;
                    default:
                        throw new UnexpectedEnumValueException("ConditionType", (int)child.ConditionType, typeof(ConditionType));
                }
                // Children evaluate in their own constructors before this handler is attached,
                // which is why Evaluate runs once at the end.
                childEvaluator.IsMetChanged += new System.EventHandler(childEvaluator_IsMetChanged);
                m_children.Add(childEvaluator);
            }
            // An empty group evaluates to met for All and not met for Any, following
            // Enumerable.All and Any.
            Evaluate();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (var child in m_children)
                {
                    // Each child is unsubscribed before it is disposed so no stray notification
                    // arrives during teardown.
                    child.IsMetChanged -= new System.EventHandler(childEvaluator_IsMetChanged);
                    child.Dispose();
                }
                m_children.Clear();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Evaluates the child conditions.
        /// </summary>
        /// <exception cref="UnexpectedEnumValueException">m_conditionType</exception>
        private void Evaluate()
        {
            switch (m_conditionType)
            {
                case GroupConditionType.All :
                    // Re-evaluated over every child on each change, so cost grows with the number
                    // of children per notification.
                    IsMet = m_children.All(child => child.IsMet);
                    break;
                case GroupConditionType.Any :
                    IsMet = m_children.Any(child => child.IsMet);
                    break;
                default :
                    throw new UnexpectedEnumValueException("m_conditionType", (int)m_conditionType, typeof(GroupConditionType));
            }
        }

        /// <summary>
        /// Handles the IsMetChanged event of a child <see cref="ConditionEvaluator"/> instance.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void childEvaluator_IsMetChanged(object sender, EventArgs e)
        {
            Evaluate();
        }
   }
}
