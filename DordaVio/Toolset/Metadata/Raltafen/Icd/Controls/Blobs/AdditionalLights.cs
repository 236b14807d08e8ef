using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
  /// <summary>
  ///   A class for Additional Lights.
  /// </summary>
  public sealed class AdditionalLights
  {
    /// <summary>
    ///   Constant of the "AdditionalLights" version.
    /// </summary>
    private const int s_currentVersion = 1;

    /// <summary>
    ///   Loads the Additional Lights.
    /// </summary>
    /// <param name="reader">The reader object to read from.</param>
    /// <param name="addErrorMessage">The action to execute if error occurs.</param>
    /// <returns>Result of the load operation.</returns>
    internal bool Load(BinaryReader reader, Action<string> addErrorMessage)
    {
      bool result = true;
      var version = reader.ReadInt32();
      // Any version up to the current one is read with this layout. A newer version is rejected
      // after only the version number has been consumed.
      if (version <= s_currentVersion)
      {
        var ledCount = reader.ReadInt32();
        for (var index = 0; index < ledCount; index++)
        {
          // Load appends to the existing list and does not clear it first.
          m_leds.Add(reader.ReadString());
        }
      }
      else
      {
        addErrorMessage(BlobResources.PersistenceVersionTooNew);
        result = false;
      }

      return result;
    }

    /// <summary>
    ///   Saves the Additional Lights.
    /// </summary>
    /// <param name="writer">The writer to write to.</param>
    internal void Save(BinaryWriter writer)
    {
      writer.Write(s_currentVersion);
      writer.Write(m_leds.Count);
      foreach (var led in m_leds)
      {
        writer.Write(led);
      }
    }

    /// <summary>
    ///   Gets the LEDs.
    /// </summary>
    public IList<string> Leds
    {
      get
      {
        // This is a read-only view over the live list, so later AddLed calls show through it.
        return new ReadOnlyCollection<string>(m_leds);
      }
    }

    /// <summary>
    ///   Adds the specified Led to the Display.
    /// </summary>
    /// <param name="channel">The led name.</param>
    /// <exception cref="ArgumentNullException">value is null.</exception>
    public void AddLed(string channel)
    {
      // Null is rejected here because Save writes each name with BinaryWriter.Write(string), which
      // throws on null.
      if (channel == null)
      {
        throw new ArgumentNullException("channel");
      }

      m_leds.Add(channel);
    }

    /// <summary>
    /// The collection of LEDs that are contained on the display.
    /// </summary>
    private readonly List<string> m_leds = new List<string>();
  }
}
