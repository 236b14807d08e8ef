/*
 * Group node of type All or Any in a qualifier's condition tree. Conditions wraps the model
 * group's child list, building a ComparisonConditionViewModel for comparison conditions and a
 * nested GroupConditionViewModel for the rest, so the view-model tree recurses along with the
 * model. Items adds an add-condition row after the children for display. The three add commands
 * append a new model condition to this group and select it through the parent qualifier, and the
 * header brush is recomputed whenever the group type changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using DordaVio.Toolbox.Controls.Utility;
using System.Runtime.CompilerServices;
using DordaVio.Toolbox.PopUpAlarms;
using Qualefen.UI;
using System.Linq;
using DordaVio;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions.ViewModels
{
    public class GroupConditionViewModel : ConditionViewModel
    {
        internal GroupConditionViewModel(AlarmDefinitionsViewModel definitions, QualifierViewModel qualifier,
            GroupConditionViewModel parent, GroupCondition group)
            : base(definitions, parent, group)
        {
            if (definitions == null) { throw new ArgumentNullException("definitions"); }
            if (qualifier == null) { throw new ArgumentNullException("qualifier"); }
            if (group == null) { throw new ArgumentNullException("group"); }

            #region Commands

            AddAllCommand = new SimpleCommand(AddAll);
            AddAnyCommand = new SimpleCommand(AddAny);
            AddConditionCommand = new SimpleCommand(AddCondition);

            #endregion

            // Must be set before Conditions is built, because CreateViewModel passes
            // ParentQualifier to nested groups.
            ParentQualifier = qualifier;
            Conditions = new CollectionViewModel<Condition, ConditionViewModel>(group.Conditions,
                member => CreateViewModel(member),
                viewModel => viewModel.Condition);

            // Adding or removing children re-announces Items and HasChildren.
            Conditions.Items.CollectionChanged += Items_CollectionChanged;
            Group.GroupTypeChanged += Group_GroupTypeChanged;

            // Replaces the base DarkSeaGreen brush according to the initial group type.
            UpdateHeaderBrush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Conditions.Dispose();
            }
            base.Dispose(disposing);
        }

        public QualifierViewModel ParentQualifier { get; private set; }

        public GroupCondition Group
        {
            get { return (GroupCondition)Condition; }
        }

        public CollectionViewModel<Condition, ConditionViewModel> Conditions { get; private set; }

        public IEnumerable Items
        {
            get
            {
                // Each enumeration yields the current children and then a new
                // AddConditionViewModel, so the add row always comes last.
                foreach (var child in Conditions.Items)
                {
                    yield return child; 
                }
                yield return new AddConditionViewModel(this);
            }
        }

        public Boolean HasChildren
        {
            // Counts only real conditions; the add row from Items is not included.
            get { return Conditions.Items.Any(); }
        }

        #region AddAll Command

        public SimpleCommand AddAllCommand { get; private set; }

        #endregion

        #region AddAny Command

        public SimpleCommand AddAnyCommand { get; private set; }

        #endregion

        #region AddCondition Command

        public SimpleCommand AddConditionCommand { get; private set; }

        #endregion

        private ConditionViewModel CreateViewModel(Condition model)
        {
            ConditionViewModel viewModel = null;
            // Anything that is not a ComparisonCondition is cast to GroupCondition, so any other
            // Condition subtype would throw InvalidCastException. Nested comparisons always get
            // showResultView true.
            var comparisonModel = model as ComparisonCondition;
            if (comparisonModel != null)
            {
                viewModel = new ComparisonConditionViewModel(Definitions, this, comparisonModel, true);
            }
            else
            {
                viewModel = new GroupConditionViewModel(Definitions, ParentQualifier, this, (GroupCondition) model);
            }
            return viewModel;
        }

        private void Items_CollectionChanged(Object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("Items");
            OnPropertyChanged("HasChildren");
        }

        private void Group_GroupTypeChanged(Object sender, EventArgs e)
        {
            UpdateHeaderBrush();
        }

        private void UpdateHeaderBrush()
        {
            // Any uses CornflowerBlue; every other type, such as All, uses SandyBrown.
            HeaderBrush = Group.GroupType == GroupConditionType.Any
                ? System.Windows.Media.Brushes.CornflowerBlue
                : System.Windows.Media.Brushes.SandyBrown;
            OnPropertyChanged("HeaderBrush");
        }

        private void AddAll()
        {
            // The new group shares this group's root AlarmDefinitions, and the qualifier is asked
            // to select it once it is in the model.
            var newCondition = new GroupCondition((AlarmDefinitions)Group.Root, GroupConditionType.All);
            Group.Conditions.Add(newCondition);
            ParentQualifier.Select(newCondition);
        }

        private void AddAny()
        {
            var newCondition = new GroupCondition((AlarmDefinitions)Group.Root, GroupConditionType.Any);
            Group.Conditions.Add(newCondition);
            ParentQualifier.Select(newCondition);
        }

        private void AddCondition()
        {
            // New comparison conditions are built from the same root definitions and selected the
            // same way as new groups.
            var newCondition = new ComparisonCondition((AlarmDefinitions)Group.Root);
            Group.Conditions.Add(newCondition);
            ParentQualifier.Select(newCondition);
        }
    }
}
