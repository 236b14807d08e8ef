/*
 * Defines one pop-up alarm inside an AlarmDefinitions parent, holding display settings, guard
 * times, a comparison condition and references to qualifiers by name. The alarm listens to the
 * parent's qualifier list and to each qualifier's name changes, so every reference is rechecked
 * against the qualifiers that currently exist. It also passes condition and reference error
 * changes on through its own ErrorsChanged. Condition and reference errors count only while the
 * alarm is enabled. Serialize and Deserialize handle the same fields in the same order, and the
 * parent must load its qualifiers before its alarms.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.Specialized;
using DordaVio;
using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   using DordaVio.Toolbox.Controls.Definitions;

   #region Public Classes

   public class Alarm : Definition
   {
      #region Nested Types

      /// <summary>
      /// Refers to a qualifier by name only. Two references are equal when their names match, and a
      /// reference carries its own error when no qualifier with that name exists.
      /// </summary>
      public class QualifierReference : NotifyPropertyChangedBase, IEquatable<QualifierReference>
      {
         #region Constructor

         public QualifierReference( string name )
         {
            Name = name;
         } //QualifierReference

         #endregion Constructor

         #region Public Properties

         public string Name { get; private set; }

         #endregion Public Properties

         #region Public Methods

         public bool Equals( QualifierReference other )
         {
            return other != null && Name == other.Name;
         } //Equals

         public override bool Equals( object obj )
         {
            return Equals( obj as QualifierReference );
         } //Equals

         public override int GetHashCode()
         {
            // A null name hashes to 0, which stays consistent with Equals, where two null-named
            // references compare equal.
            return (Name == null) ? 0 : Name.GetHashCode();
         } //GetHashCode

         public override string ToString()
         {
            return Name;
         } //ToString

         #endregion Public Methods

         #region Internal Methods

         /// <summary>
         /// Sets an error on Name when no qualifier in the given set has exactly this name, using
         /// case-sensitive string equality, and clears it otherwise. An empty set always yields the
         /// error.
         /// </summary>
         internal void Validate( IEnumerable<Qualifier> qualifiers )
         {
            if ( !qualifiers.Any( q => q.Name == Name ) )
            {
               SetPropertyError( "Name", DefinitionsResources.InvalidQualifier );
            }
            else
            {
               ClearPropertyError( "Name" );
            }
         } //Validate

         #endregion Internal Methods
      } //QualifierReference Class

      #endregion Nested Types

      #region Fields

      /// <summary>
      /// Written at the head of every serialized alarm; Deserialize rejects data whose stored
      /// version is larger.
      /// </summary>
      private const int s_currentVersion = 1;
      /// <summary>
      /// Custom clipboard format name shared by copy, paste and CanPasteFromClipboard.
      /// </summary>
      private const string s_clipboardFormat = "Tbx Pop-Up Alarm Definition";

      private bool m_isEnabled;
      private string m_comment = string.Empty;
      private Color m_color = Colors.Red;
      private QuantifiedName m_displayChannel;
      private AlarmHeadline m_headline;
      private string m_customText = string.Empty;
      private TimeSpan m_guardTime;
      private TimeSpan m_reTriggerGuardTime;
      /// <summary>
      /// Readonly, so the collection-changed subscription made in the constructor stays attached to
      /// the only list this alarm uses.
      /// </summary>
      private readonly ObservableCollection<QualifierReference> m_qualifiers = new ObservableCollection<QualifierReference>();

      #endregion Fields

      #region Constructor

      /// <summary>
      /// The base receives a function that lists the names of all alarms in the parent; the lambda
      /// reads the list each time it is called.
      /// </summary>
      internal Alarm( AlarmDefinitions definitions )
         : base( definitions, () => definitions.Alarms.Select( a => a.Name ) )
      {
         Definitions = definitions;
         // Subscribing to the parent's qualifier list lets references be revalidated when
         // qualifiers are added or removed.
         Definitions.Qualifiers.CollectionChanged += Definitions_Qualifiers_CollectionChanged;
         Condition = new ComparisonCondition( definitions );
         Condition.ErrorsChanged += Condition_ErrorsChanged;
         // Hooked before any reference exists, so every reference added later, including by
         // Deserialize, is validated on arrival.
         m_qualifiers.CollectionChanged += m_qualifiers_CollectionChanged;
         
         // Qualifiers that already exist get a rename handler here; later arrivals get one through
         // Definitions_Qualifiers_CollectionChanged.
         HookUpQualifiers( Definitions.Qualifiers );
      } //Alarm

      #endregion Constructor

      #region Public Properties

      public AlarmDefinitions Definitions { get; }

      protected override void OnNameChanged()
      {
         base.OnNameChanged();
         // A rename can create or remove a duplicate among sibling alarms, so every alarm name in
         // the parent is rechecked, not only this one.
         Definitions.ValidateAlarmNames();
      }

      public String Comment
      {
         get { return m_comment; }
         set
         {
            // BinaryWriter.Write(string) throws on null, so null is stored as an empty string,
            // which keeps Serialize able to write it.
            if ( value == null )
            {
               value = string.Empty;
            }

            if ( value != m_comment )
            {
               m_comment = value;
               OnPropertyChanged( "Comment" );
            }
         }
      } //Comment

      public bool IsEnabled
      {
         get { return m_isEnabled; }
         set
         {
            if ( value != m_isEnabled )
            {
               m_isEnabled = value;
               OnIsEnabledChanged();
            }
         }
      } //IsEnabled

      private void OnIsEnabledChanged()
      {
         OnPropertyChanged( "IsEnabled" );
         // An empty property name signals that the overall error state may have changed, since
         // HasErrors counts condition and qualifier errors only while enabled.
         OnErrorsChanged( string.Empty );
      } //OnIsEnabledChanged

      public ComparisonCondition Condition { get; private set; }

      public TimeSpan GuardTime
      {
         get { return m_guardTime; }
         set
         {
            if ( value != m_guardTime )
            {
               m_guardTime = value;
               OnPropertyChanged( "GuardTime" );
            }
         }
      } //GuardTime

      public TimeSpan ReTriggerGuardTime
      {
         get { return m_reTriggerGuardTime; }
         set
         {
            if ( value != m_reTriggerGuardTime )
            {
               m_reTriggerGuardTime = value;
               OnPropertyChanged( "ReTriggerGuardTime" );
            }
         }
      }

      public Color Color
      {
         get { return m_color; }
         set
         {
            if ( value != m_color )
            {
               m_color = value;
               OnPropertyChanged( "Color" );
            }
         }
      } //Color

      public QuantifiedName DisplayChannel
      {
         get { return m_displayChannel; }
         set
         {
            if ( value != m_displayChannel )
            {
               m_displayChannel = value;
               OnPropertyChanged( "DisplayChannel" );
            }
         }
      } //DisplayChannel

      public AlarmHeadline Headline
      {
         get { return m_headline; }
         set
         {
            if ( value != m_headline )
            {
               m_headline = value;
               // HeadlineChanged is raised before the PropertyChanged notification for Headline.
               if ( HeadlineChanged != null )
               {
                  HeadlineChanged.Invoke( this, EventArgs.Empty );
               }
               OnPropertyChanged( "Headline" );
            }
         }
      } //Headline

      public event EventHandler HeadlineChanged;

      public string CustomText
      {
         get { return m_customText; }
         set
         {
            if ( value == null )
            {
               value = string.Empty;
            }

            if ( value != m_customText )
            {
               m_customText = value;
               OnPropertyChanged( "CustomText" );
            }
         }
      } //CustomText

      /// <summary>
      /// Exposed as IEnumerable; in this code the list changes only through AddQualifier,
      /// RemoveQualifier and Deserialize.
      /// </summary>
      public IEnumerable<QualifierReference> Qualifiers
      {
         get { return m_qualifiers; }
      } //Qualifiers

      public override bool HasErrors
      {
         get
         {
            // Example: a disabled alarm whose condition has errors reports false, unless
            // base.HasErrors is true.
            bool hasErrors = false;
            if ( IsEnabled )
            {
               hasErrors = Condition.HasErrors || Qualifiers.Any( q => q.HasErrors );
            }

            return hasErrors || base.HasErrors;
         }
      } //HasErrors

      #endregion Public Properties

      #region Overrides

      protected override string ClipboardFormat
      {
         get { return s_clipboardFormat; }
      } //ClipboardFormat

      #endregion

      #region Public Methods

      public override void Serialize( BinaryWriter writer )
      {
         if ( writer == null )
         {
            throw new ArgumentNullException( "writer" );
         }

         // Version
         writer.Write( s_currentVersion );

         // Fields
         writer.Write( Name );
         writer.Write( m_comment );
         writer.Write( m_isEnabled );
         // The field order here must match Deserialize exactly; the condition writes its own data
         // between the enabled flag and the color.
         Condition.Serialize( writer );
         writer.Write( m_color );
         writer.Write( m_displayChannel );
         writer.WriteEnum( m_headline );
         writer.Write( m_customText );
         writer.Write( m_guardTime );
         writer.Write( m_reTriggerGuardTime );

         // Qualifiers
         writer.Write( m_qualifiers.Count );
         // Only each reference's name is written, after the count, so Deserialize rebuilds
         // references by name.
         foreach ( QualifierReference qualifier in m_qualifiers )
         {
            writer.Write( qualifier.ToString() );
         }
      } //Serialize

      public override void Deserialize( BinaryReader reader )
      {
         if ( reader == null )
         {
            throw new ArgumentNullException( "reader" );
         }

         // Equal or older versions are accepted; a larger version throws IOException.
         int version = reader.ReadInt32();
         if ( version > s_currentVersion )
         {
            throw new IOException( PersistenceVersionTooNew );
         }

         // Fields
         Name = reader.ReadString();
         // Except Name, which goes through its property, fields are assigned directly, so no
         // property-changed notifications are raised for them while loading.
         m_comment = reader.ReadString();
         m_isEnabled = reader.ReadBoolean();
         Condition.Deserialize( reader );
         m_color = reader.ReadColor();
         m_displayChannel = reader.ReadQuantifiedName();
         m_headline = reader.ReadEnum<AlarmHeadline>();
         m_customText = reader.ReadString();
         m_guardTime = reader.ReadTimeSpan();
         m_reTriggerGuardTime = reader.ReadTimeSpan();

         // Qualifiers - Qualifiers are always loaded prior to Alarms.
         int qualifierCount = reader.ReadInt32();
         for ( int index = 0; index < qualifierCount; index++ )
         {
            // Each added reference is validated against the parent's qualifiers through
            // m_qualifiers_CollectionChanged, so those qualifiers must already be present.
            m_qualifiers.Add( new QualifierReference( reader.ReadString() ) );
         }

         // If the Alarm has errors, always disable it
         if ( HasErrors )
         {
            // Runs after all fields are read, because HasErrors depends on the condition and on
            // the validated references. Going through IsEnabled also raises its notifications.
            IsEnabled = false;
         }
      } //Deserialize

      public static bool CanPasteFromClipboard
      {
         // Checks only that data in this alarm's custom format is on the clipboard.
         get { return Clipboard.ContainsData( s_clipboardFormat ); }
      } //CanPasteFromClipboard

      #endregion Public Methods

      #region Protected Methods

      protected override Definition CreateNew( Definitions newParent )
      {
         // The parent must be an AlarmDefinitions; any other Definitions type makes the cast throw
         // InvalidCastException.
         return new Alarm( (AlarmDefinitions) newParent );
      } //CreateNew

      protected override Definition Create( Definitions parent )
      {
         // Same construction as CreateNew: a new alarm with default field values attached to the
         // given parent.
         return new Alarm( (AlarmDefinitions) parent );
      } //Create

      #endregion Protected Methods

      #region Internal Methods

      internal void AddQualifier( string name )
      {
         // Null, empty and already-present names are ignored, so this method never adds a second
         // reference with the same name.
         if ( !string.IsNullOrEmpty( name ) && !m_qualifiers.Any( q => q.Name == name ) )
         {
            m_qualifiers.Add( new QualifierReference( name ) );
         }
      } //AddQualifier

      internal void RemoveQualifier( string name )
      {
         if ( !string.IsNullOrEmpty( name ) )
         {
            // Only the first match is removed; a name that is not present leaves the list
            // unchanged.
            QualifierReference qualifier = m_qualifiers.FirstOrDefault( q => q.Name == name );
            if ( qualifier != null )
            {
               m_qualifiers.Remove( qualifier );
            }
         }
      } //RemoveQualifier

      internal void Validate( IEnumerable<Alarm> alarms )
      {
         // A missing or whitespace-only name wins over the duplicate check, and only one Name
         // error is set.
         if ( string.IsNullOrWhiteSpace( Name ) )
         {
            SetPropertyError( "Name", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NoNameSet );
            return;
         }
         // The list includes this alarm, so a count of 1 means unique. Example: names A, A, B give
         // both A alarms DuplicateName and leave B clear.
         if ( alarms.Count( a => a.Name == Name ) > 1 )
         {
            SetPropertyError( "Name", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.DuplicateName );
            return;
         }
         ClearPropertyError( "Name" );
      } //Validate

      #endregion Internal Methods

      #region Private Methods

      private void Condition_ErrorsChanged( object sender, DataErrorsChangedEventArgs e )
      {
         // Re-raises the condition's error change under the name "Condition" so that listeners to
         // this alarm see it.
         OnErrorsChanged( "Condition" );
      } //Condition_ErrorsChanged

      private void Definitions_Qualifiers_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
         // Newly added qualifiers get a rename handler, so renaming them later revalidates the
         // references.
         if ( e.NewItems != null )
         {
            HookUpQualifiers( e.NewItems.Cast<Qualifier>() );
         }

         if ( e.OldItems != null )
         {
            UnHookQualifiers( e.OldItems.Cast<Qualifier>() );
         }

         // After any change to the parent's qualifier set, every reference is rechecked, so
         // references to a removed qualifier's name go into error.
         ValidateQualifiers( m_qualifiers );
      } //Definitions_Qualifier_CollectionChanged

      private void HookUpQualifiers( IEnumerable<Qualifier> qualifiers )
      {
         foreach ( Qualifier qualifier in qualifiers )
         {
            // Any rename of a hooked qualifier rechecks all of this alarm's references.
            qualifier.NameChanged += ( s, e ) => ValidateQualifiers( m_qualifiers );
         }
      } //HookUpQualifiers

      private void UnHookQualifiers( IEnumerable<Qualifier> qualifiers )
      {
         foreach ( Qualifier qualifier in qualifiers )
         {
            qualifier.NameChanged -= ( s, e ) => ValidateQualifiers( m_qualifiers );
         }
      } //UnHookQualifiers

      private void m_qualifiers_CollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
      {
         if ( e.NewItems != null )
         {
            // Only the newly added references are validated; ValidateQualifiers then raises
            // ErrorsChanged for "Qualifiers".
            ValidateQualifiers( e.NewItems.Cast<QualifierReference>() );
         }

         if ( e.OldItems != null )
         {
            // A removal needs no validation, but the removed reference may have held the only
            // error, so HasErrors can change.
            OnErrorsChanged( "Qualifiers" );
         }
      } //m_qualifiers_CollectionChanged

      private void ValidateQualifiers( IEnumerable<QualifierReference> qualifiers )
      {
         foreach ( QualifierReference qualifierReference in qualifiers )
         {
            // Each reference is checked against the parent's full qualifier list, then one
            // ErrorsChanged is raised for the whole batch.
            qualifierReference.Validate( Definitions.Qualifiers );
         }

         OnErrorsChanged( "Qualifiers" );
      } //ValidateQualifiers

      #endregion Private Methods
   } //Alarm Class

   #endregion Public Classes
}
