/*
 * Holds the properties of one iRacing channel, a native channel handle pointer and the output
 * channels it feeds, which callers register with AddOutput. Dispose follows the standard pattern:
 * it calls the virtual overload with true and then suppresses finalization.
 */
#pragma warning disable
namespace DordaVio.Toolbox.TelemetryConverter.iRacing
{
    public class iRacingTelemetryInputChannel : global::System.IDisposable
    {
        private unsafe global::CiRacingFileHandlesChannel* m_pFileHandlesChannel;

        private global::DordaVio.Toolbox.TelemetryConverter.Input.ChannelProperties m_properties;

        private global::System.Collections.Generic.List<global::DordaVio.Toolbox.TelemetryConverter.Output.ITelemetryOutputChannel> m_outputs;

        public global::DordaVio.Toolbox.TelemetryConverter.Input.IChannelProperties Properties
        {
            get
            {
                return this.m_properties;
            }
        }

        public void AddOutput(global::DordaVio.Toolbox.TelemetryConverter.Output.ITelemetryOutputChannel outputChannel)
        {
            // Outputs are appended in call order, and duplicates are not checked.
            this.m_outputs.Add(outputChannel);
            global::System.GC.KeepAlive(this);
        }

        /// <summary>
        /// The body is empty here; subclasses can override it to release their own resources.
        /// </summary>
        protected virtual void Dispose([global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            global::System.GC.SuppressFinalize(this);
            global::System.GC.KeepAlive(this);
        }
    }
}
