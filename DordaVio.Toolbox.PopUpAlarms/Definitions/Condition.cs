/*
 * Abstract base of alarm conditions. It fixes the condition's ConditionType at construction,
 * writes and reads only its own version number, and treats two conditions as equal when their
 * types match. Subclasses add their own data and stricter equality.
 */
using System;
using System.IO;

using DordaVio.Toolbox.Controls.Definitions;

using DordaVio.DataAnalysis;
using DordaVio.Toolbox.Controls.Utility;


namespace DordaVio.Toolbox.PopUpAlarms.Definitions
{
   public abstract class Condition : PersistableElement, IEquatable<Condition>
   {
      #region Internal Methods
      internal abstract Condition Clone();
      #endregion

      #region Constructor
      protected Condition(AlarmDefinitions definitions, ConditionType conditionType)
         : base(definitions)
      {
         ConditionType = conditionType;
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
         // Subclasses call this after reading their own version. The stream therefore holds the
         // subclass version, then this version, then the subclass data.
         if ( version > s_currentVersion)
         {
            throw new IOException( PersistableElement.PersistenceVersionTooNew );
         }
      }

      public override void Serialize(BinaryWriter writer)
      {
         if (writer == null)
         {
            throw new ArgumentNullException("writer");
         }

         writer.Write(s_currentVersion);
      }
      #endregion

      #region Public Properties
      /// <summary>
      /// Type of condition.  This is read-only to ensure no condition is ever in an invalid state.
      /// </summary>
      public ConditionType ConditionType
      {
         get;
         private set;
      }
      #endregion

      #region IEquatable<Condition>
      public virtual bool Equals(Condition other)
      {
         // A null condition is never equal. Subclasses cast after this check, relying on the type
         // to identify the class.
         return other != null && ConditionType == other.ConditionType;
      }
      #endregion

      #region Fields
      private const int s_currentVersion = 1;
      #endregion
   }
}
