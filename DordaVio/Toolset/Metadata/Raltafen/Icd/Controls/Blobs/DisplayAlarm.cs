using System;
using System.Diagnostics;
using System.IO;

namespace DordaVio.Toolset.Metadata.Raltafen.Icd.Controls.Blobs
{
  /// <summary>
  ///   Defines the type that is held within the collection.
  /// </summary>
  [DebuggerDisplay("{Name}")]
  public sealed class DisplayAlarm
  {
    /// <summary>
    ///   Constant of the "DisplayAlarm" version.
    /// </summary>
    private const int s_currentVersion = 1;

    /// <summary>
    ///   Initializes a new instance of the <see cref="DisplayAlarm"/> class.
    /// </summary>
    internal DisplayAlarm()
    {
    }

    /// <summary>
    ///   Loads the DisplayAlarm.
    /// </summary>
    /// <param name="reader">The reader to read from.</param>
    /// <param name="addErrorMessage">The action is used to report validation error messages.</param>
    /// <returns><c>True</c> if successful otherwise <c>False</c>.</returns>
    internal bool Load(BinaryReader reader, Action<string> addErrorMessage)
    {
      var result = false;

      // The object is locked before the version check, so even a rejected load leaves it
      // read-only.
      IsReadOnly = true;
      var version = reader.ReadInt32();
      if (version <= s_currentVersion)
      {
        result = true;
        // These reads must match the write order in Save exactly. Strings are length-prefixed, so
        // swapping two fields would misassign both, and adding or removing one would misalign
        // every field read after it.
        m_name = reader.ReadString();
        m_alarm = reader.ReadString();
        m_shortText = reader.ReadString();
        m_longText = reader.ReadString();
        m_isTriggeredChannel = reader.ReadString();
        m_displayChannel = reader.ReadString();
      }
      else
      {
        // The result stays false and the fields keep their empty defaults.
        addErrorMessage(BlobResources.PersistenceVersionTooNew);
      }

      return result;
    }

    /// <summary>
    ///   Saves the DisplayAlarm.
    /// </summary>
    /// <param name="writer">The writer to write to.</param>
    internal void Save(BinaryWriter writer)
    {
      // The version is written first so that Load can reject a newer format before reading any
      // field.
      writer.Write(s_currentVersion);
      // No field is ever null, because the initializers and setters substitute an empty string and
      // BinaryWriter.Write(string) throws on null.
      writer.Write(m_name);
      writer.Write(m_alarm);
      writer.Write(m_shortText);
      writer.Write(m_longText);
      writer.Write(m_isTriggeredChannel);
      writer.Write(m_displayChannel);
    }

    /// <summary>
    ///   Gets a value indicating whether the object is read-only.
    /// </summary>
    public bool IsReadOnly
    {
      // Only Load sets this, and nothing clears it. Only instances that were built directly, never
      // loaded, can be edited.
      get;
      private set;
    }

    /// <summary>
    ///   Gets or sets the name.
    /// </summary>
    /// <exception cref="InvalidOperationException">The object is read-only.</exception>
    public String Name
    {
      get
      {
        return m_name;
      }

      set
      {
        // All setters in this class share this guard and the null-to-empty rule below.
        if (IsReadOnly)
        {
          throw new InvalidOperationException();
        }

        m_name = value ?? string.Empty;
      }
    }

    /// <summary>
    ///   Gets or sets the alarm name.
    /// </summary>
    /// <exception cref="InvalidOperationException">The object is read-only.</exception>
    public String Alarm
    {
      get
      {
        return m_alarm;
      }

      set
      {
        if (IsReadOnly)
        {
          throw new InvalidOperationException();
        }

        m_alarm = value ?? string.Empty;
      }
    }

    /// <summary>
    ///   Gets or sets the short text.
    /// </summary>
    /// <exception cref="InvalidOperationException">The object is read-only.</exception>
    public String ShortText
    {
      get
      {
        return m_shortText;
      }

      set
      {
        if (IsReadOnly)
        {
          throw new InvalidOperationException();
        }

        m_shortText = value ?? string.Empty;
      }
    }

    /// <summary>
    ///   Gets or sets the long text.
    /// </summary>
    /// <exception cref="InvalidOperationException">The object is read-only.</exception>
    public String LongText
    {
      get
      {
        return m_longText;
      }

      set
      {
        if (IsReadOnly)
        {
          throw new InvalidOperationException();
        }

        m_longText = value ?? string.Empty;
      }
    }

    /// <summary>
    ///   Gets or sets the channel that indicates whether the alarm is triggered.
    /// </summary>
    /// <exception cref="InvalidOperationException">The object is read-only.</exception>
    public String IsTriggeredChannel
    {
      get
      {
        return m_isTriggeredChannel;
      }

      set
      {
        if (IsReadOnly)
        {
          throw new InvalidOperationException();
        }

        m_isTriggeredChannel = value ?? string.Empty;
      }
    }

    /// <summary>
    ///   Gets or sets the display channel.
    /// </summary>
    /// <exception cref="InvalidOperationException">The object is read-only.</exception>
    public String DisplayChannel
    {
      get
      {
        return m_displayChannel;
      }

      set
      {
        if (IsReadOnly)
        {
          throw new InvalidOperationException();
        }

        m_displayChannel = value ?? string.Empty;
      }
    }

    /// <summary>
    /// The name of the Item.
    /// </summary>
    private string m_name = string.Empty;

    /// <summary>
    /// The Alarm name.
    /// </summary>
    private string m_alarm = string.Empty;

    /// <summary>
    /// The short text.
    /// </summary>
    private string m_shortText = string.Empty;

    /// <summary>
    /// The long text.
    /// </summary>
    private string m_longText = string.Empty;

    /// <summary>
    /// The IsTriggered channel.
    /// </summary>
    private string m_isTriggeredChannel = string.Empty;

    /// <summary>
    /// The Display channel.
    /// </summary>
    private string m_displayChannel = string.Empty;
  }
}
