using System.Runtime.CompilerServices;
using DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.PdsLog;
using DordaVio.Toolbox.TelemetryConverter.DataAccess.Input.RtDirect;
using DordaVio.Toolbox.TelemetryConverter.DataAccess.Output.RtDirect;
using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.Output;

// The converters this plug-in offers; the converter finds them in its Converters folder.
[assembly: TelemetryInputs(typeof(PdsLogTelemetryInput), typeof(RtDirectTelemetryInput))]
[assembly: TelemetryOutputs(typeof(RtDirectTelemetryOutput))]
[assembly: InternalsVisibleTo("TelemetryConverter.Tests")]
