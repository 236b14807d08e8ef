/*
 * Defines the lifecycle states and the contract of a telemetry destination. It receives outing
 * properties, blobs, constants, groups, events and end-of-lap events. AddChannel takes channel
 * properties and returns the channel sink that data is then written into. Start takes the byte
 * order as a flag.
 */
using Qualefen.UI.Converters;
using DordaVio.Toolbox.TelemetryConverter.Input;
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace DordaVio.Toolbox.TelemetryConverter.Output
{
    /// <summary>
    /// These states match the input states minus Pausing and Paused, and their labels come from
    /// OutputResources.
    /// </summary>
    [EnumResourceManagerForLabelsAttribute(typeof(OutputResources))]
    public enum TelemetryOutputState
    {
        Disabled,
        Stopped,
        Starting,
        Running,
        Stopping,
        Error
    }

    public interface ITelemetryOutput
    {
        string Name { get; }

        bool IsEnabled { get; set; }
        event EventHandler IsEnabledChanged;

        TelemetryOutputState State { get; }
        event EventHandler StateChanged;

        string ErrorMessage { get; }
        event EventHandler ErrorMessageChanged;

        Control View { get; }

        IOutingProperties OutingProperties { get; set; }

        void AddBlob(IBlob blob);

        ITelemetryOutputChannel AddChannel(IChannelProperties channelProperties);

        void AddConstant(IConstant constant);

        void SetGroups(IEnumerable<string> groups);

        void Reset();

        void Start(bool isLittleEndian);

        void Stop();

        void AddEvent(ITelemetryEvent telemetryEvent);

        void AddEndOfLapEvent(IEndOfLapEvent endOfLapEvent);

        void UpdateProperties(Dictionary<string, string> properties);
    }

    /// <summary>
    /// Standalone interface, not derived from ITelemetryOutput, whose only member is FlushBuffer.
    /// </summary>
    public interface IBufferedTelemetryOutputChannel
    {
        void FlushBuffer();
    }
}
