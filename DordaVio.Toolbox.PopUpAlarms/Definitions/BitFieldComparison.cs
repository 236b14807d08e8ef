/*
 * Compares a bit-field entry on a channel, for use inside conditions belonging to an
 * AlarmDefinitions tree. It allows only the Equal and NotEqual operators and starts with Equal. It
 * keeps a one-line Summary and property errors for the bit field and the entry. Changing the bit
 * field or entry raises its own event and PropertyChanged, then rebuilds the summary; the
 * constructor and Deserialize also rerun validation. Serialize writes its own version, then the
 * base data, then the two strings, and Deserialize reads them back in that order.
 */
using DordaVio;
using DordaVio.DataAnalysis;
using System.Collections.Generic;
using System.IO;
using System;
using System.Globalization;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   using DordaVio.Toolbox.Controls.Definitions;

   public sealed class BitFieldComparison : Comparison
   {
      #region Fields

      private const int s_currentVersion = 1;
      /// <summary>
      /// Returned by SupportedComparisonOperators, so only Equal and NotEqual are offered.
      /// </summary>
      private static readonly IEnumerable<ComparisonOperator> s_supportedOperators =
         new[]
         {
            ComparisonOperator.Equal,
            ComparisonOperator.NotEqual,
         };

      #endregion Fields

      #region Fields

      private string m_bitField = string.Empty;
      private string m_bitFieldEntry = string.Empty;

      #endregion Fields

      #region Constructor

      public BitFieldComparison( AlarmDefinitions definitions )
         : base( definitions, ComparisonOperator.Equal )
      {
         // Running both at construction means a new comparison starts with errors for its empty
         // bit field and entry.
         UpdateSummary();
         Validate();
      } //BitFieldComparison

      #endregion Constructor

      #region Overrides

      /// <summary>
      /// Builds a new comparison under the same root and copies the channel, delays, bit field and
      /// entry. The operator is copied as well.
      /// </summary>
      public override Comparison Clone()
      {
         // The clone gets the source's Root, cast to AlarmDefinitions, so it belongs to the same
         // definitions.
         BitFieldComparison comparison =
            new BitFieldComparison( (AlarmDefinitions)Root )
            {
               Operator = Operator,
               Channel = Channel,
               TrueDelay = TrueDelay,
               FalseDelay = FalseDelay,
               BitField = BitField,
               BitFieldEntry = BitFieldEntry
            };
            
         return comparison;
      } //Clone

      public override void Serialize( BinaryWriter writer )
      {
         if ( writer == null )
         {
            throw new ArgumentNullException( "writer" );
         }

         // Version
         writer.Write( s_currentVersion );

         // Fields
         base.Serialize( writer );
         // The bit field and entry follow the base data, matching the read order in Deserialize.
         writer.Write( m_bitField );
         writer.Write( m_bitFieldEntry );
      } //Serialize

      public override void Deserialize( BinaryReader reader )
      {
         if ( reader == null )
         {
            throw new ArgumentNullException( "reader" );
         }
         int version = reader.ReadInt32();
         // A larger stored version throws IOException before the base data is read.
         if ( version > s_currentVersion )
         {
            throw new IOException( PersistenceVersionTooNew );
         }

         base.Deserialize( reader );

         // Fields are assigned directly, so no change events fire; the summary and errors are
         // rebuilt explicitly afterwards.
         m_bitField = reader.ReadString();
         m_bitFieldEntry = reader.ReadString();
         UpdateSummary();
         Validate();
      } //Deserialize

      public override IEnumerable<ComparisonOperator> SupportedComparisonOperators
      {
         get { return s_supportedOperators; }
      } //SupportedComparisonOperators

      #endregion Overrides

      #region Public Properties

      public string BitField
      {
         get { return m_bitField; }
         set
         {
            if ( value == null )
            {
               // Null is stored as empty, so the field never holds null and Validate treats both
               // alike.
               value = string.Empty;
            }
            if ( m_bitField != value )
            {
               m_bitField = value;
               OnBitFieldChanged();
            }
         }
      } //BitField

      public event EventHandler BitFieldChanged;

      private void OnBitFieldChanged()
      {
         if ( BitFieldChanged != null )
         {
            // BitFieldChanged fires before PropertyChanged, and the summary is rebuilt last.
            BitFieldChanged.Invoke( this, EventArgs.Empty );
         }

         OnPropertyChanged( "BitField" );
         UpdateSummary();
      } //OnBitFieldChanged

      public string BitFieldEntry
      {
         get { return m_bitFieldEntry; }
         set
         {
            if ( value == null )
            {
               // Same null handling as BitField, followed by BitFieldEntryChanged, PropertyChanged
               // and a summary rebuild.
               value = string.Empty;
            }
            if ( m_bitFieldEntry != value )
            {
               m_bitFieldEntry = value;
               OnBitFieldEntryChanged();
            }
         }
      } //BitFieldEntry

      public event EventHandler BitFieldEntryChanged;

      private void OnBitFieldEntryChanged()
      {
         if ( BitFieldEntryChanged != null )
         {
            BitFieldEntryChanged.Invoke( this, EventArgs.Empty );
         }

         OnPropertyChanged( "BitFieldEntry" );
         UpdateSummary();
      } //OnBitFieldEntryChanged

      #endregion Public Properties

      #region Overrides

      protected override void UpdateSummary()
      {
         // " <Channel>" " <BitField>" <Operator> <Entry> < Delay(s)>
         string summary;
         // A null channel compares as empty, so with no channel and no bit field the short form is
         // used.
         string channel = Channel ?? string.Empty;
         string bitField = BitField;
         // Example: Channel "Main" and BitField "Flags" give "\"Main\" \"Flags\" ", then the
         // operator label and the entry. When both names are equal, the bit field is quoted once.
         // DelaySummary is appended in both cases.
         if ( channel != bitField )
         {
            summary = string.Format( CultureInfo.CurrentCulture,
                                     "\"{0}\" \"{1}\" {2} {3}",
                                     channel,
                                     bitField,
                                     Operator.ToEqualityLabel(),
                                     BitFieldEntry ) + DelaySummary;
         }
         else
         {
            summary = string.Format( CultureInfo.CurrentCulture,
                                     "\"{0}\" {1} {2}",
                                     bitField,
                                     Operator.ToEqualityLabel(),
                                     BitFieldEntry ) + DelaySummary;
         }
         Summary = summary;
      } //UpdateSummary

      protected override void Validate()
      {
         base.Validate();

         // Each check sets or clears its own property error independently, so an empty bit field
         // and an empty entry yield two errors.
         if ( string.IsNullOrEmpty( BitField ) )
         {
            SetPropertyError( "BitField", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NoNameSet );
         }
         else
         {
            ClearPropertyError( "BitField" );
         }
         if ( string.IsNullOrEmpty( BitFieldEntry ) )
         {
            SetPropertyError( "BitFieldEntry", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NoNameSet );
         }
         else
         {
            ClearPropertyError( "BitFieldEntry" );
         }
      } //Validate

      internal override QuantifiedName GetQuantifiedName()
      {
         // With no channel there is no name to return. Otherwise the channel is paired with
         // Quantity.None.
         if ( string.IsNullOrEmpty( Channel ) )
         {
            return null;
         }
         return new QuantifiedName( Channel, Quantity.None );
      } //GetQuantifiedName

      #endregion Overrides

      #region Public Methods

      public override bool Equals( Comparison other )
      {
         bool areEqual = false;
         // Any other comparison type, or null, gives false. Otherwise base equality plus exact
         // string matches on the bit field and entry are required.
         BitFieldComparison otherBitField = other as BitFieldComparison;
         if ( otherBitField != null )
         {
            areEqual = base.Equals( otherBitField ) &&
                       BitField == otherBitField.BitField &&
                       BitFieldEntry == otherBitField.BitFieldEntry;
         }
         return areEqual;
      } //Equals

      #endregion Public Methods
   } //BitFieldComparison Class
}
