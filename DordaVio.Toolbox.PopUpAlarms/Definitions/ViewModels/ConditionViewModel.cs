/*
 * Base for nodes in a qualifier's condition tree. It holds the owning definitions view model, the
 * parent group, the model condition, a header brush that starts as DarkSeaGreen and that
 * subclasses may replace, and two deletion flags that change only through SetDeletionFlags.
 */
using System;
using System.Windows.Media;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
    public abstract class ConditionViewModel : ViewModelBase
    {
        protected internal ConditionViewModel(AlarmDefinitionsViewModel definitions, GroupConditionViewModel parent,
            Condition condition)
            : base(condition)
        {
            Definitions = definitions;
            ParentGroupCondition = parent;
            HeaderBrush = Brushes.DarkSeaGreen;
            Condition = condition;
        }

        public AlarmDefinitionsViewModel Definitions { get; private set; }

        public GroupConditionViewModel ParentGroupCondition { get; private set; }

        public Condition Condition { get; private set; }

        public Brush HeaderBrush { get; protected set; }

        public Boolean FlaggedForDeletion { get; private set; }

        public Boolean ChildrenFlaggedForDeletion { get; private set; }

        /// <summary>
        /// Both notifications are raised on every call, even when the values are unchanged.
        /// </summary>
        internal virtual void SetDeletionFlags(Boolean isFlagged, Boolean childrenAreFlagged)
        {
            FlaggedForDeletion = isFlagged;
            ChildrenFlaggedForDeletion = childrenAreFlagged;
            OnPropertyChanged("FlaggedForDeletion");
            OnPropertyChanged("ChildrenFlaggedForDeletion");
        }
    }
}
