using System;
using System.IO;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
  /// <summary>
  ///   The class for the Alarm lights.
  /// </summary>
  public abstract class AlarmLights
  {
    #region Constants and Fields

    /// <summary>
    ///   Constant of the "AlarmLights" version.
    /// </summary>
    private const int s_currentVersion = 1;

    #endregion

    #region Constructors

    /// <summary>
    ///   Initializes a new instance of the <see cref="AlarmLights"/> class.
    /// </summary>
    protected AlarmLights()
    {
    }

    #endregion

    #region Abstract Methods

    /// <summary>
    ///   Loads the custom data.
    /// </summary>
    /// <param name="reader">The reader object to read from.</param>
    /// <param name="addErrorMessage">The action to execute if error occurs.</param>
    /// <returns>Result of the load operation.</returns>
    protected abstract bool OnLoad(BinaryReader reader, Action<string> addErrorMessage);

    /// <summary>
    ///   Saves the custom data.
    /// </summary>
    /// <param name="writer">The writer to write to.</param>
    protected abstract void OnSave(BinaryWriter writer);

    #endregion

    #region Static Methods

    /// <summary>
    ///   Creates an AlarmLights object.
    /// </summary>
    /// <param name="mode">The mode for which to create the AlarmLights object.</param>
    /// <returns>An instance of AlarmLights object.</returns>        
    internal static AlarmLights Create(AlarmLightsMode mode)
    {
      AlarmLights alarmLights;
      switch (mode)
      {
        case AlarmLightsMode.LEDConfig:
          // Mode has a private setter, so this factory is where it gets assigned.
          alarmLights = new LedConfigAlarmLights { Mode = mode };
          break;

        case AlarmLightsMode.Custom:
          alarmLights = new CustomPatternAlarmLights { Mode = mode };
          break;

        default:
          // This also fires for an undefined numeric value read from a stream by
          // Create(BinaryReader), so that case throws instead of being reported through
          // addErrorMessage.
          throw new UnexpectedEnumValueException("mode", (int)mode, typeof(AlarmLightsMode));
      }

      return alarmLights;
    }

    /// <summary>
    ///   Loads the AlarmLights.
    /// </summary>
    /// <param name="reader">The reader object to read from.</param>
    /// <param name="addErrorMessage">The action to execute if error occurs.</param>
    /// <returns>Result of the load operation.</returns>
    internal static AlarmLights Create(BinaryReader reader, Action<string> addErrorMessage)
    {
      AlarmLights alarmLights = null;
      // The layout is: version, then mode, then the subclass payload. This mirrors Save.
      var version = reader.ReadInt32();
      if (version <= s_currentVersion)
      {
        var mode = EnumExtensions.ReadEnum<AlarmLightsMode>(reader);
        alarmLights = Create(mode);

        // now read the subclass contents, we don't expect this to fail, but just in case...
        if (!alarmLights.Load(reader, addErrorMessage))
        {
          // The caller gets null both for a version that is too new and for a failed subclass
          // read.
          alarmLights = null;
        }
      }
      else
      {
        addErrorMessage(BlobResources.PersistenceVersionTooNew);
      }

      return alarmLights;
    }

    #endregion

    #region Methods

    /// <summary>
    ///   Loads the AlarmLights.
    /// </summary>
    /// <param name="reader">The reader object to read from.</param>
    /// <param name="addErrorMessage">The action to execute if error occurs.</param>
    /// <returns><c>True</c> if successful otherwise <c>False</c>.</returns>
    private bool Load(BinaryReader reader, Action<string> addErrorMessage)
    {
      // Set before the subclass reads, so the object is read-only even if OnLoad fails.
      IsReadOnly = true;

      return OnLoad(reader, addErrorMessage);
    }

    /// <summary>
    ///   Saves the AlarmLights.
    /// </summary>
    /// <param name="writer">The writer to write to.</param>
    internal void Save(BinaryWriter writer)
    {
      writer.Write(s_currentVersion);

      // Mode must be written before OnSave, because Create(BinaryReader) needs it to pick the
      // subclass before reading the payload.
      EnumExtensions.Write(writer, Mode);
      OnSave(writer);
    }

    #endregion

    #region Properties

    /// <summary>
    ///   Gets a value indicating whether the object is in read-only mode.
    /// </summary>
    public bool IsReadOnly
    {
      get;
      private set;
    }
    
    /// <summary>
    ///   Gets the mode of the alarm lights.
    /// </summary>        
    public AlarmLightsMode Mode
    {
      get;
      private set;
    }

    #endregion
  }
}
