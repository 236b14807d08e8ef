/*
 * Edits a qualifier's condition tree, made of one root group with nested groups and leaf
 * conditions, and shows it as a matching tree of condition view models. The commands remove,
 * reparent and reorder conditions by changing the model's Conditions lists directly. Whether each
 * command can run comes from cached flags, which UpdateCanExecuteCommands recomputes for the
 * selected item. After a change, Select looks up the view model for the affected model condition,
 * raises RequestSelection and remembers it as DefaultSelection. A move across a group boundary
 * removes the condition and inserts a clone of it.
 */
namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Controls;
    
    using Qualefen.UI;

    using DordaVio.Toolbox.Controls.Definitions.ViewModels;

    public class QualifierViewModel : DefinitionViewModel
    {
        /// <summary>
        /// Set only by Select; null means DefaultSelection falls back to the root group.
        /// </summary>
        private ConditionViewModel m_defaultSelection;

        private bool m_moveConditionUpCommandEnabled;
        private bool m_moveConditionDownCommandEnabled;
        private bool m_removeGroupAndChildrenCommandEnabled;
        private bool m_removeGroupAndReparentChildrenCommandEnabled;
        private bool m_removeConditionEnabled;
        private bool m_showGroupDeleteButtonEnabled;
        private bool m_groupWithChildrenSelected;
        private bool m_deleteButtonVisible;
        private bool m_deleteGroupButtonsVisible;

        public QualifierViewModel(AlarmDefinitionsViewModel definitions, Qualifier qualifier)
            : base(qualifier)
        {
            Definitions = definitions;
            Qualifier = qualifier;
            m_removeConditionEnabled = false;
            m_showGroupDeleteButtonEnabled = false;
            
            // Every CanExecute lambda ignores its argument and only returns a flag from
            // UpdateCanExecuteCommands, so the commands stay disabled until that method first
            // runs.
            RemoveConditionCommand = new SimpleCommand<ConditionViewModel>(RemoveCondition, condition => IsRemoveConditionCommandEnabled(), false);
            ShowGroupDeleteButtonsCommand = new SimpleCommand<GroupConditionViewModel>(ShowGroupDeleteButtons, condition => IsShowGroupDeleteButtonEnabled(), false);
            RemoveGroupAndReparentChildrenCommand = new SimpleCommand<GroupConditionViewModel>(RemoveGroupAndReparentChildren, condition => IsRemoveGroupAndReparentChildrenCommandEnabled(), false);
            RemoveGroupAndChildrenCommand = new SimpleCommand<GroupConditionViewModel>(RemoveGroupAndChildren, condition => IsRemoveGroupAndChildrenCommandEnabled(), false);
            MoveConditionUpCommand = new SimpleCommand<ConditionViewModel>(MoveConditionUp, condition => IsMoveConditionUpCommandEnabled(), false);
            MoveConditionDownCommand = new SimpleCommand<ConditionViewModel>(MoveConditionDown, condition => IsMoveConditionDownCommandEnabled(), false);

            // The tree always has exactly one root, a group view model with no parent. Several
            // methods depend on this: Dispose uses Single, and the move logic treats the
            // parent-less group as the root.
            Conditions = new[] { new GroupConditionViewModel(definitions, this, null, qualifier.Condition) };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the root is disposed here; its own descendants are left to it.
                Conditions.Single().Dispose();
            }
            
            base.Dispose(disposing);
        }

        public AlarmDefinitionsViewModel Definitions
        {
            get;
            private set;
        }

        public Qualifier Qualifier
        {
            get;
            private set;
        }

        public IEnumerable<ConditionViewModel> Conditions
        {
            get;
            private set;
        }

        public SimpleCommand<ConditionViewModel> RemoveConditionCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Top-level group: its children are cleared but the group stays. Any other group or leaf:
        /// its model condition is removed from its parent group's list. A leaf with no parent is
        /// left untouched.
        /// </summary>
        private void RemoveCondition(ConditionViewModel condition)
        {
            var groupCondition = condition as GroupConditionViewModel;
            if (groupCondition != null)
            {
                // NB: Removing the top level group
                if (condition.ParentGroupCondition == null)
                {
                    groupCondition.Group.Conditions.Clear();
                }
                else
                {
                    groupCondition.ParentGroupCondition.Group.Conditions.Remove(groupCondition.Condition);
                }
            }
            else if (condition.ParentGroupCondition != null)
            {
                condition.ParentGroupCondition.Group.Conditions.Remove(condition.Condition);
            }
        }

        public SimpleCommand<GroupConditionViewModel> ShowGroupDeleteButtonsCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Only turns on the visibility flag; the group argument is ignored, and the view resets
        /// the flag through the public setter.
        /// </summary>
        private void ShowGroupDeleteButtons(GroupConditionViewModel groupViewModel)
        {
            DeleteGroupButtonsVisible = true;
        }

        public SimpleCommand<GroupConditionViewModel> RemoveGroupAndReparentChildrenCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// The children are put in the group's old place in their original order. Example: parent
        /// [A, G(x, y), B], where groupIndex is 1. Removing G leaves [A, B]. The reversed clones
        /// [y, x] are each inserted at 1, giving [A, y, B] and then [A, x, y, B].
        /// </summary>
        private void RemoveGroupAndReparentChildren(GroupConditionViewModel groupViewModel)
        {
            // NB: It is not possible to remove the top level group. Just do nothing for this operation.
            if (groupViewModel.ParentGroupCondition != null)
            {
                var parentGroup = groupViewModel.ParentGroupCondition.Group;
                var groupIndex = parentGroup.Conditions.IndexOf(groupViewModel.Group);

                // The clones are taken before the group leaves its parent, and only these clones,
                // never the original children, are reinserted.
                var conditions = groupViewModel.Group.Conditions.Select(c => c.Clone()).ToList();

                parentGroup.Conditions.Remove(groupViewModel.Group);

                conditions.Reverse();
                foreach (var condition in conditions)
                {
                    parentGroup.Conditions.Insert(groupIndex, condition);
                }

                // NB: Re-select the first child condition
                Select(conditions.FirstOrDefault());
            }
        }

        public SimpleCommand<GroupConditionViewModel> RemoveGroupAndChildrenCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// On the root, clearing leaves an empty group, so the command flags are refreshed right
        /// away for that now childless selection.
        /// </summary>
        private void RemoveGroupAndChildren(GroupConditionViewModel groupViewModel)
        {
            // NB: If this is the top level group, just clear its conditions
            if (groupViewModel.ParentGroupCondition == null)
            {
                groupViewModel.Group.Conditions.Clear(); 
                UpdateCanExecuteCommands(groupViewModel);
            }
            else
            {
                groupViewModel.ParentGroupCondition.Group.Conditions.Remove(groupViewModel.Condition);
            }
        }

        public SimpleCommand<ConditionViewModel> MoveConditionUpCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// The root never moves. When the parent is the root and the condition is already first,
        /// nothing changes, but Select still runs.
        /// </summary>
        private void MoveConditionUp(ConditionViewModel viewModel)
        {
            if (viewModel != Conditions.First())
            {
                var group = viewModel.ParentGroupCondition;
                if (group != null)
                {
                    var parentGroup = group.Group;
                    var condition = viewModel.Condition;
                    var conditionIndex = parentGroup.Conditions.IndexOf(condition);
                    // Example, parent [a, G, c]: moving c up finds G above it, so c is removed and
                    // a clone is added at the end of G. Moving G up swaps it with a, giving [G, a,
                    // c].
                    if (conditionIndex > 0)
                    {
                        // NB: Swap conditions or move condition into group below
                        var condition2 = parentGroup.Conditions[conditionIndex - 1];
                        var childGroup2 = condition2 as GroupCondition;
                        if (childGroup2 != null)
                        {
                            parentGroup.Conditions.Remove(condition);
                            condition = condition.Clone();
                            childGroup2.Conditions.Add(condition);
                        }
                        else
                        {
                            var tempCondition = parentGroup.Conditions[conditionIndex];
                            var upCondition = parentGroup.Conditions[conditionIndex - 1];

                            parentGroup.Conditions[conditionIndex] = upCondition;
                            parentGroup.Conditions[conditionIndex - 1] = tempCondition;
                        }
                    }
                    else if (group != Conditions.First())
                    {
                        // NB: Move out of the group above
                        parentGroup.Conditions.Remove(condition);
                        condition = condition.Clone();

                        var grandParentGroup = group.ParentGroupCondition.Group;
                        var groupIndex = grandParentGroup.Conditions.IndexOf(group.Condition);
                        grandParentGroup.Conditions.Insert(groupIndex, condition);
                    }

                    // NB: Re-select the viewmodel
                    Select(condition);
                }
            }
        }

        public SimpleCommand<ConditionViewModel> MoveConditionDownCommand
        {
            get;
            private set;
        }
        /// <summary>
        /// Mirror of MoveConditionUp. A following group takes the condition as its first child.
        /// Leaving the last place of a nested group puts the clone right after that group in the
        /// grandparent. At the root's last place, nothing moves.
        /// </summary>
        private void MoveConditionDown(ConditionViewModel viewModel)
        {
            if (viewModel != Conditions.First())
            {
                var group = viewModel.ParentGroupCondition;
                if (group != null)
                {
                    var parentGroup = group.Group;
                    var condition = viewModel.Condition;
                    var conditionIndex = parentGroup.Conditions.IndexOf(viewModel.Condition);
                    if (conditionIndex < parentGroup.Conditions.Count() - 1)
                    {
                        var condition2 = parentGroup.Conditions[conditionIndex + 1];
                        var childGroup2 = condition2 as GroupCondition;
                        if (childGroup2 != null)
                        {
                            parentGroup.Conditions.Remove(condition);
                            condition = condition.Clone();
                            childGroup2.Conditions.Insert(0, condition);
                        }
                        else
                        {
                            var tempCondition = parentGroup.Conditions[conditionIndex];
                            var downCondition = parentGroup.Conditions[conditionIndex + 1];

                            parentGroup.Conditions[conditionIndex] = downCondition;
                            parentGroup.Conditions[conditionIndex + 1] = tempCondition;
                        }
                    }
                    else if (group != Conditions.First())
                    {
                        // NB: Move out of the group below
                        parentGroup.Conditions.Remove(condition);
                        condition = condition.Clone();

                        var grandParentGroup = group.ParentGroupCondition.Group;
                        var groupIndex = grandParentGroup.Conditions.IndexOf(group.Condition);
                        // Example: grandparent [P, Q], with the condition last in P. The clone is
                        // inserted at index 1, giving [P, clone, Q].
                        grandParentGroup.Conditions.Insert(groupIndex + 1, condition);
                    }

                    // NB: Re-select the viewmodel
                    Select(condition);
                }
            }
        }

        /// <summary>
        /// Raised by Select only when a matching view model is found, so the view can move its
        /// selection to the item that was changed.
        /// </summary>
        public event EventHandler<RequestSelectionEventArgs> RequestSelection;
        public ConditionViewModel DefaultSelection
        {
            get 
            { 
                return m_defaultSelection ?? Conditions.FirstOrDefault(); 
            }
        }

        /// <summary>
        /// Passing null, or a condition with no view model yet, clears the remembered selection and
        /// raises no event.
        /// </summary>
        internal void Select(Condition condition)
        {
            ConditionViewModel conditionViewModel = null;
            if (condition != null)
            {
                conditionViewModel = this.FindViewModel(condition, Conditions);
                if (conditionViewModel != null && RequestSelection != null)
                {
                    RequestSelection(this, new RequestSelectionEventArgs(conditionViewModel));
                }
            }

            m_defaultSelection = conditionViewModel;
        }

        /// <summary>
        /// Depth-first, checking each item before its children. The first item whose Condition
        /// equals the argument under == wins.
        /// </summary>
        private ConditionViewModel FindViewModel(Condition condition, IEnumerable<ConditionViewModel> conditions)
        {
            ConditionViewModel conditionViewModel = null;
            foreach (var itemViewModel in conditions)
            {
                if (itemViewModel.Condition == condition)
                {
                    conditionViewModel = itemViewModel;
                    break;
                }

                var groupViewModel = itemViewModel as GroupConditionViewModel;
                if (groupViewModel != null)
                {
                    conditionViewModel = this.FindViewModel(condition, groupViewModel.Conditions.Items);
                    if (conditionViewModel != null)
                    {
                        break;
                    }
                }
            }

            return conditionViewModel;
        }

        /// <summary>
        /// Call this whenever the selection or the root's contents change. A null selectedItem
        /// means nothing is selected.
        /// </summary>
        internal void UpdateCanExecuteCommands(ConditionViewModel selectedItem)
        {
            var groupHavingCondition = selectedItem != null;
            
            var moveUpEnabled = false;
            var moveDownEnabled = false;
            var removeAndReParentEnabled = false;
            
            var groupViewModel = selectedItem as GroupConditionViewModel;
            // NB: The first node in the tree should always be a group condition.
            var topLevelGroupViewModel = (GroupConditionViewModel)Conditions.First();

            // "Group" here means a group with at least one child. An empty group is handled like a
            // leaf in every flag below.
            var selectedItemIsGroup = groupViewModel != null && groupViewModel.Conditions.Items.Any();
            if (selectedItem != null)
            {
                // Cases. No selection: every flag is off except removal. Root with children:
                // removal, showing group delete and remove-group-and-children are on, but moving
                // and reparenting are off. Empty root: only removal is on. Other leaf or empty
                // group: everything is on except reparenting, and the delete button shows. Other
                // group with children: as for a leaf, but reparenting is on and the plain delete
                // button is hidden.
                if (selectedItem != topLevelGroupViewModel)
                {
                    removeAndReParentEnabled = selectedItemIsGroup;
                    // Up and down are checked only against the first and last direct children of
                    // the root, not against an item's place inside a nested group.
                    moveUpEnabled = selectedItem != topLevelGroupViewModel.Conditions.Items.First();
                    moveDownEnabled = selectedItem != topLevelGroupViewModel.Conditions.Items.Last();
                }
                else if (!selectedItemIsGroup)
                {
                    groupHavingCondition = false;
                }
            }
            
            m_removeConditionEnabled = groupHavingCondition || !selectedItemIsGroup;
            // Each flag is written before its RaiseCanExecuteChanged, so the CanExecute call that
            // follows reads the new value.
            RemoveConditionCommand.RaiseCanExecuteChanged();

            m_showGroupDeleteButtonEnabled = groupHavingCondition || selectedItemIsGroup;
            ShowGroupDeleteButtonsCommand.RaiseCanExecuteChanged();

            m_removeGroupAndReparentChildrenCommandEnabled = removeAndReParentEnabled;
            RemoveGroupAndReparentChildrenCommand.RaiseCanExecuteChanged();

            m_removeGroupAndChildrenCommandEnabled = groupHavingCondition || selectedItemIsGroup;
            RemoveGroupAndChildrenCommand.RaiseCanExecuteChanged();

            m_moveConditionUpCommandEnabled = moveUpEnabled;
            MoveConditionUpCommand.RaiseCanExecuteChanged();

            m_moveConditionDownCommandEnabled = moveDownEnabled;
            MoveConditionDownCommand.RaiseCanExecuteChanged();

            DeleteButtonVisible = groupHavingCondition && !selectedItemIsGroup;

            GroupWithChildrenSelected = selectedItemIsGroup;
        }

        /// <summary>
        /// GroupWithChildrenSelected raises PropertyChanged only when the value actually changes;
        /// the two properties below work the same way.
        /// </summary>
        public bool GroupWithChildrenSelected
        {
            get
            {
                return m_groupWithChildrenSelected;
            }
            private set
            {
                if (value != m_groupWithChildrenSelected)
                {
                    m_groupWithChildrenSelected = value;
                    OnPropertyChanged("GroupWithChildrenSelected");
                }
            }
        }

        public bool DeleteGroupButtonsVisible
        {
            get
            {
                return m_deleteGroupButtonsVisible;
            }
            set
            {
                if (value != m_deleteGroupButtonsVisible)
                {
                    m_deleteGroupButtonsVisible = value;
                    OnPropertyChanged("DeleteGroupButtonsVisible");
                }
            }
        }

        public bool DeleteButtonVisible
        {
            get
            {
                return m_deleteButtonVisible;
            }
            set
            {
                if (value != m_deleteButtonVisible)
                {
                    m_deleteButtonVisible = value;
                    OnPropertyChanged("DeleteButtonVisible");
                }
            }
        }

        private bool IsShowGroupDeleteButtonEnabled()
        {
            return m_showGroupDeleteButtonEnabled;
        }

        private bool IsRemoveConditionCommandEnabled()
        {
            return m_removeConditionEnabled;
        }

        private bool IsRemoveGroupAndReparentChildrenCommandEnabled()
        {
            return m_removeGroupAndReparentChildrenCommandEnabled;
        }

        private bool IsRemoveGroupAndChildrenCommandEnabled()
        {
            return m_removeGroupAndChildrenCommandEnabled;
        }

        private bool IsMoveConditionUpCommandEnabled()
        {
            return m_moveConditionUpCommandEnabled;
        }

        private bool IsMoveConditionDownCommandEnabled()
        {
            return m_moveConditionDownCommandEnabled;
        }
    }

    /// <summary>
    /// Carries the view model to select; its internal constructor means only this assembly creates
    /// it.
    /// </summary>
    public class RequestSelectionEventArgs : EventArgs
    {
        internal RequestSelectionEventArgs(ConditionViewModel condition)
        {
            Condition = condition;
        }

        public ConditionViewModel Condition
        {
            get;
            private set;
        }
    }
}
