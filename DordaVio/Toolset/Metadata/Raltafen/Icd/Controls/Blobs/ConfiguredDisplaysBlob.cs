/*
 * Keeps an ordered list of configured displays, each a DisplayIdentifier pairing a name with a
 * type, and stores it as a named blob in a small versioned binary layout: an Int32 version, an
 * Int32 count, then each identifier as DisplayIdentifier writes itself. OnLoad and OnSave are the
 * base class's persistence hooks and OnReset empties the list. AddDisplay is the only member here
 * that grows the list, and it refuses duplicate names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
   // Version 1:  Initial version

   public sealed class ConfiguredDisplaysBlob : Blob
   {
//------------------------------------------------------------------------------------
      public
      ConfiguredDisplaysBlob()
         : base(s_name)
      {
      }
//------------------------------------------------------------------------------------
      public
      ConfiguredDisplaysBlob(BlobLoader loader)
         : this()
      {
         // Init comes from the Blob base and fills this instance from the loader, after the
         // parameterless constructor has passed the blob name to the base.
         Init(loader);
      }
//------------------------------------------------------------------------------------
      protected override void
      OnReset()
      {
         m_displays.Clear();
      }
//------------------------------------------------------------------------------------
      protected override bool
      OnLoad(BinaryReader reader)
      {
         var success = false;
         // Any version up to 1 is accepted; a newer one adds an error message and returns false
         // with the list untouched.
         var version = reader.ReadInt32();
         if (version <= s_currentVersion)
         {
            var count = reader.ReadInt32();
            for (var x = 0; x < count; ++x)
            {
               // Identifiers are appended, not replaced, and no duplicate check is made here,
               // unlike AddDisplay; OnReset is what empties the list.
               m_displays.Add(new DisplayIdentifier(reader));
            }
            success = true;
         }
         else
         {
            AddErrorMessage(BlobResources.PersistenceVersionTooNew);
         }
         return success;
      }
//------------------------------------------------------------------------------------
      protected override void
      OnSave(BinaryWriter writer)
      {
         writer.Write(s_currentVersion);

         writer.Write(m_displays.Count);
         foreach (var display in m_displays)
         {
            display.Save(writer);
         }
      }
//------------------------------------------------------------------------------------
      public IEnumerable<DisplayIdentifier>
      Displays
      {
         // Each call wraps the live list in a new read-only view, so callers see later additions
         // but cannot add through it.
         get { return new ReadOnlyCollection<DisplayIdentifier>(m_displays); }
      }
//------------------------------------------------------------------------------------
      public void
      AddDisplay(string name, string type)
      {
         if (IsReadOnly)
         {
            throw new InvalidOperationException();
         }
         // Empty strings are rejected with ArgumentNullException too, not only null.
         if (String.IsNullOrEmpty(name))
         {
            throw new ArgumentNullException("name");
         }
         if (String.IsNullOrEmpty(type))
         {
            throw new ArgumentNullException("type");
         }
         // Names are compared with ==, an ordinal, case-sensitive match, so "Main" and "main" can
         // both be added.
         if (m_displays.Any(id => id.DisplayName == name))
         {
            throw new ArgumentException("A display with this name has already been added");
         }
         m_displays.Add(new DisplayIdentifier(name, type));
      }
//------------------------------------------------------------------------------------
      private readonly List<DisplayIdentifier> m_displays = new List<DisplayIdentifier>();
//------------------------------------------------------------------------------------
      private const int s_currentVersion = 1;
      private const string s_name = "ConfiguredDisplays";
   }
}
