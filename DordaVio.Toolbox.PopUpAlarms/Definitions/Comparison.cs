using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   using DordaVio.Toolbox.Controls.Definitions;

   /// <summary>
   /// Base of the comparisons a <see cref="ComparisonCondition"/> holds: the channel tested, the
   /// operator, and the delays for which the result must hold before it counts as true
   /// (<see cref="TrueDelay"/>) or as false again (<see cref="FalseDelay"/>). Subclasses keep
   /// <see cref="Summary"/>, the one-line text of the comparison, up to date.
   /// </summary>
   public abstract class Comparison : PersistableElement, IEquatable<Comparison>
   {
      #region Fields

      private const int s_currentVersion = 1;

      private string m_channel = string.Empty;
      private ComparisonOperator m_operator;
      private TimeSpan m_trueDelay;
      private TimeSpan m_falseDelay;
      private string m_summary = string.Empty;

      #endregion Fields

      #region Constructor

      protected Comparison( AlarmDefinitions definitions, ComparisonOperator operatorType )
         : base( definitions )
      {
         m_operator = operatorType;
      } //Comparison

      #endregion Constructor

      #region Public Properties

      /// <summary>
      /// The name of the channel tested.
      /// </summary>
      public string Channel
      {
         get { return m_channel; }
         set
         {
            if ( value == null )
            {
               value = string.Empty;
            }
            if ( value != m_channel )
            {
               m_channel = value;
               OnChannelChanged();
            }
         }
      } //Channel

      public event EventHandler ChannelChanged;

      public ComparisonOperator Operator
      {
         get { return m_operator; }
         set
         {
            if ( value != m_operator )
            {
               m_operator = value;
               OnPropertyChanged( "Operator" );
               UpdateSummary();
               Validate();
               FirePersistedStateChanged();
            }
         }
      } //Operator

      public TimeSpan TrueDelay
      {
         get { return m_trueDelay; }
         set
         {
            if ( value != m_trueDelay )
            {
               m_trueDelay = value;
               OnPropertyChanged( "TrueDelay" );
               UpdateSummary();
               FirePersistedStateChanged();
            }
         }
      } //TrueDelay

      public TimeSpan FalseDelay
      {
         get { return m_falseDelay; }
         set
         {
            if ( value != m_falseDelay )
            {
               m_falseDelay = value;
               OnPropertyChanged( "FalseDelay" );
               UpdateSummary();
               FirePersistedStateChanged();
            }
         }
      } //FalseDelay

      public string Summary
      {
         get { return m_summary; }
         protected set
         {
            if ( value != m_summary )
            {
               m_summary = value;
               OnPropertyChanged( "Summary" );
            }
         }
      } //Summary

      /// <summary>
      /// The operators this kind of comparison offers.
      /// </summary>
      public abstract IEnumerable<ComparisonOperator> SupportedComparisonOperators { get; }

      #endregion Public Properties

      #region Protected Properties

      /// <summary>
      /// The delays as the end of the summary, e.g. " (True after 1.5 s, False after 2 s)"; empty
      /// when there are none.
      /// </summary>
      protected string DelaySummary
      {
         get
         {
            if ( m_trueDelay == TimeSpan.Zero && m_falseDelay == TimeSpan.Zero )
            {
               return string.Empty;
            }
            return string.Format( CultureInfo.CurrentCulture,
                                  " ({0} after {1} s, {2} after {3} s)",
                                  DefinitionsResources.True,
                                  m_trueDelay.TotalSeconds,
                                  DefinitionsResources.False,
                                  m_falseDelay.TotalSeconds );
         }
      } //DelaySummary

      #endregion Protected Properties

      #region Public Methods

      public abstract Comparison Clone();

      /// <summary>
      /// Writes the version, channel, operator and delays; subclasses write their version first.
      /// </summary>
      public override void Serialize( BinaryWriter writer )
      {
         if ( writer == null )
         {
            throw new ArgumentNullException( "writer" );
         }
         writer.Write( s_currentVersion );
         writer.Write( m_channel );
         writer.WriteEnum( m_operator );
         writer.Write( m_trueDelay );
         writer.Write( m_falseDelay );
      } //Serialize

      public override void Deserialize( BinaryReader reader )
      {
         if ( reader == null )
         {
            throw new ArgumentNullException( "reader" );
         }
         int version = reader.ReadInt32();
         if ( version > s_currentVersion )
         {
            throw new IOException( PersistenceVersionTooNew );
         }
         m_channel = reader.ReadString();
         m_operator = reader.ReadEnum<ComparisonOperator>();
         m_trueDelay = reader.ReadTimeSpan();
         m_falseDelay = reader.ReadTimeSpan();
      } //Deserialize

      public virtual bool Equals( Comparison other )
      {
         return other != null &&
                Channel == other.Channel &&
                Operator == other.Operator &&
                TrueDelay == other.TrueDelay &&
                FalseDelay == other.FalseDelay;
      } //Equals

      #endregion Public Methods

      #region Protected Methods

      protected virtual void OnChannelChanged()
      {
         if ( ChannelChanged != null )
         {
            ChannelChanged.Invoke( this, EventArgs.Empty );
         }
         OnPropertyChanged( "Channel" );
         UpdateSummary();
         Validate();
         FirePersistedStateChanged();
      } //OnChannelChanged

      protected abstract void UpdateSummary();

      /// <summary>
      /// A comparison needs a channel and an operator of its kind.
      /// </summary>
      protected virtual void Validate()
      {
         if ( string.IsNullOrEmpty( Channel ) )
         {
            SetPropertyError( "Channel", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NoNameSet );
         }
         else
         {
            ClearPropertyError( "Channel" );
         }
         if ( !SupportedComparisonOperators.Contains( Operator ) )
         {
            SetPropertyError( "Operator", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NameNotFound );
         }
         else
         {
            ClearPropertyError( "Operator" );
         }
      } //Validate

      /// <summary>
      /// The name of the channel the comparison tests, or null without one.
      /// </summary>
      internal abstract QuantifiedName GetQuantifiedName();

      #endregion Protected Methods
   } //Comparison Class
}
