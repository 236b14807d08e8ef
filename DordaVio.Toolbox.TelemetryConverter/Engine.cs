using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using DordaVio.Diagnostics;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Input.Invalid;
using DordaVio.Toolbox.TelemetryConverter.Output;
using DordaVio.Toolbox.TelemetryConverter.Output.Invalid;

namespace DordaVio.Toolbox.TelemetryConverter
{
    /// <summary>
    /// Joins one input to the outputs, drives it, and saves and loads the whole set-up as a settings
    /// file. The file holds a version, then the input and each output as its converter name and the
    /// settings that its own Write produced, prefixed by their length.
    /// </summary>
    public sealed class Engine : INotifyPropertyChanged, IDisposable
    {
        private const uint s_currentVersion = 1;
        private const string s_source = "Engine";
        private const string s_notInstalled = "Not installed";

        private readonly ObservableCollection<ITelemetryOutput> m_outputs = new ObservableCollection<ITelemetryOutput>();
        private ITelemetryInput m_input;

        public ITelemetryInput Input
        {
            get { return m_input; }
            set
            {
                if (value == m_input)
                    return;

                // The old input is stopped and released; the outputs move over to the new one.
                if (m_input != null)
                {
                    m_input.StateChanged -= m_input_StateChanged;
                    m_input.Stop();
                    foreach (var output in m_outputs)
                        m_input.RemoveOutput(output);
                    (m_input as IDisposable)?.Dispose();
                }

                m_input = value;

                if (m_input != null)
                {
                    foreach (var output in m_outputs)
                        m_input.AddOutput(output);
                    m_input.StateChanged += m_input_StateChanged;
                }

                Log.Add(Severity.Information, s_source, "Input changed to " + (m_input?.Name ?? "none"));
                InputChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Input)));
                OnStateChanged();
            }
        }

        public event EventHandler InputChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Observable, so that views follow outputs being added and removed.
        /// </summary>
        public IEnumerable<ITelemetryOutput> Outputs => m_outputs;

        /// <summary>
        /// An enabled input starts when stopped or failed, and resumes when paused.
        /// </summary>
        public bool CanStart => m_input != null && m_input.IsEnabled
            && (m_input.State == TelemetryInputState.Stopped || m_input.State == TelemetryInputState.Error || m_input.State == TelemetryInputState.Paused);

        public event EventHandler CanStartChanged;

        public bool CanPause => m_input?.State == TelemetryInputState.Running;

        public event EventHandler CanPauseChanged;

        /// <summary>
        /// Removes the input and all outputs.
        /// </summary>
        public void Reset()
        {
            Input = null;
            foreach (var output in m_outputs)
                (output as IDisposable)?.Dispose();
            m_outputs.Clear();
        }

        public void AddOutput(ITelemetryOutput output)
        {
            m_outputs.Add(output);
            m_input?.AddOutput(output);
        }

        public void Start()
        {
            m_input?.Start();
        }

        public void Pause()
        {
            m_input?.Pause();
        }

        public void Stop()
        {
            m_input?.Stop();
        }

        public void Save(string filePath)
        {
            using (var writer = new BinaryWriter(File.Create(filePath), Encoding.UTF8))
            {
                writer.Write(s_currentVersion);
                writer.Write(m_input?.Name ?? string.Empty);
                if (m_input != null)
                    WriteSettings(writer, (IPersistable)m_input);

                writer.Write(m_outputs.Count);
                foreach (var output in m_outputs)
                {
                    writer.Write(output.Name);
                    WriteSettings(writer, (IPersistable)output);
                }
            }
        }

        /// <summary>
        /// Replaces the set-up with the one in the file. Returns false when a converter named in the
        /// file could not be created; it then stands as an invalid input or output that shows why.
        /// </summary>
        public bool Load(string filePath)
        {
            var result = true;
            Func<string, string> invalid = message =>
            {
                result = false;
                return message;
            };

            // The whole file is read before the set-up is replaced, so a file that cannot be read
            // leaves the set-up as it was.
            ITelemetryInput input = null;
            var outputs = new List<ITelemetryOutput>();
            using (var reader = new BinaryReader(File.OpenRead(filePath), Encoding.UTF8))
            {
                if (reader.ReadUInt32() > s_currentVersion)
                    throw new PersistenceVersionTooNewException();

                var inputName = reader.ReadString();
                if (inputName.Length > 0)
                {
                    var settings = reader.ReadBytes(reader.ReadInt32());
                    input = (ITelemetryInput)Create(TelemetryInputs.Values, inputName, settings, m => new InvalidInput(inputName, invalid(m)));
                }

                for (var count = reader.ReadInt32(); count > 0; --count)
                {
                    var outputName = reader.ReadString();
                    var settings = reader.ReadBytes(reader.ReadInt32());
                    outputs.Add((ITelemetryOutput)Create(TelemetryOutputs.Values, outputName, settings, m => new InvalidOutput(outputName, invalid(m))));
                }
            }

            Reset();
            Input = input;
            foreach (var output in outputs)
                AddOutput(output);

            return result;
        }

        public void Dispose()
        {
            Reset();
        }

        private static void WriteSettings(BinaryWriter writer, IPersistable converter)
        {
            using (var stream = new MemoryStream())
            {
                using (var settingsWriter = new BinaryWriter(stream, Encoding.UTF8, true))
                    converter.Write(settingsWriter);

                writer.Write((int)stream.Length);
                writer.Write(stream.ToArray());
            }
        }

        /// <summary>
        /// Creates the converter of that name and reads its settings; one that is not installed or
        /// fails to be created is replaced by the invalid one.
        /// </summary>
        private static IPersistable Create(IEnumerable<ConverterType> types, string name, byte[] settings, Func<string, IPersistable> createInvalid)
        {
            var type = types.FirstOrDefault(t => t.Name == name);
            if (type == null)
                return createInvalid(s_notInstalled);

            IPersistable converter;
            try
            {
                converter = (IPersistable)type.Create();
            }
            catch (TargetInvocationException exc)
            {
                return createInvalid(exc.InnerException.Message);
            }

            // An invalid converter saves no settings; the converter then keeps its defaults.
            if (settings.Length > 0)
            {
                using (var reader = new BinaryReader(new MemoryStream(settings), Encoding.UTF8))
                    converter.Read(reader);
            }

            return converter;
        }

        private void m_input_StateChanged(object sender, EventArgs e)
        {
            OnStateChanged();
        }

        private void OnStateChanged()
        {
            CanStartChanged?.Invoke(this, EventArgs.Empty);
            CanPauseChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
