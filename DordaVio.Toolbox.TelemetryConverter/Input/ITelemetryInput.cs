/*
 * Defines the lifecycle states and the contract of a telemetry source that feeds registered
 * outputs. Outputs are attached with AddOutput and detached with RemoveOutput. Start reports
 * success as a bool, while Stop and Pause return nothing. State, error message and status message
 * each come with a change event, and View supplies a WPF control.
 */
using Qualefen.UI.Converters;
using DordaVio.Toolbox.TelemetryConverter.Output;
using System;
using System.Windows.Controls;

namespace DordaVio.Toolbox.TelemetryConverter.Input
{
    /// <summary>
    /// Enum labels are looked up through InputResources.
    /// </summary>
    [EnumResourceManagerForLabelsAttribute(typeof(InputResources))]
    public enum TelemetryInputState
    {
        Disabled,
        Stopped,
        Starting,
        Running,
        Pausing,
        Paused,
        Stopping,
        Error
    }

    public interface ITelemetryInput
    {
        string Name { get; }

        /// <summary>
        /// Unlike the output contract, enabling has no change event here.
        /// </summary>
        bool IsEnabled { get; set; }

        TelemetryInputState State { get; }
        event EventHandler StateChanged;

        string ErrorMessage { get; }
        event EventHandler ErrorMessageChanged;

        string StatusMessage { get; }
        event EventHandler StatusMessageChanged;

        Control View { get; }

        bool IsLittleEndian { get; }

        void AddOutput(ITelemetryOutput output);

        void RemoveOutput(ITelemetryOutput output);

        bool Start();

        void Stop();

        void Pause();
    }
}
