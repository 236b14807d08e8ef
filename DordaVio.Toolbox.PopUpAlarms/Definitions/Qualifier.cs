using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;

namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   using DordaVio.Toolbox.Controls.Definitions;

   /// <summary>
   /// A named condition that alarms can require (e.g. "Car Moving"): a group of conditions, all or
   /// any of which must hold. Its name must be unique among the qualifiers of its
   /// AlarmDefinitions, where alarms refer to it by name.
   /// </summary>
   public class Qualifier : Definition
   {
      #region Fields

      private const int s_currentVersion = 1;
      private const string s_clipboardFormat = "Tbx Pop-Up Alarm Qualifier Definition";

      #endregion Fields

      #region Constructor

      internal Qualifier( AlarmDefinitions definitions )
         : base( definitions, () => definitions.Qualifiers.Select( q => q.Name ) )
      {
         Definitions = definitions;
         Condition = new GroupCondition( definitions );
         Condition.ErrorsChanged += Condition_ErrorsChanged;
      } //Qualifier

      #endregion Constructor

      #region Public Properties

      public AlarmDefinitions Definitions { get; }

      public GroupCondition Condition { get; private set; }

      public override bool HasErrors
      {
         get { return Condition.HasErrors || base.HasErrors; }
      } //HasErrors

      #endregion Public Properties

      #region Overrides

      protected override string ClipboardFormat
      {
         get { return s_clipboardFormat; }
      } //ClipboardFormat

      protected override void OnNameChanged()
      {
         base.OnNameChanged();
         // Alarms refer to qualifiers by name, and names must stay unique in the list.
         Definitions.ValidateQualifierNames();
         FirePersistedStateChanged();
      } //OnNameChanged

      /// <summary>
      /// Writes the version, the name and the condition.
      /// </summary>
      public override void Serialize( BinaryWriter writer )
      {
         if ( writer == null )
         {
            throw new ArgumentNullException( "writer" );
         }
         writer.Write( s_currentVersion );
         writer.Write( Name );
         Condition.Serialize( writer );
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
         Name = reader.ReadString();
         Condition.Deserialize( reader );
      } //Deserialize

      protected override Definition Create( Definitions parent )
      {
         return new Qualifier( (AlarmDefinitions) parent );
      } //Create

      #endregion Overrides

      #region Internal Methods

      /// <summary>
      /// A blank name wins over a duplicate one; the count includes this qualifier.
      /// </summary>
      internal void Validate( IEnumerable<Qualifier> qualifiers )
      {
         if ( string.IsNullOrWhiteSpace( Name ) )
         {
            SetPropertyError( "Name", DordaVio.Toolbox.Controls.Definitions.DefinitionsResources.NoNameSet );
            return;
         }
         if ( qualifiers.Count( q => q.Name == Name ) > 1 )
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
         OnErrorsChanged( "Condition" );
      } //Condition_ErrorsChanged

      #endregion Private Methods
   } //Qualifier Class
}
