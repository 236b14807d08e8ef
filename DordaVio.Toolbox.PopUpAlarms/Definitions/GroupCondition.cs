/*
 * Combines an ordered list of child conditions, which may themselves be groups, under an
 * all-or-any GroupType. When the child collection changes, each added child's ErrorsChanged is
 * hooked, each removed one is unhooked, and the rule that a group needs at least one child is
 * checked again. Errors anywhere below bubble up as error changes on Conditions. HasErrors is true
 * if any child or the group itself has errors. Serialization writes a type tag before each child,
 * so reading can build the right class for it.
 */
using System;
using System.Linq;
using System.IO;

using DordaVio.Toolbox.Controls.Definitions;
using System.Collections.ObjectModel;

using DordaVio.Toolbox.Controls.Utility;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   public sealed class GroupCondition : Condition
   {
      #region Constructor
      public GroupCondition(AlarmDefinitions definitions)
         : this(definitions, GroupConditionType.All)
      {
      }

      public GroupCondition(AlarmDefinitions definitions, GroupConditionType type)
         : base(definitions, ConditionType.Group)
      {
         m_groupType = type;
         // The handler is attached before ValidateConditions, so a new empty group starts with the
         // NoConditionsSet error.
         m_conditions.CollectionChanged += m_conditions_CollectionChanged;

         ValidateConditions();
      }

      internal override Condition Clone()
      {
         // Children are cloned one by one, and nested groups are cloned in full. They are added
         // through Conditions, so the clone hooks their error events.
         GroupCondition clone = new GroupCondition(Root as AlarmDefinitions, GroupType);
         foreach (Condition condition in Conditions)
         {
            clone.Conditions.Add(condition.Clone());
         }

         return clone;
      }
      #endregion

      #region Serialization and Deserialization
      public override void Deserialize(BinaryReader reader)
      {
         if (reader == null)
         {
            throw new ArgumentNullException("reader");
         }

         int version = reader.ReadInt32();
         if (version > s_currentVersion)
         {
            throw new IOException(PersistableElement.PersistenceVersionTooNew);
         }

         base.Deserialize(reader);

         // The group type is stored directly in the field, so GroupTypeChanged is not raised
         // during loading.
         m_groupType = reader.ReadEnum<GroupConditionType>();
         // Children read here are appended to the current collection. Each Add runs the
         // CollectionChanged handler, so the child's errors are hooked and validation runs again
         // for each child.
         int conditionCount = reader.ReadInt32();
         for (int index = 0; index < conditionCount; index++)
         {
            // The tag written by Serialize decides which class is built. An unknown tag throws
            // before any of that child's data is read.
            ConditionType conditionType = reader.ReadEnum<ConditionType>();
            Condition condition = null;
            switch (conditionType)
            {
               case ConditionType.Group:
                  condition = new GroupCondition(Root as AlarmDefinitions);
                  break;
               case ConditionType.Comparison:
                  condition = new ComparisonCondition(Root as AlarmDefinitions);
                  break;
               default:
                  throw new UnexpectedEnumValueException("conditionType", (int)conditionType, typeof(ConditionType));
            }

            condition.Deserialize(reader);
            m_conditions.Add(condition);
         }
      }

      public override void Serialize(BinaryWriter writer)
      {
         if (writer == null)
         {
            throw new ArgumentNullException("writer");
         }

         writer.Write(s_currentVersion);

         base.Serialize(writer);

         writer.WriteEnum(m_groupType);
         // For example, a group with one comparison child is written as: group version, Condition
         // version, group type, count 1, Comparison tag, then the child's own data.
         writer.Write(m_conditions.Count);
         foreach (Condition condition in m_conditions)
         {
            writer.WriteEnum(condition.ConditionType);
            condition.Serialize(writer);
         }
      }
      #endregion

      #region Public Properties

      /// <summary>
      /// Group condition type; either group is satisfied if all contained conditions are true or if any of the 
      /// contained conditions are true.
      /// </summary>
      public GroupConditionType GroupType
      {
         get
         {
            return m_groupType;
         }
         set
         {
            if (value != m_groupType)
            {
               m_groupType = value;
               OnPropertyChanged("GroupType");
               if (GroupTypeChanged != null)
               {
                  GroupTypeChanged(this, EventArgs.Empty);
               }
            }
         }
      }

      public event EventHandler GroupTypeChanged;

      /// <summary>
      /// All contained conditions; the group is satisfied depending on the value of <seealso cref="GroupType"/> and 
      /// whether all/any of these conditions are true.
      /// </summary>
      public ObservableCollection<Condition> Conditions
      {
         get
         {
            return m_conditions;
         }
      }
      #endregion

      #region NotifyPropertyChangedBase Overrides
      public override bool HasErrors
      {
         get 
         {
            return Conditions.Any(c => c.HasErrors) || base.HasErrors;
         }
      }
      #endregion

      #region IEquatable<Condition> Overrides
      public override bool Equals(Condition other)
      {
         bool result = false;
         if (base.Equals(other))
         {
            GroupCondition that = (GroupCondition)other;
            // SequenceEqual uses Condition's IEquatable Equals on each pair, so the children must
            // match both in count and in order.
            result = GroupType == that.GroupType && Conditions.SequenceEqual(that.Conditions);
         }

         return result;
      }
      #endregion

      #region Private EventHandlers
      private void m_conditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         // A Replace change lists both new and old items, so one call hooks the new item and
         // unhooks the old one.
         if (e.NewItems != null)
         {
            foreach (Condition newCondition in e.NewItems)
            {
               newCondition.ErrorsChanged += condition_ErrorsChanged;
            }
         }

         if (e.OldItems != null)
         {
            foreach (Condition oldCondition in e.OldItems)
            {
               oldCondition.ErrorsChanged -= condition_ErrorsChanged;
            }
         }

         ValidateConditions();
      }

      private void condition_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
      {
         // Any child's error change is reported as a change on Conditions, so a nested group's
         // error reaches every enclosing group.
         OnErrorsChanged("Conditions");
      }
      #endregion

      #region Private Methods
      private void ValidateConditions()
      {
         // Only an empty collection is an error here. Child errors are reported through HasErrors,
         // not as a property error.
         if (m_conditions.Count == 0)
         {
            SetPropertyError("Conditions", DefinitionsResources.NoConditionsSet);
         }
         else
         {
            ClearPropertyError("Conditions");
         }

         // Error listeners are notified on every call, even when the error state did not change.
         OnErrorsChanged("Conditions");
      }
      #endregion

      #region Fields
      private readonly ObservableCollection<Condition> m_conditions = new ObservableCollection<Condition>();
      private GroupConditionType m_groupType;
      private const int s_currentVersion = 1;
      #endregion
   }
}
