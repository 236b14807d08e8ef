/*
 * Describes alarm lights driven by a pattern channel, with separate left and right LED lists, and
 * persists them in a versioned binary layout: an Int32 version, the pattern channel string, then
 * the left list and the right list, each as an Int32 count followed by the LEDs as Led writes
 * them. Loading goes through Led.Create, which reports problems through the supplied callback. The
 * public AddLed overloads check IsReadOnly, build a Led from a color or a channel name, and hand
 * it to a private overload that files it under Left or Right.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
   // Version 1:  Initial version

   public sealed class CustomPatternAlarmLights : AlarmLights
   {
//------------------------------------------------------------------------------------
      private const int s_currentVersion = 1;

//------------------------------------------------------------------------------------
      internal
      CustomPatternAlarmLights()
      {
      }
//------------------------------------------------------------------------------------
      protected override bool
      OnLoad(BinaryReader reader, Action<string> addErrorMessage)
      {
         var success = false;
         var version = reader.ReadInt32();
         // A version newer than 1 skips all reading and returns false.
         if (version <= s_currentVersion)
         {
            m_patternChannel = reader.ReadString();
            // The && short-circuits: if any left LED fails to load, the right list is not read at
            // all and false is returned.
            success = LoadLeds(reader, m_leftLeds, addErrorMessage) &&
               LoadLeds(reader, m_rightLeds, addErrorMessage);
         }
         return success;
      }
//------------------------------------------------------------------------------------
      private static bool
      LoadLeds(BinaryReader reader, List<Led> leds, Action<string> addErrorMessage)
      {
         // A null from Led.Create marks a failed entry; it is skipped and the loop still runs to
         // the full count, so the list keeps only the good LEDs. With a count of 3 and the second
         // entry failing, two LEDs are added and false is returned.
         var allSuccessful = true;
         var count = reader.ReadInt32();
         for (var x = 0; x < count; ++x)
         {
            var led = Led.Create(reader, addErrorMessage);
            if (led != null)
            {
               leds.Add(led);
            }
            else
            {
               allSuccessful = false;
            }
         }
         return allSuccessful;
      }
//------------------------------------------------------------------------------------
      protected override void
      OnSave(BinaryWriter writer)
      {
         writer.Write(s_currentVersion);
         // Written through the property, which reads the same field OnLoad fills.
         writer.Write(PatternChannel);
         SaveLeds(writer, m_leftLeds);
         SaveLeds(writer, m_rightLeds);
      }
//------------------------------------------------------------------------------------
      private static void
      SaveLeds(BinaryWriter writer, List<Led> leds)
      {
         writer.Write(leds.Count);
         foreach (Led led in leds)
         {
            led.Save(writer);
         }
      }
//------------------------------------------------------------------------------------
      public string
      PatternChannel
      {
         get { return m_patternChannel; }
         set
         {
            if (IsReadOnly)
            {
               throw new InvalidOperationException();
            }

            m_patternChannel = value;
         }
      }
//------------------------------------------------------------------------------------
      public IList<Led>
      LeftLeds
      {
         // Read-only wrapper over the live list; adding through it throws NotSupportedException,
         // so new LEDs must go through AddLed.
         get { return new ReadOnlyCollection<Led>(m_leftLeds); }
      }
//------------------------------------------------------------------------------------
      public IList<Led>
      RightLeds
      {
         get { return new ReadOnlyCollection<Led>(m_rightLeds); }
      }
//------------------------------------------------------------------------------------
      public void
      AddLed(int color, AlarmLightLocation location)
      {
         if (IsReadOnly)
         {
            throw new InvalidOperationException();
         }
         AddLed(new Led(color), location);
      }
//------------------------------------------------------------------------------------
      public void
      AddLed(string channel, AlarmLightLocation location)
      {
         if (IsReadOnly)
         {
            throw new InvalidOperationException();
         }
         // Empty channel names are rejected as well as null, both with ArgumentNullException.
         if (String.IsNullOrEmpty(channel))
         {
            throw new ArgumentNullException("channel");
         }
         AddLed(new Led(channel), location);
      }
//------------------------------------------------------------------------------------
      private void
      AddLed(Led led, AlarmLightLocation location)
      {
         // Only Left and Right are valid; any other value, such as a cast integer, throws
         // UnexpectedEnumValueException and nothing is added.
         switch (location)
         {
            case AlarmLightLocation.Left: m_leftLeds.Add(led); break;
            case AlarmLightLocation.Right: m_rightLeds.Add(led); break;
            default: throw new UnexpectedEnumValueException("location", (int)location, typeof(AlarmLightLocation));
         }
      }
//------------------------------------------------------------------------------------
      private readonly List<Led> m_leftLeds = new List<Led>();
      private readonly List<Led> m_rightLeds = new List<Led>();
      /// <summary>
      /// Starts as an empty string rather than null.
      /// </summary>
      private string m_patternChannel = String.Empty;
   }
}
