// ReSharper disable CheckNamespace

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Components;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Output;

using PdsFileReader = DordaVio.DataAccess.PdsFileReader;
 
// ReSharper restore CheckNamespace

namespace DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.PdsLog
{
  /// <summary>
  /// Plays back a recorded dataset file as a telemetry input, and refuses to be constructed without
  /// a licensed feature. When the worker thread starts, the settings are checked, a reader opens
  /// the configured source, and CreateOuting sends outing properties, lap markers, blobs,
  /// constants, group names and channels to every output before starting them. During playback the
  /// base class calls OnPlayback with a time window, and each channel and event stream forwards the
  /// data in that window to the outputs, shifted by the output time offset. The reader, the channel
  /// and event lists and the lap markers are state shared across these methods, and Reset and
  /// OnWorkerThreadStop clear it between runs.
  /// </summary>
  [Name("Pi Dataset")]
  public sealed class PdsLogTelemetryInput : PlaybackTelemetryInput
  {
    /// <summary>
    /// Same text as the Name attribute, and returned by the Name property.
    /// </summary>
    internal const string InputName = "Pi Dataset";

    /// <summary>
    /// Persisted by OnWrite and OnRead, and exposed to the base class through PlaybackSettings.
    /// </summary>
    public PdsLogTelemetryInputSettings Settings { get; } = new PdsLogTelemetryInputSettings();

    /// <summary>
    /// Set when OnWorkerThreadStart opens the source, and cleared by OnWorkerThreadStop or by error
    /// cleanup; channels and event lookups read through it.
    /// </summary>
    private           PdsFileReader                    m_reader;
    private readonly  List<PdsLogTelemetryInputChannel> m_channels = new List<PdsLogTelemetryInputChannel>();
    private readonly  List<string>                      m_events   = new List<string>();
    private readonly  List<string>                      m_groups   = new List<string>();
    private           OutingProperties                 m_outingProperties;
    private           PdsLogTelemetryInputView         m_view;
    /// <summary>
    /// Lap markers with the numbering they have in the file; m_lapNumberOffset converts them to
    /// output lap numbers.
    /// </summary>
    private readonly  List<DordaVio.DataAccess.RegionMarker> m_lapMarkers = new List<DordaVio.DataAccess.RegionMarker>();
    /// <summary>
    /// Added to each file lap number in OnPlayback, recalculated on every iteration change and set
    /// back to zero by Reset.
    /// </summary>
    private           int m_lapNumberOffset;
    private           IFeature m_license;

    public PdsLogTelemetryInput() : base(s_source)
    {
      // Throws NotSupportedException when the feature is missing or not licensed, so no instance
      // exists without a license.
      m_license = ComponentManager.Instance.ObtainFeature(109);
      if (m_license?.IsLicensed != true)
      {
        throw new NotSupportedException("Unlicensed");
      }
    }

    [SuppressMessage("ReSharper", "SuspiciousTypeConversion.Global")]
    protected override void Dispose(bool disposing)
    {
      // Only managed cleanup happens here: the view model, if it is disposable, and the license
      // feature handle.
      if (disposing)
      {
        (m_view?.DataContext as IDisposable)?.Dispose();
        ((IDisposable)m_license)?.Dispose();
      }
      base.Dispose(disposing);
    }

    public override string Name => InputName;

    /// <summary>
    /// Created on first access and reused afterwards; its view model receives this input.
    /// </summary>
    public override System.Windows.Controls.Control View => m_view ?? (m_view = new PdsLogTelemetryInputView{DataContext = new PdsLogTelemetryInputViewModel(this)});

    public override bool IsLittleEndian => true;

    protected override PlaybackTelemetryInputSettings PlaybackSettings => Settings;

    /// <summary>
    /// The version is written before the settings so that OnRead can check it first.
    /// </summary>
    protected override void OnWrite(BinaryWriter writer)
    {
      writer.Write(s_currentVersion);

      Settings.Write(writer);
    }

    protected override void OnRead(BinaryReader reader)
    {
      // Versions up to s_currentVersion are accepted; a newer one throws before any settings are
      // read.
      var version = reader.ReadUInt32();
      if (version > s_currentVersion)
      {
        throw new PersistenceVersionTooNewException();
      }

      Settings.Read(reader);
    }

    protected override bool OnWorkerThreadStart()
    {
      var isRunning = false;
      // When the settings are invalid, no reader is created and false is returned;
      // ValidateSettings has already set the error state.
      if (ValidateSettings())
      {
        try
        {
          m_reader = new PdsFileReader();
          m_reader.Open(Settings.Source);
          CreateOuting();
          isRunning = true;
        }
        catch (DordaVio.DataAccess.DataAccessException ex)
        {
          SetErrorState(InputResources.FailedToInitialize, ex);
        }

        // CreateOuting reports channel failures through SetErrorState instead of throwing, so the
        // state is checked here as well as in the catch; on error the partial configuration and
        // the reader are discarded.
        if (State == TelemetryInputState.Error)
        {
          m_channels.Clear();
          m_events.Clear();
          m_groups.Clear();
          m_reader.Dispose();
          m_reader = null;
          isRunning = false;
        }
        else
        {
          isRunning = true;
        }
      }

      return isRunning;
    }

    protected override void OnWorkerThreadStop()
    {
      if (m_reader != null)
      {
        m_reader.Dispose();
        m_reader = null;
      }
      // Reset also stops the outputs and disposes the channels, so a later start begins from empty
      // lists.
      Reset();
    }

    #region Validation and Reset

    /// <summary>
    /// The checks run in order and only the first failure sets the error state; for example, an
    /// empty source together with a zero playback rate reports only the missing source.
    /// </summary>
    private bool ValidateSettings()
    {
      var isValid = false;

      if (string.IsNullOrEmpty(Settings.Source))
      {
        SetErrorState(InputResources.NoSourceConfigured);
      }
      else if (Settings.UpdateIntervalMilliseconds <= 0)
      {
        SetErrorState(InputResources.InvalidUpdateInterval);
      }
      else if (Settings.PlaybackRate <= 0)
      {
        SetErrorState(InputResources.InvalidPlaybackRate);
      }
      else
      {
        isValid = true;
      }

      return isValid;
    }

    private void Reset()
    {
      Log.Add(Severity.Information, s_source, "Resetting...");

      // The outputs are stopped before the channels feeding them are disposed and before the
      // outputs are reset.
      StopOutputs();

      m_channels.ForEach(c => c.Dispose());
      m_channels.Clear();
      m_events.Clear();
      m_groups.Clear();

      foreach (var output in Outputs)
      {
        output.Reset();
      }

      m_outingProperties = null;
      NamedProperties.Clear();
      m_lapMarkers.Clear();
      LapMarkers.Clear();
      m_lapNumberOffset = 0;

      Log.Add(Severity.Information, s_source, "Reset");
    }

    #endregion

    #region Playback

    /// <summary>
    /// from and to are file times; outputTimeOffset shifts every forwarded time into output time.
    /// </summary>
    protected override void OnPlayback(long from, long to, long outputTimeOffset)
    {
      foreach (var channel in m_channels)
      {
        channel.Update(from, to, outputTimeOffset);
      }

      foreach (var @event in m_events)
      {
        // The end-of-lap event is not read from the file but built from the lap markers whose time
        // falls inside the inclusive window; LapNumber ends up at the last such marker.
        if (@event == "End of lap")
        {
          if (m_lapMarkers.Any())
          {
            foreach (var lapMarker in m_lapMarkers.Where(lm => lm.Time >= from && lm.Time <= to))
            {
              LapNumber = lapMarker.Number + m_lapNumberOffset;
              var endOfLapEvent = new EndOfLapEvent(lapMarker.Time + outputTimeOffset, LapNumber);
              foreach (var output in Outputs)
              {
                output.AddEndOfLapEvent(endOfLapEvent);
              }
            }
          }
        }
        else
        {
          // Every other event name is looked up in the reader for the window, and each event found
          // is copied to every output with its time shifted.
          foreach (var dataAccessEvent in m_reader.Reader.GetInRangeEvents(@event, from, to))
          {
            var e = new TelemetryEvent(dataAccessEvent.Name, dataAccessEvent.Time + outputTimeOffset, dataAccessEvent.Message, dataAccessEvent.SourceName, dataAccessEvent.Priority, dataAccessEvent.InfoData, dataAccessEvent.Data);
            foreach (var output in Outputs)
            {
              output.AddEvent(e);
            }
          }
        }
      }
    }

    protected override void OnIterationChanged()
    {
      // For example, with LapNumber 5 and a first file marker numbered 0, the offset is 6, so file
      // laps 0 and 1 are emitted as laps 6 and 7.
      if (m_lapMarkers.Any())
      {
        // Lap numbers in the Outing file start at 0, but telemetry starts at 1. We need to calculate the
        // offset to apply to data in the Outing file so lap numbers match.
        m_lapNumberOffset = LapNumber - m_lapMarkers.First().Number + 1;
      }

      base.OnIterationChanged();
    }

    #endregion

    private void CreateOuting()
    {
      // Clears any state left from an earlier run before the new file is read.
      Reset();

      Log.Add(Severity.Information, s_source, "Configuring outing properties...");
      UpdateOutingProperties();

      // Outing properties reach the outputs before any channel is added.
      foreach (var output in Outputs)
      {
        output.OutingProperties = m_outingProperties;
      }

      Log.Add(Severity.Information, s_source, "Obtaining time range...");
      var timeRange = m_reader.Reader.GetTimeRange();
      StartTime = timeRange.Start;
      EndTime = timeRange.End;

      Log.Add(Severity.Information, s_source, "Obtaining lap markers...");
      m_lapMarkers.AddRange(m_reader.Reader.GetRegionMarkers());

      // The base class list gets a copy of each marker with its file time and number, with no
      // offset applied.
      LapMarkers.Clear();
      foreach (var dataAccessLapMarker in m_lapMarkers)
      {
        LapMarkers.Add(new LapMarker(dataAccessLapMarker.Time, dataAccessLapMarker.Number));
      }

      Log.Add(Severity.Information, s_source, "Configuring blobs...");
      foreach (var blobName in m_reader.Reader.GetAllBlobNames())
      {
        var dataAccessBlob = m_reader.Reader.GetBlob(blobName);
        var blob = new Blob(dataAccessBlob.Name, dataAccessBlob.Guid, dataAccessBlob.Data);
        foreach (var output in Outputs)
        {
          output.AddBlob(blob);
        }
      }

      Log.Add(Severity.Information, s_source, "Configuring constants...");
      foreach (var constantName in m_reader.Reader.GetAllConstantNames())
      {
        var dataAccessConstant = m_reader.Reader.GetConstant(constantName);
        var constant = new Constant(dataAccessConstant.Name, dataAccessConstant.Comment, dataAccessConstant.Value);
        foreach (var output in Outputs)
        {
          output.AddConstant(constant);
        }
      }

      Log.Add(Severity.Information, s_source, "Configuring events...");
      m_events.AddRange(m_reader.Reader.GetAllEventNames());

      Log.Add(Severity.Information, s_source, "Configuring groups...");
      // The group named by QualefenGroupName is left out, and SetGroups is called only when at
      // least one other group remains.
      var groups = m_reader.Reader.GetAllGroupNames().Where(name => name != DordaVio.DataAccess.DAECreator.QualefenGroupName);
      if (groups?.Any() == true)
      {
        foreach (var output in Outputs)
        {
          output.SetGroups(groups);
        }
      }

      Log.Add(Severity.Information, s_source, "Configuring channels...");
      var chanDescs = m_reader.Reader.GetAllChannelDescriptions();
      ushort i = 0;
      var success = true;
      // Any exception while adding a channel ends the loop, sets the error state and resets
      // everything configured so far; the outputs are started only if every channel was added.
      try
      {
        foreach (var chanDesc in chanDescs)
        {
          // Each channel is registered with every output and keeps the returned output channels so
          // that Update can write to them.
          var channel = AddChannel(chanDesc, i);
          foreach (var output in Outputs)
          {
            var outputChannel = output.AddChannel(channel.Properties);
            channel.AddOutput(outputChannel);
          }

          ++i;
        }
      }
      catch (Exception ex)
      {
        success = false;
        SetErrorState(InputResources.FailedToConfigureChannels, ex);
      }

      if (success)
      {
        Log.Add(Severity.Information, s_source, "Finished configuration");
        StartOutputs();
      }
      else
      {
        Reset();
      }
    }

    private PdsLogTelemetryInputChannel AddChannel(DordaVio.DataAccess.ChannelInfo chanInfo, ushort index)
    {
      Log.Add(Severity.Information, s_source, "Adding channel \"" + chanInfo.Name + "\"");
      var chanDispProps = chanInfo.DisplayProperties;
      var channelProperties = new ChannelProperties
      {
        Name         = chanInfo.Name,
        Description  = chanDispProps.Description,
        DataType     = chanInfo.PdsDataType,
        Quantity     = chanInfo.Quantity,
        Unit         = chanDispProps.DisplayUnit,
        UserUnit     = chanDispProps.UserUnit,
        DecimalPlaces = chanDispProps.DecimalPlaces,
        Groups       = chanInfo.Groups
      };

      // Bit fields are copied only when the list has at least one entry; otherwise the property
      // keeps its default.
      if (chanDispProps.BitFields?.Count > 0)
      {
        channelProperties.BitFields = chanDispProps.BitFields;
      }

      var channel = new PdsLogTelemetryInputChannel(m_reader, channelProperties);
      // Only the channel named by DistanceChannel is latched, and only when looping is on.
      if (Settings.Loop && chanInfo.Name == Settings.DistanceChannel)
      {
        channel.Latch = true;
      }
      m_channels.Add(channel);
      return channel;
    }

    private void UpdateOutingProperties()
    {
      // Copies the file's outing information field by field into a new OutingProperties object,
      // replacing the previous one.
      var garageInfo = m_reader.Reader.OutingInformation;

      m_outingProperties = new OutingProperties
      {
        Location       = garageInfo.Location,
        Name           = garageInfo.Name,
        CreationTimeUtc = garageInfo.OutingCreationTimeUtc,
        ShortComment   = garageInfo.ShortComment,
        LongComment    = garageInfo.LongComment,
        UserComment    = garageInfo.UserComment,
        SystemDetails  = garageInfo.SystemDetails,
        ID             = garageInfo.ID,
        SessionNumber  = garageInfo.SessionNumber,
        OutingNumber   = garageInfo.OutingNumber,
        StaticTest     = garageInfo.StaticTest
      };
    }

    #region Private Constants

    /// <summary>
    /// Written by OnWrite; separate from the version kept in PdsLogTelemetryInputSettings.
    /// </summary>
    private const uint s_currentVersion = 1u;
    private const string s_source = "PdsLogTelemetryInput";

    #endregion
  }
}
