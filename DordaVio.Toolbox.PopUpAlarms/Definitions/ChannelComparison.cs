/*
 * Compares a named channel against a value that has a quantity and a unit, or tests the channel
 * for non-zero or zero, and keeps a readable summary and per-property errors current. Changes to
 * the wrapped VariableQuantityAndUnitValue arrive through three events and lead to UpdateSummary.
 * Changes to the channel or the quantity also lead to UpdateSummary, and quantity changes lead to
 * Validate as well. When the channel changes, its quantity, unit and user unit are looked up in
 * the channel properties held by the alarm definitions. Persistence writes a version, the base
 * data, the user unit, the quantity and the value, and reads them back in that order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Definitions;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   public sealed class ChannelComparison : Comparison
   {
      public ChannelComparison(AlarmDefinitions definitions)
         : this(definitions, ComparisonOperator.Equal)
      {
      }

      /// <summary>
      /// The handlers are attached before the first UpdateSummary and Validate calls. That way a
      /// new object starts with a summary and an error state that match its default value. Clone
      /// uses this constructor so the copy keeps the source's operator.
      /// </summary>
      private ChannelComparison(AlarmDefinitions definitions, ComparisonOperator operatorType)
         : base(definitions, operatorType)
      {
         m_comparisonValue = new VariableQuantityAndUnitValue(definitions);
         m_comparisonValue.ContentsChanged += m_comparisonValue_ContentsChanged;
         m_comparisonValue.QuantityChanged += m_comparisonValue_QuantityChanged;
         m_comparisonValue.UnitChanged += m_comparisonValue_UnitChanged;

         UpdateSummary();
         Validate();
      }

      public override Comparison Clone()
      {
         // The initializer assignments run in order. Setting Channel triggers OnChannelChanged and
         // a lookup of unit data. The comparison value is then replaced by a copy of the source's.
         // Quantity and UserUnit are copied last, so the source's values replace whatever the
         // lookup found.
         ChannelComparison clone = new ChannelComparison(Root as AlarmDefinitions, Operator)
                                   {
                                      Channel = Channel,
                                      TrueDelay = TrueDelay,
                                      FalseDelay = FalseDelay,
                                      ComparisonValue = ComparisonValue.Clone(),
                                      Quantity = Quantity,
                                      UserUnit = UserUnit
                                   };
         return clone;
      }

      public override void Deserialize(BinaryReader reader)
      {
         if (reader == null)
         {
            throw new ArgumentNullException("reader");
         }

         // The version is read first, so an element written in a newer format is rejected with an
         // IOException before any of its data is read.
         int version = reader.ReadInt32();
         if (version > s_currentVersion)
         {
            throw new IOException(PersistableElement.PersistenceVersionTooNew);
         }

         base.Deserialize(reader);

         // These fields are assigned directly rather than through the property setters, so no
         // change events fire while the object is only partly read.
         m_userUnit = reader.ReadString();
         m_quantity = reader.ReadEnum<Quantity>();
         m_comparisonValue.Deserialize(reader);

         // Passing false keeps the stored quantity and unit. If the channel is found in the
         // channel properties, only UserUnit is refreshed from them.
         UpdateUnitInformation(false);
         UpdateSummary();
         Validate();
      }

      public override void Serialize(BinaryWriter writer)
      {
         if (writer == null)
         {
            throw new ArgumentNullException("writer");
         }

         // The order of the writes below must match the order of the reads in Deserialize.
         writer.Write(s_currentVersion);

         base.Serialize(writer);

         writer.Write(m_userUnit);
         writer.WriteEnum(m_quantity);
         m_comparisonValue.Serialize(writer);
      }

      public string UserUnit
      {
         get
         {
            return m_userUnit;
         }
         private set
         {
            // A null user unit is stored as an empty string, so the getter never returns null.
            if (value == null)
            {
               value = String.Empty;
            }

            if (value != m_userUnit)
            {
               m_userUnit = value;
               OnPropertyChanged("UserUnit");
            }
         }
      }

      public Quantity Quantity
      {
         get
         {
            return m_quantity;
         }
         set
         {
            if (value != m_quantity)
            {
               m_quantity = value;
               OnQuantityChanged();
            }
         }
      }

      public event EventHandler QuantityChanged;
      /// <summary>
      /// The comparison value takes the new quantity before the summary and the errors are
      /// recomputed, so both steps see matching quantities. QuantityChanged is raised last.
      /// </summary>
      private void OnQuantityChanged()
      {
         ComparisonValue.Quantity = this.Quantity;
         UpdateSummary();
         Validate();
         OnPropertyChanged("Quantity");

         if (QuantityChanged != null)
         {
            QuantityChanged(this, EventArgs.Empty);
         }
      }

      public VariableQuantityAndUnitValue ComparisonValue
      {
         get
         {
            return m_comparisonValue;
         }
         private set
         {
            // The handlers move from the old value to the new one, so a value that has been
            // replaced no longer updates this comparison. Both the old and the new value are
            // dereferenced, so both must be non-null.
            m_comparisonValue.ContentsChanged -= m_comparisonValue_ContentsChanged;
            m_comparisonValue.QuantityChanged -= m_comparisonValue_QuantityChanged;
            m_comparisonValue.UnitChanged -= m_comparisonValue_UnitChanged;
            m_comparisonValue = value;
            m_comparisonValue.ContentsChanged += m_comparisonValue_ContentsChanged;
            m_comparisonValue.QuantityChanged += m_comparisonValue_QuantityChanged;
            m_comparisonValue.UnitChanged += m_comparisonValue_UnitChanged;
         }
      }

      public override IEnumerable<ComparisonOperator> SupportedComparisonOperators
      {
         get 
         {
            return s_supportedOperators;
         }
      }

      #region Overrides of Comparison
      protected override void OnChannelChanged()
      {
         base.OnChannelChanged();
         // Passing true copies the channel's quantity and unit into this comparison, so choosing a
         // channel sets the unit of the comparison value to the channel's unit.
         UpdateUnitInformation(true);
      }
      #endregion

      #region Private EventHandlers
      /// <summary>
      /// Only quantity changes affect Validate. Unit and contents changes just refresh the summary
      /// text.
      /// </summary>
      private void m_comparisonValue_QuantityChanged(object sender, EventArgs e)
      {
         UpdateSummary();
         Validate();
      }

      private void m_comparisonValue_UnitChanged(object sender, EventArgs e)
      {
         UpdateSummary();
      }

      private void m_comparisonValue_ContentsChanged(object sender, EventArgs e)
      {
         UpdateSummary();
      }
      #endregion

      private void UpdateUnitInformation(bool updateQuantity)
      {
         // The lookup needs a channel name, a root that is AlarmDefinitions, and a non-null ADM.
         // If any of these is missing, nothing changes.
         if (Channel != null &&
             Root != null &&
             (Root as AlarmDefinitions).ADM != null)
         {
            // When no channel name matches, FirstOrDefault over key/value pairs returns a default
            // pair whose Value is null, and the next check detects that.
            KeyValuePair<QuantifiedName, PropertySet> channelProps = ((Root as AlarmDefinitions).ADM.ChannelProperties)
               .FirstOrDefault(p => p.Key.Name == Channel);

            if (channelProps.Value != null)
            {
               if (updateQuantity)
               {
                  Quantity = channelProps.Key.Quantity;
                  ComparisonValue.Unit = (Unit)channelProps.Value.GetPropertyValue(s_unitProperty);
               }

               UserUnit = (string)channelProps.Value.GetPropertyValue(s_userUnitProperty);
            }
         }
      }

      protected override void UpdateSummary()
      {
         string channel = Channel ?? String.Empty;
         string qualifierSummary;
         // The True and False operators ignore the comparison value. Their summary shows only the
         // channel name with a non-zero or zero message.
         if (Operator == ComparisonOperator.True)
         {
            qualifierSummary = String.Format(CultureInfo.CurrentCulture, DefinitionsResources.Format_NameIsNonZero, channel);
         }
         else if (Operator == ComparisonOperator.False)
         {
            qualifierSummary = String.Format(CultureInfo.CurrentCulture, DefinitionsResources.Format_NameIsZero, channel);
         }
         else
         {
            string unitLabel;
            // When the value has no quantity, the free-text UserUnit is shown instead of a unit
            // abbreviation from the database.
            if (ComparisonValue.Quantity != Quantity.None)
            {
               if (UnitsDatabase.Instance.IsValidQuantity(ComparisonValue.Quantity))
               {
                  unitLabel = UnitsDatabase.Instance.UnitAbbr(ComparisonValue.Quantity, ComparisonValue.Unit);
               }
               else
               {
                  unitLabel = DefinitionsResources.UnknownQuantity;
               }
            }
            else
            {
               unitLabel = UserUnit;
            }

            // With DecimalPlaces of 2 the format string is "F2", so contents of 3.14159 show as
            // 3.14, placed between the operator label and the unit label.
            qualifierSummary = String.Format(CultureInfo.CurrentCulture,
                                             "\"{0}\" {1} {2} {3}",
                                             channel,
                                             Operator.ToLabel(),
                                             ComparisonValue.Contents.ToString("F" + ComparisonValue.DecimalPlaces.ToString(), CultureInfo.CurrentCulture),
                                             unitLabel);
         }

         // DelaySummary from the base class is appended to every form of the summary.
         Summary = qualifierSummary + DelaySummary;
      }

      internal override QuantifiedName GetQuantifiedName()
      {
         // A null or empty channel gives null instead of a quantified name.
         if (String.IsNullOrEmpty(Channel))
         {
            return null;
         }

         return new QuantifiedName(Channel, Quantity);
      }

      protected override void Validate()
      {
         base.Validate();

         // Quantity and ComparisonValue each have their own error, which is set or cleared on
         // every call. An error therefore disappears as soon as its quantity becomes valid.
         if (!UnitsDatabase.Instance.IsValidQuantity(Quantity))
         {
            SetPropertyError("Quantity", DefinitionsResources.UnknownQuantity);
         }
         else
         {
            ClearPropertyError("Quantity");
         }

         if (!UnitsDatabase.Instance.IsValidQuantity(ComparisonValue.Quantity))
         {
            SetPropertyError("ComparisonValue", DefinitionsResources.UnknownQuantity);
         }
         else
         {
            ClearPropertyError("ComparisonValue");
         }
      }

      public override bool Equals(Comparison other)
      {
         bool result = false;
         ChannelComparison that = other as ChannelComparison;
         if (that != null)
         {
            // Two comparisons match only if both are ChannelComparison, the base data is equal,
            // and the quantity, contents, value quantity and value unit are equal. UserUnit is not
            // compared.
            result = base.Equals(that) && Quantity == that.Quantity && ComparisonValue.Contents == that.ComparisonValue.Contents &&
               ComparisonValue.Quantity == that.ComparisonValue.Quantity && ComparisonValue.Unit == that.ComparisonValue.Unit;
         }

         return result;
      }

      #region Fields
      private Quantity m_quantity;
      /// <summary>
      /// This value is owned by the comparison. Its ContentsChanged, QuantityChanged and
      /// UnitChanged events drive the summary and validation updates.
      /// </summary>
      private VariableQuantityAndUnitValue m_comparisonValue;
      private string m_userUnit = String.Empty;
      private const int s_currentVersion = 1;

      /// <summary>
      /// These display names are the keys used to read Unit and UserUnit from a channel's
      /// PropertySet.
      /// </summary>
      private static readonly string s_unitProperty = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.Unit);
      private static readonly string s_userUnitProperty = ChannelPropertyFactory.GetStandardPropertyDisplayName(StandardChannelProperty.UserUnit);
      /// <summary>
      /// Eight operators are offered: True, False and the six relational comparisons.
      /// </summary>
      private static IEnumerable<ComparisonOperator> s_supportedOperators = new ComparisonOperator[] { ComparisonOperator.True, 
                                                                                                      ComparisonOperator.False, 
                                                                                                      ComparisonOperator.Equal, 
                                                                                                      ComparisonOperator.NotEqual, 
                                                                                                      ComparisonOperator.GreaterThan, 
                                                                                                      ComparisonOperator.GreaterThanOrEqual, 
                                                                                                      ComparisonOperator.LessThan, 
                                                                                                      ComparisonOperator.LessThanOrEqual };
      #endregion
   }
}
