/*
 * Extra row shown after a group's children; it takes the parent group's header brush and never
 * reports a deletion flag. Because that brush depends on the group type, the row re-raises
 * HeaderBrush whenever the group's GroupTypeChanged fires.
 */
using System;
using System.Windows.Media;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
    internal sealed class AddConditionViewModel : NotifyPropertyChangedBase
    {
        public AddConditionViewModel(GroupConditionViewModel group)
        {
            ParentGroupCondition = group;
            ParentGroupCondition.Group.GroupTypeChanged += ParentGroupCondition_Group_GroupTypeChanged;
        }

        public GroupConditionViewModel ParentGroupCondition { get; private set; }

        public Brush HeaderBrush
        {
            get { return ParentGroupCondition.HeaderBrush; }
        }

        /// <summary>
        /// Always false here, matching the flag names that real condition rows expose.
        /// </summary>
        public static Boolean FlaggedForDeletion
        {
            get { return false; }
        }

        public static Boolean ChildrenFlaggedForDeletion
        {
            get { return false; }
        }

        private void ParentGroupCondition_Group_GroupTypeChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("HeaderBrush");
        }
    }
}
