/*
 * Assembly-level attribute that lists loadable telemetry input types and passes them unchanged to
 * the TypesAttribute base.
 */
using System;


namespace DordaVio.Toolbox.TelemetryConverter.Input
{
  /// <summary>
  /// Loadable telemetry input types.
  /// </summary>
  [AttributeUsage(AttributeTargets.Assembly)]
  public sealed class TelemetryInputsAttribute : TypesAttribute
  {
    public TelemetryInputsAttribute(params Type[] types)
      : base(types)
    {
    }
  }
}
