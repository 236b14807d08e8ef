// Stand-in for the lost half of the iRacing input (DordaVio.Toolbox.TelemetryConverter.iRacing, a mixed-mode assembly): the native
// reader of the simulator's telemetry and the worker thread around it. The simulator and its
// native reader cannot be had here; this stand-in is compiled into the same assembly (see DordaVio.Toolbox.TelemetryConverter.iRacing's
// project file). Its worker reads nothing and only waits to be stopped. The input's licence
// check stays in force in front of it.
namespace DordaVio.Toolbox.TelemetryConverter.iRacing
{
    public sealed partial class iRacingTelemetryInput
    {
        /// <summary>
        /// The worker: with no simulator reader there is nothing to read until stopped.
        /// </summary>
        private void ThreadProc()
        {
            this.m_dieEvent.WaitOne();
        }

        /// <summary>
        /// Stops the outputs, drops the channels and resets the outputs and named properties.
        /// </summary>
        private void Reset()
        {
            base.StopOutputs();
            this.m_channels.ForEach(c => c.Dispose());
            this.m_channels.Clear();
            foreach (var output in base.Outputs)
            {
                output.Reset();
            }

            base.NamedProperties.Clear();
        }
    }
}

/// <summary>
/// Stand-in for the native functions of the iRacing input.
/// </summary>
internal static class Module1
{
    /// <summary>
    /// Prepares the native simulator reader, which this stand-in does not have.
    /// </summary>
    internal static void bhq()
    {
    }
}

/// <summary>
/// Stand-in for the native handles of the simulator's telemetry.
/// </summary>
internal struct CiRacingFileHandles
{
}

/// <summary>
/// Stand-in for the native handle of one simulator channel.
/// </summary>
internal struct CiRacingFileHandlesChannel
{
}
