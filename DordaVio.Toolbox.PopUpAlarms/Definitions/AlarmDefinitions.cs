/*
 * Holds the qualifiers and alarms of one pop-up alarm configuration in two observable collections
 * and keeps their names validated. Collection handlers pass each member's ErrorsChanged on to this
 * container and recheck names whenever members are added or removed. The internal Add, Duplicate,
 * Paste and Remove methods change a collection and then call FirePersistedStateChanged; copying
 * changes nothing and raises nothing. Serialization writes all qualifiers before all alarms, and
 * Deserialize reads them in that order, so alarm qualifier references can be checked against
 * loaded qualifiers.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using DordaVio;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   using DordaVio.Toolbox.Controls.Definitions;

   #region Public Classes

   public sealed class AlarmDefinitions : Definitions
   {
      #region Fields

      private const int s_currentVersion = 1;

      private readonly ObservableCollection<Qualifier> m_qualifiers = new ObservableCollection<Qualifier>();
      private readonly ObservableCollection<Alarm> m_alarms = new ObservableCollection<Alarm>();

      #endregion Fields

      #region Constructor

      internal AlarmDefinitions()
      {
         m_qualifiers.CollectionChanged += m_qualifiers_CollectionChanged;
         m_alarms.CollectionChanged += m_alarms_CollectionChanged;
      } //AlarmDefinitions

      #endregion Constructor

      #region Overrides

      protected override IEnumerable<Definition> AllDefinitions
      {
         // Qualifiers are listed before alarms.
         get { return Qualifiers.Cast<Definition>().Concat( Alarms ); }
      } //AllDefinitions

      #endregion Overrides

      #region Public Properties

      public ObservableCollection<Qualifier> Qualifiers
      {
         get { return m_qualifiers; }
      } //Qualifiers

      public ObservableCollection<Alarm> Alarms
      {
         get { return m_alarms; }
      } //Alarms

      #endregion Public Properties

      #region Public Methods

      public override void Serialize( BinaryWriter writer )
      {
         if ( writer == null )
         {
            throw new ArgumentNullException( "writer" );
         }

         // Version
         writer.Write( s_currentVersion );

         // Qualifiers
         writer.Write( m_qualifiers.Count );
         foreach ( Qualifier qualifier in m_qualifiers )
         {
            qualifier.Serialize( writer );
         }

         // Alarms
         writer.Write( m_alarms.Count );
         foreach ( Alarm alarm in m_alarms )
         {
            alarm.Serialize( writer );
         }
      } //Serialize

      public override void Deserialize( BinaryReader reader )
      {
         if ( reader == null )
         {
            throw new ArgumentNullException( "reader" );
         }
         int version = reader.ReadInt32();
         // A larger stored version throws IOException before any qualifier or alarm is read.
         if ( version > s_currentVersion )
         {
            throw new IOException( PersistenceVersionTooNew );
         }

         // Qualifiers
         int qualifierCount = reader.ReadInt32();
         for ( int index = 0; index < qualifierCount; index++ )
         {
            // Each qualifier is created with this container as parent before its data is read.
            // Adding it then triggers the collection handler and name validation.
            Qualifier qualifier = new Qualifier( this );
            qualifier.Deserialize( reader );
            m_qualifiers.Add( qualifier );
         }

         int alarmCount = reader.ReadInt32();
         for ( int index = 0; index < alarmCount; index++ )
         {
            // Alarms are read only after every qualifier is in place, because each alarm validates
            // its qualifier references against Qualifiers while deserializing.
            Alarm alarm = new Alarm( this );
            alarm.Deserialize( reader );
            m_alarms.Add( alarm );
         }
      } //Deserialize

      public override void Clear()
      {
         // ObservableCollection.Clear raises a Reset notification whose NewItems and OldItems are
         // null, so the handlers skip their per-item loops and only revalidate names.
         Alarms.Clear();
         Qualifiers.Clear();
      } //Clear

      #endregion Public Methods

      #region Internal Methods

      internal void AddQualifier()
      {
         // The default prefix and the current qualifier names are passed to NumberedNameGenerator
         // to produce the new qualifier's name.
         string name = NumberedNameGenerator.Generate( DefinitionsResources.DefaultQualifierNamePrefix, Qualifiers.Select( q => q.Name ) );

         m_qualifiers.Add( new Qualifier( this ) { Name = name } );
         FirePersistedStateChanged();
      } //AddQualifier

      internal void AddQualifier( Qualifier qualifier )
      {
         m_qualifiers.Add( qualifier );
         FirePersistedStateChanged();
      } //AddQualifier

      internal void AddQualifier( string name, string sourceChannel, string bitField, string bitFieldEntry )
      {
         Qualifier qualifier = new Qualifier( this ) { Name = name };
         // The cast below expects Comparison to be a BitFieldComparison once ComparisonType is set
         // to BitFieldComparison.
         ComparisonCondition condition = new ComparisonCondition( this ) { ComparisonType = ComparisonType.BitFieldComparison };
         BitFieldComparison comparison = (BitFieldComparison) condition.Comparison;
         comparison.Channel = sourceChannel;
         comparison.BitField = bitField;
         comparison.BitFieldEntry = bitFieldEntry;

         // The filled comparison is added to the new qualifier's condition list before the
         // qualifier joins the collection.
         qualifier.Condition.Conditions.Add( condition );

         m_qualifiers.Add( qualifier );
         FirePersistedStateChanged();
      } //AddQualifier

      internal void DuplicateQualifier( Qualifier qualifier )
      {
         // Duplicate receives this container as parent, and the result is appended after the
         // existing qualifiers.
         Qualifier duplicatedQualifier = (Qualifier) qualifier.Duplicate( this );
         m_qualifiers.Add( duplicatedQualifier );
         FirePersistedStateChanged();
      } //DuplicateQualifier

      internal void CopyQualifier( Qualifier qualifier )
      {
         // Copying leaves the definitions unchanged, so no persisted-state event is raised.
         qualifier.CopyToClipboard();
      } //CopyQualifier

      internal void PasteQualifier()
      {
         Qualifier qualifier = new Qualifier( this );
         // Nothing is added and no event fires when PasteFromClipboard returns false.
         if ( qualifier.PasteFromClipboard() )
         {
            m_qualifiers.Add( qualifier );
            FirePersistedStateChanged();
         }
      } //PasteQualifier

      internal void RemoveQualifier( Qualifier qualifier )
      {
         m_qualifiers.Remove( qualifier );
         // FirePersistedStateChanged is called whether or not the qualifier was in the list.
         FirePersistedStateChanged();
      } //RemoveQualifier

      internal void AddAlarm()
      {
         // Same naming as AddQualifier, using the alarm prefix and the current alarm names.
         string name = NumberedNameGenerator.Generate( DefinitionsResources.DefaultAlarmNamePrefix, Alarms.Select( a => a.Name ) );

         m_alarms.Add( new Alarm( this ) { Name = name } );
         FirePersistedStateChanged();
      } //AddAlarm

      internal void AddAlarm( Alarm alarm )
      {
         m_alarms.Add( alarm );
         FirePersistedStateChanged();
      } //AddAlarm

      internal void DuplicateAlarm( Alarm alarm )
      {
         Alarm duplicatedAlarm = (Alarm) alarm.Duplicate( this );
         m_alarms.Add( duplicatedAlarm );
         FirePersistedStateChanged();
      } //DuplicateAlarm

      internal void CopyAlarm( Alarm alarm )
      {
         alarm.CopyToClipboard();
      } //CopyAlarm

      internal void PasteAlarm()
      {
         Alarm alarm = new Alarm( this );
         if ( alarm.PasteFromClipboard() )
         {
            m_alarms.Add( alarm );
            FirePersistedStateChanged();
         }
      } //PasteAlarm

      internal void RemoveAlarm( Alarm alarm )
      {
         m_alarms.Remove( alarm );
         FirePersistedStateChanged();
      } //RemoveAlarm

      #endregion Internal Methods

      #region Private Methods

      private void m_qualifiers_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
         if ( e.NewItems != null )
         {
            foreach ( Qualifier qualifier in e.NewItems )
            {
               // Any member's error change is re-raised with an empty property name, marking this
               // container's overall error state as possibly changed.
               qualifier.ErrorsChanged += ( s, e2 ) => OnErrorsChanged( string.Empty );
            }
         }

         if ( e.OldItems != null )
         {
            foreach ( Qualifier qualifier in e.OldItems )
            {
               qualifier.ErrorsChanged -= ( s, e2 ) => OnErrorsChanged( string.Empty );
            }
         }
         // Adding or removing qualifiers can create or resolve duplicate names, so all qualifier
         // names are rechecked.
         ValidateQualifierNames();
      } //m_qualifiers_CollectionChanged

      private void m_alarms_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
         if ( e.NewItems != null )
         {
            foreach ( Alarm alarm in e.NewItems )
            {
               alarm.ErrorsChanged += ( s, e2 ) => OnErrorsChanged( string.Empty );
            }
         }

         if ( e.OldItems != null )
         {
            foreach ( Alarm alarm in e.OldItems )
            {
               alarm.ErrorsChanged -= ( s, e2 ) => OnErrorsChanged( string.Empty );
            }
         }
         // Same reasoning for alarm names after any change to Alarms.
         ValidateAlarmNames();
      } //m_alarms_CollectionChanged

      /// <summary>
      /// Runs both name checks, qualifiers first.
      /// </summary>
      internal void Validate()
      {
         ValidateQualifierNames();
         ValidateAlarmNames();
      } //Validate

      internal void ValidateQualifierNames()
      {
         // HasErrors is sampled before and after, so ErrorsChanged fires only when validation
         // flips the overall state. For example, adding a second qualifier with an existing name
         // can turn false into true.
         bool previous = HasErrors;
         foreach ( Qualifier Qualifier in Qualifiers )
         {
            Qualifier.Validate( Qualifiers );
         }
         if ( previous != HasErrors )
         {
            OnErrorsChanged( string.Empty );
         }
      } //ValidateQualifierNames

      internal void ValidateAlarmNames()
      {
         bool previous = HasErrors;
         foreach ( Alarm alarm in Alarms )
         {
            // Each alarm counts matching names across the whole list, so every duplicate is
            // flagged, not only the later one.
            alarm.Validate( Alarms );
         }
         if ( previous != HasErrors )
         {
            OnErrorsChanged( string.Empty );
         }
      } //ValidateAlarmNames

      #endregion Private Methods
   } //AlarmDefinitions Class

   #endregion Public Classes
}
