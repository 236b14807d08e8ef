/*
 * Holds the settings of a playback telemetry input: source, update interval, looping, distance
 * channel name and playback rate. Each setter stores a value and raises PropertyChanged only when
 * it differs from the stored one. Write and Read persist the settings as a version number followed
 * by the five values in one fixed order, so the two methods must be changed together. Read assigns
 * through the setters, so loading raises a notification for each value that differs.
 */
using System.ComponentModel;
using System.IO;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  public class PlaybackTelemetryInputSettings : INotifyPropertyChanged
  {
    private string m_source;
    private bool m_loop;
    /// <summary>
    /// Format version that Write puts first; Read rejects any larger number and reads any equal or
    /// smaller one with the same layout.
    /// </summary>
    private const uint s_currentVersion = 1;
    /// <summary>
    /// Defaults for a new instance: 100 ms interval, rate 1.0 and channel "Distance".
    /// </summary>
    private int m_updateIntervalMilliseconds = 100;
    private string m_distanceChannel = "Distance";
    private double m_playbackRate = 1.0;

    public PlaybackTelemetryInputSettings()
    {
    }

    public string Source
    {
      get
      {
        return this.m_source;
      }
      set
      {
        // Ordinal string comparison, so assigning an equal string, or null over null, raises
        // nothing.
        if (!(value != this.m_source))
          return;
        this.m_source = value;
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged == null)
          return;
        propertyChanged(this, new PropertyChangedEventArgs("Source"));
      }
    }

    public int UpdateIntervalMilliseconds
    {
      get
      {
        return this.m_updateIntervalMilliseconds;
      }
      set
      {
        if (value == this.m_updateIntervalMilliseconds)
          return;
        this.m_updateIntervalMilliseconds = value;
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged == null)
          return;
        propertyChanged(this, new PropertyChangedEventArgs("UpdateIntervalMilliseconds"));
      }
    }

    public bool Loop
    {
      get
      {
        return this.m_loop;
      }
      set
      {
        if (value == this.m_loop)
          return;
        this.m_loop = value;
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged == null)
          return;
        propertyChanged(this, new PropertyChangedEventArgs("Loop"));
      }
    }

    public string DistanceChannel
    {
      get
      {
        return this.m_distanceChannel;
      }
      set
      {
        if (!(value != this.m_distanceChannel))
          return;
        this.m_distanceChannel = value;
        this.OnPropertyChanged(nameof (DistanceChannel));
      }
    }

    public double PlaybackRate
    {
      get
      {
        return this.m_playbackRate;
      }
      set
      {
        // Exact double comparison; NaN never equals itself, so assigning NaN over NaN raises the
        // event again.
        if (value == this.m_playbackRate)
          return;
        this.m_playbackRate = value;
        PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
        if (propertyChanged == null)
          return;
        propertyChanged(this, new PropertyChangedEventArgs("PlaybackRate"));
      }
    }

    public virtual void Write(BinaryWriter writer)
    {
      writer.Write(s_currentVersion);
      // Null strings are written as empty strings, so a null Source or DistanceChannel reads back
      // as empty, not null.
      writer.Write(this.Source ?? string.Empty);
      writer.Write(this.UpdateIntervalMilliseconds);
      writer.Write(this.Loop);
      writer.Write(this.DistanceChannel ?? string.Empty);
      writer.Write(this.PlaybackRate);
    }

    public virtual void Read(BinaryReader reader)
    {
      // Only the version is checked; the five fields that follow are read with the same layout for
      // every accepted version.
      if (reader.ReadUInt32() > s_currentVersion)
        throw new PersistenceVersionTooNewException();
      // The field order must match Write exactly, since BinaryReader has no field markers to
      // resynchronise on.
      this.Source = reader.ReadString();
      this.UpdateIntervalMilliseconds = reader.ReadInt32();
      this.Loop = reader.ReadBoolean();
      this.DistanceChannel = reader.ReadString();
      this.PlaybackRate = reader.ReadDouble();
    }

    protected void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
      if (propertyChanged == null)
        return;
      propertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged;
  }
}
