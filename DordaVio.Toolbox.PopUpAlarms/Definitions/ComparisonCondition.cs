/*
 * Wraps one Comparison whose concrete class, channel or bit field, follows ComparisonType, and
 * keeps the condition's error state in step with it. Changing the type builds a new comparison of
 * the new class and carries the channel and the true and false delays over from the old one. The
 * comparison's ErrorsChanged is passed on as an error change on the Comparison property.
 * Serialization writes the type before the comparison's own data, so reading can build the right
 * class first and then fill it.
 */
using System;
using System.ComponentModel;
using System.IO;

using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   public sealed class ComparisonCondition : Condition
   {
      public ComparisonCondition(AlarmDefinitions definitions)
         : base(definitions, ConditionType.Comparison)
      {
         // The type field starts as ChannelComparison, so a new condition holds a
         // ChannelComparison until its type is changed.
         CreateComparison();
      }

      internal override Condition Clone()
      {
         // ComparisonType is assigned first, which rebuilds the comparison if the type differs.
         // That result is then replaced by a clone of the source's comparison.
         ComparisonCondition clone = new ComparisonCondition(Root as AlarmDefinitions)
                                     {
                                        ComparisonType = ComparisonType,
                                        Comparison = Comparison.Clone()
                                     };

         return clone;
      }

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

         // Setting ComparisonType through the property builds a comparison of the stored class
         // before Comparison.Deserialize reads into it. If these two lines were swapped, the data
         // could be read into a comparison of the wrong class.
         ComparisonType = reader.ReadEnum<ComparisonType>();
         Comparison.Deserialize(reader);
      }

      public override void Serialize(BinaryWriter writer)
      {
         if (writer == null)
         {
            throw new ArgumentNullException("writer");
         }

         writer.Write(s_currentVersion);

         base.Serialize(writer);

         writer.WriteEnum(ComparisonType);
         Comparison.Serialize(writer);
      }
      #endregion

      #region Public Properties
      /// <summary>
      /// Type of comparison.  Setting changes type to new type with default settings.
      /// </summary>
      public ComparisonType ComparisonType
      {
         get
         {
            return m_comparisonType;
         }
         set
         {
            // A value that is not a named member of the enum throws ArgumentOutOfRangeException
            // before any state changes.
            if (!Enum.IsDefined(typeof(ComparisonType), value))
            {
               throw new ArgumentOutOfRangeException();
            }

            if (value != m_comparisonType)
            {
               m_comparisonType = value;
               // The comparison is rebuilt before the change notifications go out, so listeners
               // see a comparison of the new type.
               CreateComparison();

               OnPropertyChanged("ComparisonType");
               if (ComparisonTypeChanged != null)
               {
                  ComparisonTypeChanged(this, EventArgs.Empty);
               }
            }
         }
      }

      public event EventHandler ComparisonTypeChanged;


      /// <summary>
      /// Actual comparison implementation.
      /// </summary>
      public Comparison Comparison
      {
         get
         {
            return m_comparison;
         }
         private set
         {
            if (value != m_comparison)
            {
               // The error handler is attached only to the current comparison. The old comparison
               // is unhooked, so its later error changes are ignored.
               if (m_comparison != null)
               {
                  m_comparison.ErrorsChanged -= m_comparison_ErrorsChanged;
               }

               m_comparison = value;

               if (m_comparison != null)
               {
                  m_comparison.ErrorsChanged += m_comparison_ErrorsChanged;
               }

               OnPropertyChanged("Comparison");
               // Error listeners are told to re-read the errors because the new comparison may
               // have a different error state.
               OnErrorsChanged("Comparison");
            }
         }
      }
      #endregion

      #region Overrides of NotifyPropertyChangedBase
      public override bool HasErrors
      {
         get 
         {
            // The constructor's call to CreateComparison assigns a comparison before this property
            // can be read.
            return Comparison.HasErrors || base.HasErrors;
         }
      }
      #endregion

      #region Private Methods
      private void CreateComparison()
      {
         Comparison newComparison;
         switch (ComparisonType)
         {
            case ComparisonType.BitFieldComparison:
               newComparison = new BitFieldComparison(Root as AlarmDefinitions);
               break;
            case ComparisonType.ChannelComparison:
               newComparison = new ChannelComparison(Root as AlarmDefinitions);
               break;
            default:
               // Any ComparisonType without a case here throws, so adding a member to the enum
               // needs a matching case.
               throw new UnexpectedEnumValueException("ComparisonType", (int)ComparisonType, typeof(ComparisonType));
         }

         // There is no previous comparison during construction, so nothing is copied at that
         // point.
         if (Comparison != null)
         {
            CopySourceProperties(Comparison, newComparison);
            newComparison.TrueDelay = Comparison.TrueDelay;
            newComparison.FalseDelay = Comparison.FalseDelay;
         }

         Comparison = newComparison;
      }

      private void m_comparison_ErrorsChanged(object sender, DataErrorsChangedEventArgs e)
      {
         OnErrorsChanged("Comparison");
      }

      private static void CopySourceProperties(Comparison source, Comparison target)
      {
         // Only the channel name moves between a channel comparison and a bit-field comparison.
         // BitField and BitFieldEntry are copied only from one bit-field comparison to another.
         // For example, switching a ChannelComparison on "Temp" gives a BitFieldComparison whose
         // Channel is "Temp".
         BitFieldComparison sourceBitField = source as BitFieldComparison;
         ChannelComparison sourceChannel = source as ChannelComparison;
         BitFieldComparison targetBitField = target as BitFieldComparison;
         if (targetBitField != null)
         {
            if (sourceBitField != null)
            {
               targetBitField.Channel = sourceBitField.Channel;
               targetBitField.BitField = sourceBitField.BitField;
               targetBitField.BitFieldEntry = sourceBitField.BitFieldEntry;
            }
            else if (sourceChannel != null)
            {
               targetBitField.Channel = sourceChannel.Channel;
            }
         }
         else
         {
            ChannelComparison targetChannel = target as ChannelComparison;
            if (targetChannel != null)
            {
               if (sourceChannel != null)
               {
                  targetChannel.Channel = sourceChannel.Channel;
               }
               else if (sourceBitField != null)
               {
                  targetChannel.Channel = sourceBitField.Channel;
               }
            }
         }
      }
      #endregion

      #region IEquatable<Condition> Overrides
      public override bool Equals(Condition other)
      {
         bool result = false;
         if (base.Equals(other))
         {
            // This cast relies on base.Equals having already matched ConditionType, and on
            // ConditionType.Comparison identifying this class.
            ComparisonCondition that = (ComparisonCondition)other;
            result = ComparisonType == that.ComparisonType && Comparison.Equals(that.Comparison);
         }

         return result;
      }
      #endregion

      #region Fields
      private Comparison m_comparison;
      private ComparisonType m_comparisonType = ComparisonType.ChannelComparison;
      private const int s_currentVersion = 1;
      #endregion
   }
}
