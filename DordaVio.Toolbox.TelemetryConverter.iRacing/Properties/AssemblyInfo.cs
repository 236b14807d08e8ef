using DordaVio.Toolbox.TelemetryConverter.Input;
using DordaVio.Toolbox.TelemetryConverter.iRacing;

// The input this plug-in offers; the converter finds it in its Converters folder.
[assembly: TelemetryInputs(typeof(iRacingTelemetryInput))]
