/*
 * Condition node for one comparison. Its Comparison child view model matches
 * ComparisonCondition.ComparisonType, either a BitFieldComparisonViewModel or a
 * ChannelComparisonViewModel. It is rebuilt whenever ComparisonTypeChanged fires, and the old
 * child is disposed first. Disposal detaches that handler and disposes the current child.
 */
using System;
using DordaVio.Toolbox.Controls.Utility;
using UnexpectedEnumValueException = DordaVio.UnexpectedEnumValueException;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
    public sealed class ComparisonConditionViewModel : ConditionViewModel
    {
        /// <summary>
        /// Stored so that every rebuilt child receives the same flag.
        /// </summary>
        private readonly Boolean m_showResultView;

        internal ComparisonConditionViewModel(AlarmDefinitionsViewModel definitions, GroupConditionViewModel parent,
            ComparisonCondition condition, Boolean showResultView)
            : base(definitions, parent, condition)
        {
            ComparisonCondition = condition;
            ComparisonCondition.ComparisonTypeChanged += ComparisonCondition_ComparisonTypeChanged;
            m_showResultView = showResultView;
            CreateComparisonViewModel();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ComparisonCondition.ComparisonTypeChanged -= ComparisonCondition_ComparisonTypeChanged;
                if (Comparison != null)
                {
                    Comparison.Dispose();
                    Comparison = null;
                }
            }
            base.Dispose(disposing);
        }

        public ComparisonCondition ComparisonCondition { get; private set; }

        public ViewModelBase Comparison { get; private set; }

        public Boolean SupportsDelays { get; private set; }

        private void ComparisonCondition_ComparisonTypeChanged(object sender, EventArgs e)
        {
            CreateComparisonViewModel();
        }

        private void CreateComparisonViewModel()
        {
            // Disposing the old child first releases that child's subscriptions to the previous
            // comparison model.
            if (Comparison != null)
            {
                Comparison.Dispose();
                Comparison = null;
            }
            switch (ComparisonCondition.ComparisonType)
            {
                case ComparisonType.BitFieldComparison:
                    // The cast assumes ComparisonCondition.Comparison already holds the object for
                    // the new type; a mismatch throws InvalidCastException.
                    Comparison = new BitFieldComparisonViewModel(this,
                        (BitFieldComparison) ComparisonCondition.Comparison, m_showResultView);
                    break;

                case ComparisonType.ChannelComparison:
                    Comparison = new ChannelComparisonViewModel((ChannelComparison) ComparisonCondition.Comparison,
                        m_showResultView);
                    break;

                default:
                    // Any other type value throws, leaving Comparison null because the old child
                    // was already cleared.
                    throw new UnexpectedEnumValueException("ComparisonType", (Int32) ComparisonCondition.ComparisonType,
                        typeof (ComparisonType));
            }
            // Raised after every successful rebuild, including the first one in the constructor.
            OnPropertyChanged("Comparison");
        }
    }
}
