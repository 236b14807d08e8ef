/*
 * Adds its own version stamp after the base playback settings when they are persisted, and on
 * reading rejects any stamp newer than the one it writes.
 */
using System.IO;

using DordaVio.Toolbox.TelemetryConverter.Input;

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.PdsLog
{
  public sealed class PdsLogTelemetryInputSettings : PlaybackTelemetryInputSettings
  {
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(s_currentVersion);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      // Must follow base.Read so that reading matches the order Write uses.
      var version = reader.ReadUInt32();
      if (version > s_currentVersion)
      {
        throw new PersistenceVersionTooNewException();
      }
    }

    #region Private Constants

    private const uint s_currentVersion = 1u;

    #endregion
  }
}
