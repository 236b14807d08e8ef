/*
 * Placeholder input that always reports the Error state and carries only a name and an error
 * message. Every operation is a no-op: it cannot be enabled, Start returns false, outputs are
 * ignored, and persistence reads and writes nothing.
 */
using System;
using System.IO;
using System.Windows.Controls;
using DordaVio.Toolbox.TelemetryConverter.Output;

namespace DordaVio.Toolbox.TelemetryConverter.Input.Invalid
{
    public sealed class InvalidInput : ITelemetryInput, IPersistable
    {
        public InvalidInput(string name, string errorMessage)
        {
            Name = name;
            ErrorMessage = errorMessage;
            // The status message repeats the error text, so both properties report the same
            // string.
            StatusMessage = errorMessage;
        }

        public string Name { get; }

        public bool IsEnabled { get => false; set {/* Cannot enable invalid input.*/} }

        public TelemetryInputState State => TelemetryInputState.Error;

        /// <summary>
        /// The empty accessors discard handlers, so subscribing does nothing and no event is ever
        /// raised; the same holds for the other two events.
        /// </summary>
        public event EventHandler StateChanged { add { } remove { } }

        public string ErrorMessage { get; }

        public event EventHandler ErrorMessageChanged { add { } remove { } }

        public string StatusMessage { get; }

        public event EventHandler StatusMessageChanged { add { } remove { }}

        public Control View => null;

        public bool IsLittleEndian => true;

        public void Read(BinaryReader reader) { }

        public void Write(BinaryWriter writer) { }

        public void AddOutput(ITelemetryOutput output) { }

        public void RemoveOutput(ITelemetryOutput output) { }

        public bool Start() => false;

        public void Pause() { }

        public void Stop() { }
    }
}
